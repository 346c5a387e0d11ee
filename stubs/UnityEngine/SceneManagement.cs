// Stand-in for the engine's scene loading (not the engine itself): scenes hold nothing here; a load
// destroys the objects not kept by DontDestroyOnLoad and changes the active scene's name.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode { Single }

	public partial struct Scene
	{
		internal string m_name;
		public string name { get { return m_name; } }
		public static bool operator ==( Scene a, Scene b ) { return a.m_name == b.m_name; }
		public static bool operator !=( Scene a, Scene b ) { return a.m_name != b.m_name; }
		public override bool Equals( object o ) { return o is Scene s && s == this; }
		public override int GetHashCode() { return m_name?.GetHashCode() ?? 0; }
	}

	public static partial class SceneManager
	{
		static Scene s_active = new Scene { m_name = "loading" };
		static readonly List<(string name, AsyncOperation op)> s_pending = new List<(string, AsyncOperation)>();

		public static event Action<Scene, LoadSceneMode> sceneLoaded;
		public static event Action<Scene> sceneUnloaded;
		public static event Action<Scene, Scene> activeSceneChanged;

		/// <summary>Every scene activated, in order, for the host and the tests.</summary>
		public static readonly List<string> History = new List<string>();

		public static Scene GetActiveScene() { return s_active; }

		public static void LoadScene( string sceneName ) { LoadScene( sceneName, LoadSceneMode.Single ); }
		public static void LoadScene( string sceneName, LoadSceneMode mode ) { s_pending.Add( (sceneName, new AsyncOperation()) ); }

		public static AsyncOperation LoadSceneAsync( string sceneName ) { return LoadSceneAsync( sceneName, LoadSceneMode.Single ); }
		public static AsyncOperation LoadSceneAsync( string sceneName, LoadSceneMode mode )
		{
			var op = new AsyncOperation();
			s_pending.Add( (sceneName, op) );
			return op;
		}

		/// <summary>At the end of a frame: an operation allowed to activate replaces the scene; one
		/// that is held waits at 0.9 progress.</summary>
		internal static void RunPendingLoads()
		{
			for ( int i = 0; i < s_pending.Count; i++ )
			{
				var (name, op) = s_pending[i];
				if ( op.m_progress < 0.9f ) { op.m_progress = 0.9f; continue; }
				if ( !op.allowSceneActivation ) continue;
				s_pending.RemoveAt( i );
				Activate( name );
				op.Complete();
				return;
			}
		}

		static void Activate( string name )
		{
			Scene old = s_active;
			EngineLoop.UnloadScene();
			sceneUnloaded?.Invoke( old );
			s_active = new Scene { m_name = name };
			History.Add( name );
			Debug.Log( "Scene activated: " + name );
			activeSceneChanged?.Invoke( old, s_active );
			sceneLoaded?.Invoke( s_active, LoadSceneMode.Single );
		}

		internal static void ResetScenes()
		{
			s_pending.Clear();
			History.Clear();
			s_active = new Scene { m_name = "loading" };
			sceneLoaded = null;
			sceneUnloaded = null;
			activeSceneChanged = null;
		}
	}
}
