// Stand-in for the Jet framework's LiveEditor: a registry of objects offered for live tuning; no editor is shown.
using System;
using System.Collections.Generic;

namespace Jet
{
	public class LiveEditor : Singleton<LiveEditor>
	{
		public class Entry
		{
			public object m_Object;
			public string m_Name;
			public Delegate m_Callback;
		}

		private List<Entry> m_Entries = new List<Entry>();

		private LiveEditor()
		{
		}

		/// <summary>The callback is any method (its editor hook); it is kept, never called.</summary>
		public void RegisterObject(object obj, string name, Delegate callback)
		{
			Entry entry = new Entry();
			entry.m_Object = obj;
			entry.m_Name = name;
			entry.m_Callback = callback;
			m_Entries.Add(entry);
		}
	}
}
