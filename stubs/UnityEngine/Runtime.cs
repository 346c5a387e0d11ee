// Stand-in for the engine's runtime services (not the engine itself): time driven by the frame
// loop, the console log, the application, player preferences in a JSON file, and touch input
// that only a caller queues.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
	public static partial class Time
	{
		public static float time { get; private set; }
		public static float deltaTime { get; private set; }
		public static float unscaledTime { get; private set; }
		public static float realtimeSinceStartup { get; private set; }
		public static float fixedDeltaTime { get; set; } = EngineLoop.FrameTime;
		public static float timeScale { get; set; } = 1f;
		public static int frameCount { get; private set; }

		internal static void Advance( float dt )
		{
			frameCount++;
			unscaledTime += dt;
			// Grows by each frame step's dt, like unscaledTime; Unity's realtimeSinceStartup
			// follows the wall clock.
			realtimeSinceStartup += dt;
			deltaTime = dt * timeScale;
			time += deltaTime;
		}

		internal static void ResetClock()
		{
			time = deltaTime = unscaledTime = realtimeSinceStartup = 0f;
			frameCount = 0;
			timeScale = 1f;
			fixedDeltaTime = EngineLoop.FrameTime;
		}
	}

	public enum LogType { Error, Warning, Log, Exception }

	public static partial class Debug
	{
		/// <summary>Every line logged, for the host and the tests to read.</summary>
		public static event Action<LogType, string> LogMessageReceived;

		static void Write( LogType type, object message )
		{
			string text = message?.ToString() ?? "Null";
			LogMessageReceived?.Invoke( type, text );
			if ( EngineLoop.Echo ) Console.WriteLine( ( type == LogType.Log ? "" : type + ": " ) + text );
		}

		public static void Log( object message ) { Write( LogType.Log, message ); }
		public static void LogFormat( string format, params object[] args ) { Write( LogType.Log, string.Format( format, args ) ); }
		public static void LogWarning( object message ) { Write( LogType.Warning, message ); }
		public static void LogError( object message ) { Write( LogType.Error, message ); }
		public static void LogErrorFormat( string format, params object[] args ) { Write( LogType.Error, string.Format( format, args ) ); }
		public static void LogException( Exception exception ) { Write( LogType.Exception, exception ); }
		/// <summary>
		/// Draws nothing here; Unity draws the ray in the Scene view.
		/// </summary>
		public static void DrawRay( Vector3 start, Vector3 dir ) { }
	}

	public enum RuntimePlatform { IPhonePlayer = 8, Android = 11 }

	public static partial class Application
	{
		static string s_persistentDataPath;

		/// <summary>The folder for player preferences and the stand-in server's records; the host sets it.</summary>
		public static string persistentDataPath
		{
			get
			{
				if ( s_persistentDataPath == null )
				{
					// Unless the host sets a path, each run gets a new temporary folder, so
					// preferences saved by an earlier run are not read back; Unity's path is fixed
					// per application and cannot be set.
					s_persistentDataPath = Path.Combine( Path.GetTempPath(), "engine-" + Guid.NewGuid().ToString( "N" ) );
					Directory.CreateDirectory( s_persistentDataPath );
				}
				return s_persistentDataPath;
			}
			set
			{
				s_persistentDataPath = value;
				if ( value != null ) Directory.CreateDirectory( value );
				PlayerPrefs.Reload();
			}
		}

		public static string version { get; set; } = "1.0.0";
		public static RuntimePlatform platform { get; set; } = RuntimePlatform.Android;
		public static bool isPlaying { get { return true; } }
		public static int targetFrameRate { get; set; } = -1;

		/// <summary>Every address opened, newest last.</summary>
		public static readonly List<string> OpenedURLs = new List<string>();

		public static void OpenURL( string url )
		{
			// Only recorded and logged; Unity opens the address.
			OpenedURLs.Add( url );
			Debug.Log( "OpenURL: " + url );
		}

		/// <summary>
		/// Only sets a flag; Unity ends the player.
		/// </summary>
		public static void Quit() { EngineLoop.QuitRequested = true; }
	}

	public static partial class PlayerPrefs
	{
		static Dictionary<string, object> s_values;
		static string s_file;

		static Dictionary<string, object> Values
		{
			get
			{
				string file = Path.Combine( Application.persistentDataPath, "playerprefs.json" );
				if ( s_values == null || s_file != file )
				{
					s_file = file;
					s_values = new Dictionary<string, object>();
					if ( File.Exists( file ) )
					{
						var stored = JsonConvert.DeserializeObject<Dictionary<string, Newtonsoft.Json.Linq.JToken>>( File.ReadAllText( file ) );
						foreach ( var pair in stored )
						{
							var t = pair.Value.Type;
							s_values[pair.Key] = t == Newtonsoft.Json.Linq.JTokenType.Integer ? (object)pair.Value.ToObject<int>()
								: t == Newtonsoft.Json.Linq.JTokenType.Float ? pair.Value.ToObject<float>() : pair.Value.ToObject<string>();
						}
					}
				}
				return s_values;
			}
		}

		internal static void Reload() { s_values = null; }

		public static void Save() { File.WriteAllText( s_file ?? Path.Combine( Application.persistentDataPath, "playerprefs.json" ), JsonConvert.SerializeObject( Values, Formatting.Indented ) ); }
		/// <summary>
		/// Each change is written to disk at once; Unity writes on Save or on quitting.
		/// </summary>
		static void Set( string key, object value ) { Values[key] = value; Save(); }

		public static bool HasKey( string key ) { return Values.ContainsKey( key ); }
		public static void DeleteKey( string key ) { if ( Values.Remove( key ) ) Save(); }
		public static void SetInt( string key, int value ) { Set( key, value ); }
		public static void SetFloat( string key, float value ) { Set( key, value ); }
		public static void SetString( string key, string value ) { Set( key, value ?? "" ); }
		public static int GetInt( string key ) { return GetInt( key, 0 ); }
		public static int GetInt( string key, int defaultValue ) { return Values.TryGetValue( key, out object v ) && v is int i ? i : defaultValue; }
		public static float GetFloat( string key ) { return GetFloat( key, 0f ); }
		public static float GetFloat( string key, float defaultValue ) { return Values.TryGetValue( key, out object v ) && v is float f ? f : defaultValue; }
		public static string GetString( string key ) { return GetString( key, "" ); }
		public static string GetString( string key, string defaultValue ) { return Values.TryGetValue( key, out object v ) && v is string s ? s : defaultValue; }
	}

	public static partial class EngineLoop
	{
		/// <summary>Whether the log is written to the console (the host turns it on).</summary>
		public static bool Echo { get; set; }
	}
}
