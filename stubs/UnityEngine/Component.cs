// Stand-in for the Unity engine's Component, Behaviour and MonoBehaviour.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject m_GameObject;
		internal bool m_Awoken;
		internal bool m_Started;
		internal bool m_EnableCalled;
		// Names of the fields/properties a prefab description set (kept by Instantiate).
		internal HashSet<string> m_PrefabFields;

		public GameObject gameObject
		{
			get { return m_GameObject; }
		}

		public Transform transform
		{
			get { return m_GameObject == null ? null : m_GameObject.transform; }
		}

		internal override string GetObjectName()
		{
			return m_GameObject == null ? base.GetObjectName() : m_GameObject.name;
		}

		internal override void SetObjectName(string value)
		{
			if (m_GameObject == null)
			{
				base.SetObjectName(value);
			}
			else
			{
				m_GameObject.name = value;
			}
		}

		public string tag
		{
			get { return m_GameObject.tag; }
			set { m_GameObject.tag = value; }
		}

		public bool CompareTag(string tag)
		{
			return m_GameObject.CompareTag(tag);
		}

		public T GetComponent<T>()
		{
			return m_GameObject.GetComponent<T>();
		}

		public Component GetComponent(Type type)
		{
			return m_GameObject.GetComponent(type);
		}

		public Component GetComponent(string type)
		{
			return m_GameObject.GetComponent(type);
		}

		public T[] GetComponents<T>()
		{
			return m_GameObject.GetComponents<T>();
		}

		public Component[] GetComponents(Type type)
		{
			return m_GameObject.GetComponents(type);
		}

		public T GetComponentInChildren<T>()
		{
			return m_GameObject.GetComponentInChildren<T>();
		}

		public T GetComponentInChildren<T>(bool includeInactive)
		{
			return m_GameObject.GetComponentInChildren<T>(includeInactive);
		}

		public Component GetComponentInChildren(Type type)
		{
			return m_GameObject.GetComponentInChildren(type);
		}

		public Component GetComponentInChildren(Type type, bool includeInactive)
		{
			return m_GameObject.GetComponentInChildren(type, includeInactive);
		}

		public T[] GetComponentsInChildren<T>()
		{
			return m_GameObject.GetComponentsInChildren<T>();
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive)
		{
			return m_GameObject.GetComponentsInChildren<T>(includeInactive);
		}

		public Component[] GetComponentsInChildren(Type type)
		{
			return m_GameObject.GetComponentsInChildren(type);
		}

		public Component[] GetComponentsInChildren(Type type, bool includeInactive)
		{
			return m_GameObject.GetComponentsInChildren(type, includeInactive);
		}

		public T GetComponentInParent<T>()
		{
			return m_GameObject.GetComponentInParent<T>();
		}

		public Component GetComponentInParent(Type type)
		{
			return m_GameObject.GetComponentInParent(type);
		}

		public T[] GetComponentsInParent<T>()
		{
			return m_GameObject.GetComponentsInParent<T>();
		}

		public T[] GetComponentsInParent<T>(bool includeInactive)
		{
			return m_GameObject.GetComponentsInParent<T>(includeInactive);
		}
	}

	public class Behaviour : Component
	{
		bool m_Enabled = true;

		public bool enabled
		{
			get { return m_Enabled; }
			set
			{
				if (value == m_Enabled)
				{
					return;
				}
				m_Enabled = value;
				EngineHost.OnEnabledChanged(this);
			}
		}

		public bool isActiveAndEnabled
		{
			get { return m_Enabled && m_GameObject != null && m_GameObject.activeInHierarchy; }
		}
	}

	// Awake, OnEnable, Start, Update, LateUpdate, OnDisable and OnDestroy are found by reflection (EngineHost).
	public class MonoBehaviour : Behaviour
	{
	}
}
