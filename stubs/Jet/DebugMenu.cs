// Stand-in for the Jet framework's DebugMenu: a registry of debug entries (path, label, callback); nothing is drawn.
using System.Collections.Generic;

namespace Jet
{
	/// <summary>
	/// Entries are kept by path ("ECONOMY/CURRENCY") and label. Adding the same path and label again
	/// gives back the existing entry with the new callback. GetEntry(path, label).Invoke() runs one.
	/// The menu is never shown: IsOpen() stays false unless a caller's code opens it, which none does.
	/// </summary>
	public class DebugMenu : Singleton<DebugMenu>
	{
		public delegate void DebugMenuCallback();
		public delegate void DebugMenuCallbackWithArg(object arg);

		public class DebugMenuEntry
		{
			public string m_Path;
			public string m_Label;
			public DebugMenuCallback m_Callback;
			public DebugMenuCallbackWithArg m_CallbackWithArg;
			public object m_Arg;

			public bool IsHidden { get; set; }

			public void Invoke()
			{
				if (m_Callback != null)
				{
					m_Callback();
				}
				else if (m_CallbackWithArg != null)
				{
					m_CallbackWithArg(m_Arg);
				}
			}
		}

		private List<DebugMenuEntry> m_Entries = new List<DebugMenuEntry>();
		private bool m_IsOpen = false;
		private bool m_AllowSecretTaps = false;

		private DebugMenu()
		{
		}

		public DebugMenuEntry AddDebugMenuItem(string path, string label, DebugMenuCallback callback)
		{
			DebugMenuEntry entry = GetOrAddEntry(path, label);
			entry.m_Callback = callback;
			entry.m_CallbackWithArg = null;
			entry.m_Arg = null;
			return entry;
		}

		public DebugMenuEntry AddDebugMenuItem(string path, string label, DebugMenuCallbackWithArg callback, object arg)
		{
			DebugMenuEntry entry = GetOrAddEntry(path, label);
			entry.m_Callback = null;
			entry.m_CallbackWithArg = callback;
			entry.m_Arg = arg;
			return entry;
		}

		public DebugMenuEntry GetEntry(string path, string label)
		{
			foreach (DebugMenuEntry entry in m_Entries)
			{
				if (entry.m_Path == path && entry.m_Label == label)
				{
					return entry;
				}
			}
			return null;
		}

		public bool IsOpen()
		{
			return m_IsOpen;
		}

		public void Close()
		{
			m_IsOpen = false;
		}

		public void AllowSecretTaps(bool allow)
		{
			m_AllowSecretTaps = allow;
		}

		private DebugMenuEntry GetOrAddEntry(string path, string label)
		{
			DebugMenuEntry entry = GetEntry(path, label);
			if (entry == null)
			{
				entry = new DebugMenuEntry();
				entry.m_Path = path;
				entry.m_Label = label;
				m_Entries.Add(entry);
			}
			return entry;
		}
	}
}
