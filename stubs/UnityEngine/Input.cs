// Stand-in for the engine's input, screen and device queries (not the engine itself): nothing is
// pressed unless a caller queues touches or keys for coming frames.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TouchPhase { Began, Moved, Ended, Canceled }

	public partial struct Touch
	{
		public Vector2 position { get; set; }
		public TouchPhase phase { get; set; }
	}

	public enum KeyCode
	{
		Escape = 27, Alpha1 = 49
	}

	public static partial class Input
	{
		static readonly Queue<Touch[]> s_queued = new Queue<Touch[]>();
		static Touch[] s_touches = new Touch[0];
		static readonly Queue<KeyCode[]> s_queuedKeys = new Queue<KeyCode[]>();
		static KeyCode[] s_keys = new KeyCode[0], s_lastKeys = new KeyCode[0];

		/// <summary>Queues the touches of one coming frame; a frame with nothing queued has none.</summary>
		public static void QueueTouches( params Touch[] touches ) { s_queued.Enqueue( touches ); }

		/// <summary>Queues the keys held down in one coming frame.</summary>
		public static void QueueKeys( params KeyCode[] keys ) { s_queuedKeys.Enqueue( keys ); }

		internal static void NextFrame()
		{
			s_touches = s_queued.Count > 0 ? s_queued.Dequeue() : new Touch[0];
			s_lastKeys = s_keys;
			s_keys = s_queuedKeys.Count > 0 ? s_queuedKeys.Dequeue() : new KeyCode[0];
		}

		internal static void ResetInput() { s_queued.Clear(); s_touches = new Touch[0]; s_queuedKeys.Clear(); s_keys = s_lastKeys = new KeyCode[0]; }

		public static int touchCount { get { return s_touches.Length; } }
		public static Touch GetTouch( int index ) { return s_touches[index]; }
		/// <summary>
		/// The first queued touch stands in for the mouse here, and with no touches the position is
		/// zero, whereas Unity reports the real pointer.
		/// </summary>
		public static Vector3 mousePosition { get { return s_touches.Length > 0 ? (Vector3)s_touches[0].position : Vector3.zero; } }

		static bool Phase( int button, TouchPhase a, TouchPhase b )
		{
			if ( button != 0 || s_touches.Length == 0 ) return false;
			return s_touches[0].phase == a || s_touches[0].phase == b;
		}
		public static bool GetMouseButtonDown( int button ) { return Phase( button, TouchPhase.Began, TouchPhase.Began ); }
		public static bool GetKey( KeyCode key ) { return System.Array.IndexOf( s_keys, key ) >= 0; }
		public static bool GetKeyDown( KeyCode key ) { return GetKey( key ) && System.Array.IndexOf( s_lastKeys, key ) < 0; }
	}

	public static partial class Screen
	{
		/// <summary>
		/// These are settable with fixed defaults here, while Unity's Screen.width and
		/// Screen.height are read-only and report the actual screen.
		/// </summary>
		public static int width { get; set; } = 1280;
		public static int height { get; set; } = 720;
		public static float dpi { get { return 320f; } }
	}

	public static partial class SystemInfo
	{
		public static string deviceModel { get { return "stand-in device"; } }
		public static string operatingSystem { get { return "stand-in OS"; } }
	}

	public enum ShadowResolution { VeryHigh }

	public static partial class QualitySettings
	{
		public static int antiAliasing { get; set; }
		public static ShadowResolution shadowResolution { get; set; }
	}
}
