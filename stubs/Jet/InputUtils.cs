// Stand-in for the Jet framework's InputUtils and TouchData: this frame's touches from UnityEngine.Input, the mouse as touch 0 when there are none.
using UnityEngine;

/// <summary>
/// One touch slot: position in screen pixels (kept after release), touchDown while held,
/// touchThisFrame on the frame it went down, releaseThisFrame on the frame it came up.
/// </summary>
public class TouchData
{
	public Vector3 position = new Vector3();
	public bool touchDown = false;
	public bool touchThisFrame = false;
	public bool releaseThisFrame = false;
}

namespace Jet
{
	public static class InputUtils
	{
		/// <summary>
		/// Fills the slots from Input.touches (slot i = touch i), or from the left mouse button as
		/// slot 0 when there are no touches, and returns the number of touches held down.
		/// </summary>
		public static int PollTouchData(TouchData[] touches)
		{
			int count = 0;
			int touchCount = Input.touchCount;

			for (int i = 0; i < touches.Length; i++)
			{
				if (touches[i] == null)
				{
					touches[i] = new TouchData();
				}
				TouchData data = touches[i];
				bool wasDown = data.touchDown;

				if (touchCount > 0)
				{
					if (i < touchCount)
					{
						Touch touch = Input.GetTouch(i);
						bool ended = touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled;
						data.position = new Vector3(touch.position.x, touch.position.y, 0.0f);
						data.touchDown = !ended;
						data.touchThisFrame = !ended && (touch.phase == TouchPhase.Began || !wasDown);
						data.releaseThisFrame = ended;
					}
					else
					{
						data.touchThisFrame = false;
						data.releaseThisFrame = wasDown;
						data.touchDown = false;
					}
				}
				else if (i == 0)
				{
					bool down = Input.GetMouseButton(0);
					bool pressed = Input.GetMouseButtonDown(0);
					bool released = Input.GetMouseButtonUp(0);
					if (down || pressed || released)
					{
						data.position = Input.mousePosition;
					}
					data.touchDown = down;
					data.touchThisFrame = pressed || (down && !wasDown);
					data.releaseThisFrame = released || (!down && wasDown);
				}
				else
				{
					data.touchThisFrame = false;
					data.releaseThisFrame = wasDown;
					data.touchDown = false;
				}

				if (data.touchDown)
				{
					count++;
				}
			}
			return count;
		}
	}
}
