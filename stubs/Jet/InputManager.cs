// Stand-in for the Jet framework's InputManager: a flag by which UI code marks this frame's touch as used.

/// <summary>
/// ConsumeInput marks the input as used by a menu or popup; the camera reads it and clears it at
/// the end of its frame (CameraController.LateUpdate calls UnConsumeInput).
/// </summary>
public class InputManager : Jet.Singleton<InputManager>
{
	private bool m_InputConsumed = false;

	private InputManager()
	{
	}

	public void ConsumeInput()
	{
		m_InputConsumed = true;
	}

	public void UnConsumeInput()
	{
		m_InputConsumed = false;
	}

	public bool IsInputConsumed()
	{
		return m_InputConsumed;
	}
}
