// Stand-in for the Jet framework's EventManager and CallBackManager: named events with an optional payload.
using System.Collections.Generic;

public class CallBackManager
{
	public delegate void CallBackDelegate(object payload);
}

/// <summary>
/// TriggerEvent(name, payload) calls every handler registered under that name, in registration
/// order. Handlers may register or deregister during the call: the handlers are taken from a copy,
/// and one deregistered during the call before its turn is skipped.
/// </summary>
public class EventManager : Jet.Singleton<EventManager>
{
	private Dictionary<string, List<CallBackManager.CallBackDelegate>> m_Handlers = new Dictionary<string, List<CallBackManager.CallBackDelegate>>();

	private EventManager()
	{
	}

	public void RegisterForEvent(CallBackManager.CallBackDelegate callback, string eventName)
	{
		if (callback == null || eventName == null)
		{
			return;
		}

		List<CallBackManager.CallBackDelegate> handlers;
		if (!m_Handlers.TryGetValue(eventName, out handlers))
		{
			handlers = new List<CallBackManager.CallBackDelegate>();
			m_Handlers[eventName] = handlers;
		}
		handlers.Add(callback);
	}

	/// <summary>
	/// Removes one registration of the same method on the same object (delegate equality).
	/// </summary>
	public void DeRegisterForEvent(CallBackManager.CallBackDelegate callback, string eventName)
	{
		if (callback == null || eventName == null)
		{
			return;
		}

		List<CallBackManager.CallBackDelegate> handlers;
		if (m_Handlers.TryGetValue(eventName, out handlers))
		{
			handlers.Remove(callback);
		}
	}

	public void TriggerEvent(string eventName, object payload = null)
	{
		List<CallBackManager.CallBackDelegate> handlers;
		if (eventName == null || !m_Handlers.TryGetValue(eventName, out handlers) || handlers.Count == 0)
		{
			return;
		}

		CallBackManager.CallBackDelegate[] copy = handlers.ToArray();
		foreach (CallBackManager.CallBackDelegate handler in copy)
		{
			if (handlers.Contains(handler))
			{
				handler(payload);
			}
		}
	}
}
