using UnityEngine;

/// <summary>
/// The first finger on the screen, read from the engine's touches once per frame: where it is,
/// whether it went down or up this frame, how long it has been held and how far it has moved
/// since it went down. After release, position, time and distance keep the values of the touch
/// that ended.
/// </summary>
public static class TouchInput
{
	private static int s_frame = -1;
	private static bool s_isDown;
	private static bool s_downThisFrame;
	private static bool s_upThisFrame;
	private static float s_downTime;
	private static float s_touchTime;
	private static Vector2 s_startPosition;
	private static Vector2 s_position;

	private static bool EngineTouchIsDown
	{
		get
		{
			if (Input.touchCount == 0)
				return false;
			TouchPhase phase = Input.GetTouch(0).phase;
			return phase != TouchPhase.Ended && phase != TouchPhase.Canceled;
		}
	}

	private static void Refresh()
	{
		if (s_frame == Time.frameCount)
			return;
		s_frame = Time.frameCount;

		bool wasDown = s_isDown;
		if (Input.touchCount > 0)
			s_position = Input.GetTouch(0).position;
		s_isDown = EngineTouchIsDown;
		s_downThisFrame = s_isDown && !wasDown;
		s_upThisFrame = wasDown && !s_isDown;

		if (s_downThisFrame)
		{
			s_downTime = Time.time;
			s_startPosition = s_position;
		}
		if (s_isDown || s_upThisFrame)
			s_touchTime = Time.time - s_downTime;
	}

	public static Vector2 TouchPosition
	{
		get { Refresh(); return s_position; }
	}

	public static bool TouchDownThisFrame
	{
		get { Refresh(); return s_downThisFrame; }
	}

	public static bool TouchUpThisFrame
	{
		get { Refresh(); return s_upThisFrame; }
	}

	public static bool TouchIsDown
	{
		get { Refresh(); return s_isDown; }
	}

	/// <summary>
	/// For FixedUpdate, which may run before anything reads the frame's state: asks the engine
	/// directly.
	/// </summary>
	public static bool TouchIsDownFixed
	{
		get { return EngineTouchIsDown; }
	}

	/// <summary>
	/// Seconds since the touch went down.
	/// </summary>
	public static float TouchTime
	{
		get { Refresh(); return s_touchTime; }
	}

	/// <summary>
	/// Inches on the screen from where the touch went down to where it is, so the tap and swipe
	/// limits of the car's input settings hold on any screen.
	/// </summary>
	public static Vector2 DistanceMoved
	{
		get { Refresh(); return (s_position - s_startPosition) / Screen.dpi; }
	}

	public static int NumOfTouches
	{
		get { return Input.touchCount; }
	}
}
