// Stand-in for the game engine's player loop (not the engine itself): the host and the tests
// call Step() to run one frame with a fixed time step; Reset() returns the engine to a clean state.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public static partial class EngineLoop
	{
		public const float FrameTime = 0.02f;

		static readonly List<Action> s_posted = new List<Action>();

		/// <summary>Raised by Reset(): every stand-in clears its own state.</summary>
		public static event Action Resetting;

		/// <summary>Runs the action at the start of the next frame, before Update.</summary>
		public static void Post( Action action )
		{
			lock ( s_posted ) s_posted.Add( action );
		}

		static void RunPosted()
		{
			Action[] due;
			lock ( s_posted ) { due = s_posted.ToArray(); s_posted.Clear(); }
			foreach ( Action a in due )
			{
				try { a(); }
				catch ( Exception e ) { Debug.LogException( e ); }
			}
		}

		static void ResetPosted()
		{
			lock ( s_posted ) s_posted.Clear();
			Resetting?.Invoke();
		}
	}
}
