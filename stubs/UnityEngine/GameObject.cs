// Stand-in for the Unity engine's GameObject: name, active state, tag, layer, components and Find.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_Components = new List<Component>();
		internal bool m_Live;
		bool m_Active = true;
		Transform m_Transform;
		string m_Tag = "Untagged";

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name) : this(name, true)
		{
		}

		public GameObject(string name, params Type[] components) : this(name, true)
		{
			foreach (Type t in components)
			{
				AddComponent(t);
			}
		}

		// A template (prefab loaded from Resources, or a clone under construction) is not live: no callbacks.
		internal GameObject(string name, bool live)
		{
			this.name = name;
			m_Transform = new Transform();
			m_Transform.m_GameObject = this;
			m_Components.Add(m_Transform);
			if (live)
			{
				m_Live = true;
				EngineHost.Register(this);
			}
		}

		public Transform transform
		{
			get { return m_Transform; }
		}

		public GameObject gameObject
		{
			get { return this; }
		}

		public string tag
		{
			get { return m_Tag; }
			// Any string is stored as the tag here, whereas Unity throws when the tag is not
			// defined in the project's tag list.
			set { m_Tag = value; }
		}

		/// <summary>
		/// Any int is kept as the layer here, whereas Unity accepts only layers 0 to 31.
		/// </summary>
		public int layer { get; set; }

		public bool activeSelf
		{
			get { return m_Active; }
		}

		public bool activeInHierarchy
		{
			get
			{
				Transform parent = m_Transform.parent;
				return m_Active && (parent == null || parent.gameObject.activeInHierarchy);
			}
		}

		public void SetActive(bool value)
		{
			if (value == m_Active)
			{
				return;
			}
			bool wasActive = activeInHierarchy;
			m_Active = value;
			EngineHost.OnActiveChanged(this, wasActive);
		}

		internal void SetActiveInternal(bool value)
		{
			m_Active = value;
		}

		public bool CompareTag(string tag)
		{
			return m_Tag == tag;
		}

		// ---- Components ----

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type componentType)
		{
			foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
			{
				foreach (Type required in new Type[] { req.m_Type0, req.m_Type1, req.m_Type2 })
				{
					if (required != null && !required.IsAbstract && GetComponent(required) == null)
					{
						AddComponent(required);
					}
				}
			}
			Component c = AddComponentInternal(componentType);
			if (m_Live)
			{
				EngineHost.RegisterComponent(c);
				if (activeInHierarchy)
				{
					EngineHost.AwakeAndEnable(c);
				}
			}
			return c;
		}

		internal Component AddComponentInternal(Type componentType)
		{
			Component c = (Component)Activator.CreateInstance(componentType, true);
			c.m_GameObject = this;
			m_Components.Add(c);
			return c;
		}

		public T GetComponent<T>()
		{
			return (T)(object)GetComponent(typeof(T));
		}

		public Component GetComponent(Type type)
		{
			foreach (Component c in m_Components)
			{
				if (!c.m_Destroyed && type.IsInstanceOfType(c))
				{
					return c;
				}
			}
			return null;
		}

		public Component GetComponent(string type)
		{
			foreach (Component c in m_Components)
			{
				if (!c.m_Destroyed && (c.GetType().Name == type || c.GetType().FullName == type))
				{
					return c;
				}
			}
			return null;
		}

		public T[] GetComponents<T>()
		{
			List<T> result = new List<T>();
			CollectComponents(typeof(T), result);
			return result.ToArray();
		}

		public Component[] GetComponents(Type type)
		{
			List<Component> result = new List<Component>();
			CollectComponents(type, result);
			return result.ToArray();
		}

		void CollectComponents<T>(Type type, List<T> result)
		{
			foreach (Component c in m_Components)
			{
				if (!c.m_Destroyed && type.IsInstanceOfType(c))
				{
					result.Add((T)(object)c);
				}
			}
		}

		public T GetComponentInChildren<T>()
		{
			return GetComponentInChildren<T>(false);
		}

		public T GetComponentInChildren<T>(bool includeInactive)
		{
			return (T)(object)GetComponentInChildren(typeof(T), includeInactive);
		}

		public Component GetComponentInChildren(Type type)
		{
			return GetComponentInChildren(type, false);
		}

		public Component GetComponentInChildren(Type type, bool includeInactive)
		{
			List<Component> found = new List<Component>();
			CollectInChildren(type, includeInactive, found, true);
			return found.Count > 0 ? found[0] : null;
		}

		public T[] GetComponentsInChildren<T>()
		{
			return GetComponentsInChildren<T>(false);
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			List<T> found = new List<T>();
			CollectInChildren(typeof(T), includeInactive, found, false);
			return found.ToArray();
		}

		public Component[] GetComponentsInChildren(Type type)
		{
			return GetComponentsInChildren(type, false);
		}

		public Component[] GetComponentsInChildren(Type type, bool includeInactive)
		{
			List<Component> found = new List<Component>();
			CollectInChildren(type, includeInactive, found, false);
			return found.ToArray();
		}

		// Self first, then the children depth-first; inactive objects only when asked.
		bool CollectInChildren<T>(Type type, bool includeInactive, List<T> found, bool firstOnly)
		{
			if (!includeInactive && !activeInHierarchy)
			{
				return false;
			}
			CollectComponents(type, found);
			if (firstOnly && found.Count > 0)
			{
				return true;
			}
			foreach (Transform child in m_Transform.m_Children)
			{
				if (child.gameObject.CollectInChildren(type, includeInactive, found, firstOnly))
				{
					return true;
				}
			}
			return false;
		}

		public T GetComponentInParent<T>()
		{
			return (T)(object)GetComponentInParent(typeof(T));
		}

		public Component GetComponentInParent(Type type)
		{
			for (Transform t = m_Transform; t != null; t = t.parent)
			{
				if (t.gameObject.activeInHierarchy)
				{
					Component c = t.gameObject.GetComponent(type);
					if (c != null)
					{
						return c;
					}
				}
			}
			return null;
		}

		public T[] GetComponentsInParent<T>()
		{
			return GetComponentsInParent<T>(false);
		}

		public T[] GetComponentsInParent<T>(bool includeInactive)
		{
			List<T> found = new List<T>();
			for (Transform t = m_Transform; t != null; t = t.parent)
			{
				if (includeInactive || t.gameObject.activeInHierarchy)
				{
					t.gameObject.CollectComponents(typeof(T), found);
				}
			}
			return found.ToArray();
		}

		// ---- Find ----

		// Active live objects by name; "a/b" finds child b of an object named a ("/a/b": a must be a root).
		public static GameObject Find(string name)
		{
			if (name == null)
			{
				return null;
			}
			bool rootOnly = name.StartsWith("/");
			string trimmed = rootOnly ? name.Substring(1) : name;
			int slash = trimmed.IndexOf('/');
			string first = slash < 0 ? trimmed : trimmed.Substring(0, slash);
			string rest = slash < 0 ? null : trimmed.Substring(slash + 1);
			foreach (GameObject go in EngineHost.LiveObjects())
			{
				if (go.name != first || (rootOnly && go.m_Transform.parent != null))
				{
					continue;
				}
				GameObject target = go;
				if (rest != null)
				{
					Transform t = go.m_Transform.Find(rest);
					target = t == null ? null : t.gameObject;
				}
				if (target != null && target.activeInHierarchy)
				{
					return target;
				}
			}
			return null;
		}
	}
}
