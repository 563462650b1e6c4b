// Stand-in for the Jet framework's MathUtils: byte colours, screen bearings and easing curves.
using UnityEngine;

public static class MathUtils
{
	public enum EasingType
	{
		Linear,
		Quadratic,
		Cubic
	}

	public static class Easing
	{
		/// <summary>Ease in and out over t in 0..1 (clamped): slow at both ends, 0.5 at t = 0.5.</summary>
		public static float EaseInOut(float t, EasingType type)
		{
			t = Mathf.Clamp01(t);
			int power = 1;
			switch (type)
			{
				case EasingType.Quadratic:
					power = 2;
					break;
				case EasingType.Cubic:
					power = 3;
					break;
			}
			if (t < 0.5f)
			{
				return 0.5f * Mathf.Pow(2.0f * t, power);
			}
			return 1.0f - 0.5f * Mathf.Pow(2.0f * (1.0f - t), power);
		}
	}

	/// <summary>Components 0..255.</summary>
	public static Color ColorFromRGBA(int r, int g, int b, int a = 255)
	{
		return new Color(r / 255.0f, g / 255.0f, b / 255.0f, a / 255.0f);
	}

	/// <summary>
	/// The compass bearing of a 2D vector in view space (y grows downward), in radians, 0 to 2π,
	/// clockwise from up: up (0,-1) is 0, right (1,0) is π/2, down (0,1) is π, left (-1,0) is 3π/2.
	/// </summary>
	public static float GetBearing(Vector2 direction)
	{
		float angle = Mathf.Atan2(direction.x, -direction.y);
		if (angle < 0.0f)
		{
			angle += 2.0f * Mathf.PI;
		}
		return angle;
	}
}
