// Stand-in for the Unity engine's Input (with Touch, TouchPhase, KeyCode): mouse, touches, keys and axes fed by the host.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TouchPhase
	{
		Began = 0,
		Moved = 1,
		Stationary = 2,
		Ended = 3,
		Canceled = 4
	}

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 deltaPosition { get; set; }
		public float deltaTime { get; set; }
		public int tapCount { get; set; }
		public TouchPhase phase { get; set; }
	}

	public enum KeyCode
	{
		None = 0,
		Backspace = 8,
		Tab = 9,
		Return = 13,
		Escape = 27,
		Space = 32,
		Minus = 45,
		Equals = 61,
		Mouse0 = 323,
		Mouse1 = 324,
		Mouse2 = 325
	}

	/// <summary>
	/// Host members (call them between EngineHost.Step() calls; what is set is seen by the next frame):
	/// <list type="bullet">
	/// <item><c>Input.SetMousePosition(Vector3 position)</c>: screen pixels, origin bottom-left; stays until changed.</item>
	/// <item><c>Input.SetMouseButton(int button, bool held)</c>: press/release; GetMouseButtonDown/Up are true for exactly the next frame.</item>
	/// <item><c>Input.SetKey(KeyCode key, bool held)</c>: likewise for keys (GetKey, GetKeyDown, GetKeyUp).</item>
	/// <item><c>Input.SetTouches(params Touch[] touches)</c>: the touches of the next frame (each with fingerId, position, phase);
	/// a zero deltaPosition is filled from the same finger's last position. After each frame Began/Moved touches become
	/// Stationary (deltaPosition zero) and Ended/Canceled ones are dropped, so a tap is SetTouches(Began) Step, SetTouches(Ended) Step.</item>
	/// <item><c>Input.SetAxis(string axisName, float value)</c>: value returned by GetAxis; stays until changed (default 0).</item>
	/// </list>
	/// EngineHost.Reset() clears all of it.
	/// </summary>
	public class Input
	{
		static Vector3 s_MousePosition;
		static readonly bool[] s_MouseHeld = new bool[3];
		static readonly bool[] s_MouseDown = new bool[3];
		static readonly bool[] s_MouseUp = new bool[3];
		static readonly HashSet<KeyCode> s_KeysHeld = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> s_KeysDown = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> s_KeysUp = new HashSet<KeyCode>();
		static readonly List<Touch> s_Touches = new List<Touch>();
		static readonly Dictionary<string, float> s_Axes = new Dictionary<string, float>();

		public static bool multiTouchEnabled { get; set; } = true;

		public static Vector3 mousePosition
		{
			get { return s_MousePosition; }
		}

		public static bool GetMouseButton(int button)
		{
			return button >= 0 && button < 3 && s_MouseHeld[button];
		}

		public static bool GetMouseButtonDown(int button)
		{
			return button >= 0 && button < 3 && s_MouseDown[button];
		}

		public static bool GetMouseButtonUp(int button)
		{
			return button >= 0 && button < 3 && s_MouseUp[button];
		}

		public static bool GetKey(KeyCode key)
		{
			return s_KeysHeld.Contains(key);
		}

		public static bool GetKeyDown(KeyCode key)
		{
			return s_KeysDown.Contains(key);
		}

		public static bool GetKeyUp(KeyCode key)
		{
			return s_KeysUp.Contains(key);
		}

		public static float GetAxis(string axisName)
		{
			float value;
			return s_Axes.TryGetValue(axisName, out value) ? value : 0.0f;
		}

		public static int touchCount
		{
			get { return s_Touches.Count; }
		}

		public static Touch GetTouch(int index)
		{
			return s_Touches[index];
		}

		public static Touch[] touches
		{
			get { return s_Touches.ToArray(); }
		}

		// ---- Host members ----

		public static void SetMousePosition(Vector3 position)
		{
			s_MousePosition = position;
		}

		public static void SetMouseButton(int button, bool held)
		{
			if (s_MouseHeld[button] != held)
			{
				s_MouseHeld[button] = held;
				if (held)
				{
					s_MouseDown[button] = true;
				}
				else
				{
					s_MouseUp[button] = true;
				}
			}
		}

		public static void SetKey(KeyCode key, bool held)
		{
			if (held && s_KeysHeld.Add(key))
			{
				s_KeysDown.Add(key);
			}
			else if (!held && s_KeysHeld.Remove(key))
			{
				s_KeysUp.Add(key);
			}
		}

		public static void SetTouches(params Touch[] touches)
		{
			List<Touch> previous = new List<Touch>(s_Touches);
			s_Touches.Clear();
			foreach (Touch t in touches)
			{
				Touch touch = t;
				if (touch.deltaPosition == Vector2.zero)
				{
					foreach (Touch p in previous)
					{
						if (p.fingerId == touch.fingerId)
						{
							touch.deltaPosition = touch.position - p.position;
						}
					}
				}
				touch.deltaTime = EngineHost.StepSeconds;
				if (touch.tapCount == 0)
				{
					touch.tapCount = 1;
				}
				s_Touches.Add(touch);
			}
		}

		public static void SetAxis(string axisName, float value)
		{
			s_Axes[axisName] = value;
		}

		internal static void EndFrame()
		{
			for (int i = 0; i < 3; i++)
			{
				s_MouseDown[i] = false;
				s_MouseUp[i] = false;
			}
			s_KeysDown.Clear();
			s_KeysUp.Clear();
			for (int i = s_Touches.Count - 1; i >= 0; i--)
			{
				Touch t = s_Touches[i];
				if (t.phase == TouchPhase.Ended || t.phase == TouchPhase.Canceled)
				{
					s_Touches.RemoveAt(i);
					continue;
				}
				t.phase = TouchPhase.Stationary;
				t.deltaPosition = Vector2.zero;
				s_Touches[i] = t;
			}
		}

		internal static void Reset()
		{
			s_MousePosition = Vector3.zero;
			for (int i = 0; i < 3; i++)
			{
				s_MouseHeld[i] = false;
			}
			s_KeysHeld.Clear();
			s_Touches.Clear();
			s_Axes.Clear();
			EndFrame();
			multiTouchEnabled = true;
		}
	}
}
