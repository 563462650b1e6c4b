// Stand-in for the Unity engine's player loop: live objects, script callbacks, frames, end-of-frame destroys and reset.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// Host API of the engine stand-in (what the Unity player would do).
	/// <list type="bullet">
	/// <item><c>EngineHost.Step()</c>: run one frame. Time advances by <c>StepSeconds</c> (times <c>Time.timeScale</c> for game time);
	/// then Start for components that have not started, Update, LateUpdate, the destroys due this frame (OnDisable/OnDestroy),
	/// and last the input of this frame is aged (Down/Up flags cleared, touch phases advanced; see Input).</item>
	/// <item><c>EngineHost.Step(int frames)</c>: run that many frames.</item>
	/// <item><c>EngineHost.Pause(bool paused)</c>: the app goes to the background or comes back (OnApplicationPause).</item>
	/// <item><c>EngineHost.StepSeconds</c>: seconds per frame (default 1/30). <c>Time.realtimeSinceStartup</c> follows it too (no wall clock).</item>
	/// <item><c>EngineHost.Reset()</c>: destroy every live object at once (OnDisable/OnDestroy run), clear time, input, the Resources cache,
	/// then raise <c>EngineHost.OnReset</c> so frameworks clear their static state.</item>
	/// <item><c>EngineHost.OnReset</c>: event for such reset hooks.</item>
	/// <item>Logging: everything logged by UnityEngine.Debug goes to Console.Out as "[Log] ...", "[Warning] ...", "[Error] ...", "[Exception] ...".</item>
	/// </list>
	/// Script callbacks (Awake, OnEnable, Start, Update, LateUpdate, OnDisable, OnDestroy) are parameterless methods of any access level,
	/// declared or inherited, found by reflection; an exception in one is logged and the frame goes on.
	/// Awake then OnEnable run when a component is added to an active live object, or when its object becomes active.
	/// Inactive objects and disabled behaviours get no Start/Update/LateUpdate. Prefab templates from Resources are not live.
	/// </summary>
	public static class EngineHost
	{
		public static event Action OnReset;

		public static float StepSeconds { get; set; } = 1.0f / 30.0f;

		static readonly List<GameObject> s_Objects = new List<GameObject>();
		static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
		static readonly List<KeyValuePair<Object, float>> s_DestroyQueue = new List<KeyValuePair<Object, float>>();
		static readonly Dictionary<Type, Dictionary<string, MethodInfo>> s_Methods = new Dictionary<Type, Dictionary<string, MethodInfo>>();

		// ---- Frames ----

		public static void Step()
		{
			Time.BeginFrame(StepSeconds);

			foreach (MonoBehaviour b in s_Behaviours.ToArray())
			{
				if (!b.m_Started && IsRunnable(b))
				{
					b.m_Started = true;
					Send(b, "Start");
				}
			}
			foreach (MonoBehaviour b in s_Behaviours.ToArray())
			{
				if (b.m_Started && IsRunnable(b))
				{
					Send(b, "Update");
				}
			}
			foreach (MonoBehaviour b in s_Behaviours.ToArray())
			{
				if (b.m_Started && IsRunnable(b))
				{
					Send(b, "LateUpdate");
				}
			}

			ProcessDestroyQueue();
			Input.EndFrame();
		}

		/// <summary>The app goes to the background (true) or comes back (false): live behaviours get OnApplicationPause(bool), as in Unity.</summary>
		public static void Pause(bool paused)
		{
			foreach (MonoBehaviour b in s_Behaviours.ToArray())
			{
				MethodInfo m = b.GetType().GetMethod("OnApplicationPause", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { typeof(bool) }, null);
				if (m != null && IsRunnable(b))
				{
					try
					{
						m.Invoke(b, new object[] { paused });
					}
					catch (TargetInvocationException e)
					{
						Debug.LogException(e.InnerException ?? e);
					}
				}
			}
		}

		public static void Step(int frames)
		{
			for (int i = 0; i < frames; i++)
			{
				Step();
			}
		}

		public static void Reset()
		{
			for (int round = 0; round < 10 && s_Objects.Count > 0; round++)
			{
				s_DestroyQueue.Clear();
				foreach (GameObject go in s_Objects.ToArray())
				{
					if (!go.m_Destroyed && go.transform.parent == null)
					{
						DestroyNow(go);
					}
				}
				s_Objects.RemoveAll(go => go.m_Destroyed);
			}
			foreach (GameObject go in s_Objects)
			{
				go.m_Destroyed = true;
			}
			s_Objects.Clear();
			s_Behaviours.Clear();
			s_DestroyQueue.Clear();
			Time.Reset();
			Input.Reset();
			Resources.ClearCache();
			if (OnReset != null)
			{
				foreach (Action hook in OnReset.GetInvocationList())
				{
					try
					{
						hook();
					}
					catch (Exception e)
					{
						Debug.LogException(e);
					}
				}
			}
		}

		// ---- Live objects ----

		internal static void Register(GameObject go)
		{
			s_Objects.Add(go);
		}

		internal static void RegisterComponent(Component c)
		{
			MonoBehaviour b = c as MonoBehaviour;
			if (b != null)
			{
				s_Behaviours.Add(b);
			}
		}

		internal static List<GameObject> LiveObjects()
		{
			return s_Objects.FindAll(go => !go.m_Destroyed);
		}

		static bool IsRunnable(MonoBehaviour b)
		{
			return !b.m_Destroyed && b.enabled && b.m_GameObject.activeInHierarchy;
		}

		// ---- Activation ----

		// Awake (once) then OnEnable for a component of an active live object.
		internal static void AwakeAndEnable(Component c)
		{
			if (c.m_Destroyed)
			{
				return;
			}
			if (!c.m_Awoken)
			{
				c.m_Awoken = true;
				Send(c, "Awake");
			}
			Behaviour b = c as Behaviour;
			if (b != null && b.enabled && !b.m_EnableCalled && !b.m_Destroyed && b.m_GameObject.activeInHierarchy)
			{
				b.m_EnableCalled = true;
				Send(b, "OnEnable");
			}
		}

		static void Disable(Component c)
		{
			if (c.m_EnableCalled)
			{
				c.m_EnableCalled = false;
				Send(c, "OnDisable");
			}
		}

		// Called after a change of activeSelf or parent: runs Awake/OnEnable or OnDisable down the hierarchy.
		internal static void OnActiveChanged(GameObject go, bool wasActive)
		{
			bool isActive = go.activeInHierarchy;
			if (!go.m_Live || isActive == wasActive)
			{
				return;
			}
			if (isActive)
			{
				Activate(go);
			}
			else
			{
				Deactivate(go);
			}
		}

		internal static void Activate(GameObject go)
		{
			if (go.m_Destroyed || !go.activeInHierarchy)
			{
				return;
			}
			foreach (Component c in go.m_Components.ToArray())
			{
				AwakeAndEnable(c);
			}
			foreach (Transform child in go.transform.m_Children.ToArray())
			{
				Activate(child.gameObject);
			}
		}

		static void Deactivate(GameObject go)
		{
			foreach (Component c in go.m_Components.ToArray())
			{
				Disable(c);
			}
			foreach (Transform child in go.transform.m_Children.ToArray())
			{
				if (child.gameObject.activeSelf)
				{
					Deactivate(child.gameObject);
				}
			}
		}

		internal static void OnEnabledChanged(Behaviour b)
		{
			if (b.m_GameObject == null || !b.m_GameObject.m_Live || !b.m_Awoken || !b.m_GameObject.activeInHierarchy)
			{
				return;
			}
			if (b.enabled)
			{
				AwakeAndEnable(b);
			}
			else
			{
				Disable(b);
			}
		}

		// ---- Destroy ----

		internal static void QueueDestroy(Object obj, float delay)
		{
			s_DestroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + Math.Max(0.0f, delay)));
		}

		static void ProcessDestroyQueue()
		{
			// Destroys queued by OnDestroy itself run in the same pass.
			for (int guard = 0; guard < 100; guard++)
			{
				List<Object> due = new List<Object>();
				for (int i = 0; i < s_DestroyQueue.Count; i++)
				{
					if (s_DestroyQueue[i].Value <= Time.time)
					{
						due.Add(s_DestroyQueue[i].Key);
						s_DestroyQueue.RemoveAt(i--);
					}
				}
				if (due.Count == 0)
				{
					return;
				}
				foreach (Object obj in due)
				{
					DestroyNow(obj);
				}
			}
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj.m_Destroyed)
			{
				return;
			}
			GameObject go = obj as GameObject;
			Component c = obj as Component;
			if (go != null)
			{
				if (go.m_Live && go.activeInHierarchy)
				{
					Deactivate(go);
				}
				if (go.transform.parent != null)
				{
					go.transform.parent.m_Children.Remove(go.transform);
				}
				DestroyHierarchy(go);
			}
			else if (c is Transform)
			{
				DestroyNow(c.gameObject);
			}
			else if (c != null)
			{
				Disable(c);
				if (c.m_GameObject != null)
				{
					c.m_GameObject.m_Components.Remove(c);
				}
				FinishComponent(c);
			}
			else
			{
				obj.m_Destroyed = true;
			}
		}

		static void DestroyHierarchy(GameObject go)
		{
			foreach (Component c in go.m_Components.ToArray())
			{
				FinishComponent(c);
			}
			go.m_Destroyed = true;
			foreach (Transform child in go.transform.m_Children.ToArray())
			{
				DestroyHierarchy(child.gameObject);
			}
			s_Objects.Remove(go);
		}

		static void FinishComponent(Component c)
		{
			if (c.m_Destroyed)
			{
				return;
			}
			if (c.m_Awoken)
			{
				Send(c, "OnDestroy");
			}
			c.m_Destroyed = true;
			MonoBehaviour b = c as MonoBehaviour;
			if (b != null)
			{
				s_Behaviours.Remove(b);
			}
		}

		// ---- Callbacks by reflection ----

		internal static void Send(Component c, string method)
		{
			if (!(c is MonoBehaviour))
			{
				return;
			}
			MethodInfo m = FindMethod(c.GetType(), method);
			if (m == null)
			{
				return;
			}
			try
			{
				m.Invoke(c, null);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e);
			}
		}

		static MethodInfo FindMethod(Type type, string name)
		{
			Dictionary<string, MethodInfo> methods;
			if (!s_Methods.TryGetValue(type, out methods))
			{
				methods = new Dictionary<string, MethodInfo>();
				s_Methods[type] = methods;
			}
			MethodInfo found;
			if (!methods.TryGetValue(name, out found))
			{
				for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				{
					found = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
					if (found != null)
					{
						break;
					}
				}
				methods[name] = found;
			}
			return found;
		}
	}
}
