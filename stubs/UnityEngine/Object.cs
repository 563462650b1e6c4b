// Stand-in for the Unity engine's Object: identity, Unity's null rule, Instantiate, Destroy and FindObjectsOfType.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Object
	{
		static int s_NextInstanceID;

		int m_InstanceID = ++s_NextInstanceID;
		string m_Name = "";
		internal bool m_Destroyed;

		public Object()
		{
		}

		public string name
		{
			get { return GetObjectName(); }
			set { SetObjectName(value); }
		}

		internal virtual string GetObjectName()
		{
			return m_Name;
		}

		internal virtual void SetObjectName(string value)
		{
			m_Name = value ?? "";
		}

		// Unity's null rule: a destroyed object compares equal to null.
		static bool IsNull(Object o)
		{
			return ReferenceEquals(o, null) || o.m_Destroyed;
		}

		public static bool operator ==(Object x, Object y)
		{
			bool xNull = IsNull(x);
			bool yNull = IsNull(y);
			if (xNull || yNull)
			{
				return xNull && yNull;
			}
			return ReferenceEquals(x, y);
		}

		public static bool operator !=(Object x, Object y)
		{
			return !(x == y);
		}

		public static implicit operator bool(Object exists)
		{
			return !IsNull(exists);
		}

		public override bool Equals(object other)
		{
			if (other != null && !(other is Object))
			{
				return false;
			}
			return this == (Object)other;
		}

		public override int GetHashCode()
		{
			return m_InstanceID;
		}

		public override string ToString()
		{
			return m_Destroyed ? "null" : name + " (" + GetType().FullName + ")";
		}

		// ---- Instantiate ----

		public static Object Instantiate(Object original)
		{
			return CloneObject(original, null, false, null, null);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			return CloneObject(original, null, false, position, rotation);
		}

		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent)
		{
			return CloneObject(original, parent, true, position, rotation);
		}

		public static Object Instantiate(Object original, Transform parent)
		{
			return CloneObject(original, parent, false, null, null);
		}

		public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace)
		{
			return CloneObject(original, parent, instantiateInWorldSpace, null, null);
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)CloneObject(original, null, false, null, null);
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
		{
			return (T)CloneObject(original, null, false, position, rotation);
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
		{
			return (T)CloneObject(original, parent, true, position, rotation);
		}

		public static T Instantiate<T>(T original, Transform parent) where T : Object
		{
			return (T)CloneObject(original, parent, false, null, null);
		}

		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
		{
			return (T)CloneObject(original, parent, worldPositionStays, null, null);
		}

		static Object CloneObject(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
		{
			if (original == null)
			{
				throw new ArgumentException("The Object you want to instantiate is null.");
			}
			GameObject sourceGo = original as GameObject;
			Component sourceComponent = original as Component;
			if (sourceComponent != null)
			{
				sourceGo = sourceComponent.gameObject;
			}
			if (sourceGo == null)
			{
				// Assets (materials, textures, ...): a plain copy.
				Object copy = (Object)original.MemberwiseClone();
				copy.m_InstanceID = ++s_NextInstanceID;
				copy.m_Destroyed = false;
				copy.m_Name = original.name + "(Clone)";
				return copy;
			}

			Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
			GameObject clone = ObjectCloner.CloneHierarchy(sourceGo, map);
			clone.name = sourceGo.name + "(Clone)";
			Transform t = clone.transform;
			if (sourceGo.transform.parent != null)
			{
				t.localPosition = sourceGo.transform.position;
				t.localRotation = sourceGo.transform.rotation;
			}
			if (parent != null)
			{
				t.SetParentInternal(parent, worldPositionStays && !position.HasValue);
			}
			if (position.HasValue)
			{
				t.position = position.Value;
			}
			if (rotation.HasValue)
			{
				t.rotation = rotation.Value;
			}
			ObjectCloner.MakeLive(clone);
			return sourceComponent != null ? (Object)map[sourceComponent] : clone;
		}

		// ---- Destroy ----

		public static void Destroy(Object obj)
		{
			Destroy(obj, 0.0f);
		}

		public static void Destroy(Object obj, float t)
		{
			if (IsNull(obj))
			{
				return;
			}
			EngineHost.QueueDestroy(obj, t);
		}

		public static void DestroyImmediate(Object obj)
		{
			DestroyImmediate(obj, false);
		}

		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
		{
			if (IsNull(obj))
			{
				return;
			}
			EngineHost.DestroyNow(obj);
		}

		// ---- Find ----

		public static Object[] FindObjectsOfType(Type type)
		{
			List<Object> found = new List<Object>();
			foreach (GameObject go in EngineHost.LiveObjects())
			{
				if (!go.activeInHierarchy)
				{
					continue;
				}
				if (type.IsInstanceOfType(go))
				{
					found.Add(go);
				}
				foreach (Component c in go.m_Components)
				{
					if (!c.m_Destroyed && type.IsInstanceOfType(c))
					{
						found.Add(c);
					}
				}
			}
			Array result = Array.CreateInstance(type, found.Count);
			for (int i = 0; i < found.Count; i++)
			{
				result.SetValue(found[i], i);
			}
			return (Object[])result;
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			return (T[])FindObjectsOfType(typeof(T));
		}

		public static Object FindObjectOfType(Type type)
		{
			Object[] found = FindObjectsOfType(type);
			return found.Length > 0 ? found[0] : null;
		}

		public static T FindObjectOfType<T>() where T : Object
		{
			return (T)FindObjectOfType(typeof(T));
		}
	}
}
