// The start: does what the engine does on opening the first scene, `loading`, then runs frames.
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

static class Program
{
	/// <summary>
	/// Exits with 2 on any unknown argument, or on --seconds or --data given without a value,
	/// because both fall through to the usage branch.
	/// </summary>
	static int Main( string[] args )
	{
		float seconds = -1f;
		string data = null;
		for ( int i = 0; i < args.Length; i++ )
		{
			// Invariant culture makes "1.5" parse the same under every locale; a negative or
			// absent value means no time limit.
			if ( args[i] == "--seconds" && i + 1 < args.Length ) seconds = float.Parse( args[++i], CultureInfo.InvariantCulture );
			else if ( args[i] == "--data" && i + 1 < args.Length ) data = args[++i];
			else
			{
				Console.Error.WriteLine( "usage: dotnet run --project host [-- --seconds N] [--data DIR]" );
				return 2;
			}
		}

		// Without --data, each run gets a new folder under the temp path, unique by its GUID.
		Application.persistentDataPath = data != null ? Path.GetFullPath( data ) : Path.Combine( Path.GetTempPath(), "game-" + Guid.NewGuid().ToString( "N" ) );
		EngineLoop.Echo = true;
		Console.WriteLine( "host: data folder " + Application.persistentDataPath );
		Console.WriteLine( "host: opening scene loading" );

		GameObject prefab = Resources.Load<GameObject>( "loading" );
		GameObject scene = UnityEngine.Object.Instantiate( prefab );
		scene.name = prefab.name;

		var clock = Stopwatch.StartNew();
		int frames = 0;
		// With a time limit the frames run as fast as possible: a frame time of 0.02 and --seconds
		// 2 stop after 100 frames.
		while ( !EngineLoop.QuitRequested && ( seconds < 0f || frames * EngineLoop.FrameTime < seconds ) )
		{
			EngineLoop.Step();
			frames++;
			if ( seconds < 0f )
			{
				// Real-time pacing sleeps until the stopwatch reaches frames × FrameTime; behind
				// schedule, wait is not positive and the next frame runs at once.
				int wait = (int)( frames * EngineLoop.FrameTime * 1000f - clock.ElapsedMilliseconds );
				if ( wait > 0 ) Thread.Sleep( wait );
			}
		}
		Console.WriteLine( "host: stopped after " + frames + " frames in scene " + SceneManager.GetActiveScene().name );
		return 0;
	}
}
