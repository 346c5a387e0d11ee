// Stand-in for the engine's input, screen and device queries (not the engine itself): nothing is
// pressed unless a caller queues touches for coming frames.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public partial struct Touch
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
		None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		UpArrow = 273, DownArrow, RightArrow, LeftArrow,
		LeftShift = 304, Mouse0 = 323, Mouse1, Mouse2
	}

	public static partial class Input
	{
		static readonly Queue<Touch[]> s_queued = new Queue<Touch[]>();
		static readonly Queue<KeyCode[]> s_keys = new Queue<KeyCode[]>();
		static Touch[] s_touches = new Touch[0];
		static KeyCode[] s_keysDown = new KeyCode[0];

		/// <summary>Queues the touches of one coming frame; a frame with nothing queued has none.</summary>
		public static void QueueTouches( params Touch[] touches ) { s_queued.Enqueue( touches ); }
		/// <summary>Queues the keys pressed down in one coming frame.</summary>
		public static void QueueKeys( params KeyCode[] keys ) { s_keys.Enqueue( keys ); }

		internal static void NextFrame()
		{
			s_touches = s_queued.Count > 0 ? s_queued.Dequeue() : new Touch[0];
			s_keysDown = s_keys.Count > 0 ? s_keys.Dequeue() : new KeyCode[0];
		}

		internal static void ResetInput() { s_queued.Clear(); s_keys.Clear(); s_touches = new Touch[0]; s_keysDown = new KeyCode[0]; }

		public static int touchCount { get { return s_touches.Length; } }
		public static Touch[] touches { get { return (Touch[])s_touches.Clone(); } }
		public static Touch GetTouch( int index ) { return s_touches[index]; }
		public static bool touchSupported { get { return true; } }
		public static bool multiTouchEnabled { get; set; } = true;
		public static Vector3 mousePosition { get { return s_touches.Length > 0 ? (Vector3)s_touches[0].position : Vector3.zero; } }
		public static Vector3 acceleration { get { return Vector3.zero; } }
		public static bool anyKey { get { return s_keysDown.Length > 0 || s_touches.Length > 0; } }
		public static bool anyKeyDown { get { return anyKey; } }

		static bool Phase( int button, TouchPhase a, TouchPhase b )
		{
			if ( button != 0 || s_touches.Length == 0 ) return false;
			return s_touches[0].phase == a || s_touches[0].phase == b;
		}
		public static bool GetMouseButton( int button ) { return button == 0 && s_touches.Length > 0 && s_touches[0].phase != TouchPhase.Ended && s_touches[0].phase != TouchPhase.Canceled; }
		public static bool GetMouseButtonDown( int button ) { return Phase( button, TouchPhase.Began, TouchPhase.Began ); }
		public static bool GetMouseButtonUp( int button ) { return Phase( button, TouchPhase.Ended, TouchPhase.Canceled ); }
		public static bool GetKey( KeyCode key ) { return System.Array.IndexOf( s_keysDown, key ) >= 0; }
		public static bool GetKeyDown( KeyCode key ) { return GetKey( key ); }
		public static bool GetKeyUp( KeyCode key ) { return false; }
		public static bool GetKey( string name ) { return false; }
		public static bool GetKeyDown( string name ) { return false; }
		public static bool GetButton( string name ) { return false; }
		public static bool GetButtonDown( string name ) { return false; }
		public static bool GetButtonUp( string name ) { return false; }
		public static float GetAxis( string name ) { return 0f; }
		public static float GetAxisRaw( string name ) { return 0f; }
	}

	public enum ScreenOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, AutoRotation, Landscape = LandscapeLeft }

	public static partial class Screen
	{
		public static int width { get; set; } = 1280;
		public static int height { get; set; } = 720;
		public static float dpi { get { return 320f; } }
		public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
		public static int sleepTimeout { get; set; }
		public static bool fullScreen { get; set; } = true;
		public static Rect safeArea { get { return new Rect( 0f, 0f, width, height ); } }
		public static void SetResolution( int w, int h, bool full ) { width = w; height = h; fullScreen = full; }
	}

	public static partial class SleepTimeout { public const int NeverSleep = -1; public const int SystemSetting = -2; }

	public static partial class SystemInfo
	{
		public static string deviceModel { get { return "stand-in device"; } }
		public static string deviceName { get { return "stand-in"; } }
		public static string operatingSystem { get { return "stand-in OS"; } }
		public static string deviceUniqueIdentifier { get { return "stand-in-device"; } }
		public static int systemMemorySize { get { return 4096; } }
		public static int graphicsMemorySize { get { return 1024; } }
		public static int processorCount { get { return System.Environment.ProcessorCount; } }
		public static bool supportsImageEffects { get { return true; } }
	}

	public enum ShadowResolution { Low, Medium, High, VeryHigh }

	public static partial class QualitySettings
	{
		public static int antiAliasing { get; set; }
		public static ShadowResolution shadowResolution { get; set; }
		public static int vSyncCount { get; set; }
		public static int GetQualityLevel() { return 0; }
		public static void SetQualityLevel( int index ) { }
		public static void SetQualityLevel( int index, bool applyExpensiveChanges ) { }
	}

	public static partial class Handheld
	{
		public static void Vibrate() { }
	}
}
