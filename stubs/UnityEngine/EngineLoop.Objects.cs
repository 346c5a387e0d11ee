// Stand-in for the engine's player loop (not the engine itself): the scene's objects, their
// messages, coroutines, Invoke and destroy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static partial class EngineLoop
	{
		internal static int s_buildingAssets;
		static readonly List<GameObject> s_objects = new List<GameObject>();
		static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
		static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
		static readonly List<InvokeEntry> s_invokes = new List<InvokeEntry>();
		static readonly List<KeyValuePair<Object, float>> s_pendingDestroys = new List<KeyValuePair<Object, float>>();
		static readonly Dictionary<(Type, string), MethodInfo> s_methods = new Dictionary<(Type, string), MethodInfo>();

		class InvokeEntry { public MonoBehaviour owner; public string method; public float due; public float repeat; }

		public static bool QuitRequested { get; internal set; }

		internal static IEnumerable<GameObject> SceneObjects() { return s_objects.Where( g => !g.m_destroyed ).ToArray(); }

		internal static void Register( GameObject go ) { s_objects.Add( go ); }
		internal static void Track( MonoBehaviour mb ) { s_behaviours.Add( mb ); }

		internal static void ComponentAdded( Component c )
		{
			if ( c is MonoBehaviour mb )
			{
				s_behaviours.Add( mb );
				if ( c.gameObject.activeInHierarchy ) AwakeAndEnable( mb );
			}
		}

		static void AwakeAndEnable( MonoBehaviour mb )
		{
			if ( mb.m_destroyed ) return;
			if ( !mb.m_awoken )
			{
				mb.m_awoken = true;
				SendNow( mb, "Awake" );
			}
			if ( mb.m_enabled && !mb.m_onEnableCalled && !mb.m_destroyed && mb.gameObject.activeInHierarchy ) Enable( mb );
		}

		internal static void Enable( MonoBehaviour mb )
		{
			if ( !mb.m_awoken ) { AwakeAndEnable( mb ); return; }
			if ( mb.m_onEnableCalled ) return;
			mb.m_onEnableCalled = true;
			SendNow( mb, "OnEnable" );
		}

		internal static void Disable( MonoBehaviour mb )
		{
			if ( !mb.m_onEnableCalled ) return;
			mb.m_onEnableCalled = false;
			SendNow( mb, "OnDisable" );
		}

		/// <summary>Awake and OnEnable for every behaviour of the hierarchy that is now active.</summary>
		internal static void Activate( GameObject go )
		{
			if ( go.m_isAsset || !go.activeInHierarchy ) return;
			foreach ( MonoBehaviour mb in go.m_components.OfType<MonoBehaviour>().ToArray() ) AwakeAndEnable( mb );
			foreach ( Transform child in go.transform.m_children.ToArray() ) Activate( child.gameObject );
		}

		internal static void Deactivate( GameObject go )
		{
			if ( go.m_isAsset ) return;
			foreach ( MonoBehaviour mb in go.m_components.OfType<MonoBehaviour>().ToArray() )
			{
				Disable( mb );
				StopCoroutines( mb, c => true );
			}
			foreach ( Transform child in go.transform.m_children.ToArray() ) Deactivate( child.gameObject );
		}

		static MethodInfo FindMethod( Type type, string name )
		{
			lock ( s_methods )
			{
				if ( s_methods.TryGetValue( (type, name), out MethodInfo found ) ) return found;
				for ( Type t = type; t != null && t != typeof( MonoBehaviour ) && t != typeof( object ); t = t.BaseType )
				{
					found = t.GetMethods( BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly )
						.Where( m => m.Name == name && m.GetParameters().Length <= 1 && !m.IsGenericMethodDefinition )
						.OrderBy( m => m.GetParameters().Length ).FirstOrDefault();
					if ( found != null ) break;
				}
				s_methods[(type, name)] = found;
				return found;
			}
		}

		/// <summary>Calls the named method if the object has it; a thrown exception is logged.</summary>
		internal static object Call( Object target, string name, object arg = null )
		{
			MethodInfo m = FindMethod( target.GetType(), name );
			if ( m == null ) return null;
			if ( arg != null && m.GetParameters().Length == 0 )
			{
				for ( Type t = target.GetType(); t != null && t != typeof( object ); t = t.BaseType )
				{
					MethodInfo withArg = t.GetMethods( BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly )
						.FirstOrDefault( x => x.Name == name && x.GetParameters().Length == 1 && x.GetParameters()[0].ParameterType.IsInstanceOfType( arg ) );
					if ( withArg != null ) { m = withArg; break; }
				}
			}
			try
			{
				return m.Invoke( target, m.GetParameters().Length == 1 ? new[] { arg } : null );
			}
			catch ( TargetInvocationException e )
			{
				Debug.LogException( e.InnerException ?? e );
				return null;
			}
		}

		/// <summary>Sends an engine message: a method returning IEnumerator starts as a coroutine.</summary>
		public static void SendNow( Object target, string message, object arg = null )
		{
			if ( target == null ) return;
			object result = Call( target, message, arg );
			if ( result is IEnumerator e && target is MonoBehaviour mb ) StartCoroutine( mb, e, message );
		}

		static bool Alive( MonoBehaviour mb ) { return !mb.m_destroyed && mb.m_gameObject != null && !mb.m_gameObject.m_destroyed; }
		static bool Running( MonoBehaviour mb ) { return Alive( mb ) && mb.m_enabled && mb.m_onEnableCalled && mb.gameObject.activeInHierarchy; }

		static void SendToAll( string message )
		{
			foreach ( MonoBehaviour mb in s_behaviours.ToArray() )
			{
				if ( !Running( mb ) ) continue;
				if ( !mb.m_started ) { mb.m_started = true; SendNow( mb, "Start" ); if ( !Running( mb ) ) continue; }
				if ( FindMethod( mb.GetType(), message ) != null ) SendNow( mb, message );
			}
		}

		/// <summary>Sends a message to every running behaviour of the scene, for example OnApplicationPause.</summary>
		public static void Broadcast( string message, object arg = null )
		{
			foreach ( MonoBehaviour mb in s_behaviours.ToArray() )
				if ( Running( mb ) ) SendNow( mb, message, arg );
		}

		// coroutines

		internal static Coroutine StartCoroutine( MonoBehaviour owner, IEnumerator routine, string methodName )
		{
			if ( routine == null ) return null;
			var co = new Coroutine { m_owner = owner, m_root = routine, m_methodName = methodName };
			if ( !Alive( owner ) || !owner.gameObject.activeInHierarchy )
			{
				Debug.LogError( "Coroutine couldn't be started because the game object '" + owner.name + "' is inactive!" );
				co.m_done = true;
				return co;
			}
			co.m_stack.Push( routine );
			s_coroutines.Add( co );
			Advance( co );
			return co;
		}

		internal static void StopCoroutines( MonoBehaviour owner, Func<Coroutine, bool> which )
		{
			foreach ( Coroutine co in s_coroutines.Where( c => c.m_owner == (object)owner && which( c ) ).ToArray() )
			{
				co.m_done = true;
				s_coroutines.Remove( co );
			}
		}

		static void Advance( Coroutine co )
		{
			while ( !co.m_done )
			{
				if ( !Alive( co.m_owner ) ) { Finish( co ); return; }
				IEnumerator top = co.m_stack.Peek();
				bool moved;
				try { moved = top.MoveNext(); }
				catch ( Exception e ) { Debug.LogException( e ); Finish( co ); return; }
				if ( !moved )
				{
					co.m_stack.Pop();
					if ( co.m_stack.Count == 0 ) { Finish( co ); return; }
					continue;
				}
				object current = top.Current;
				if ( current is IEnumerator nested && !( current is CustomYieldInstruction ) ) { co.m_stack.Push( nested ); continue; }
				co.m_waitingOn = current;
				if ( current is WaitForSeconds w ) co.m_resumeAt = Time.time + w.m_seconds;
				return;
			}
		}

		static void Finish( Coroutine co )
		{
			co.m_done = true;
			s_coroutines.Remove( co );
		}

		static bool Ready( Coroutine co, int phase )
		{
			object w = co.m_waitingOn;
			switch ( w )
			{
				case WaitForEndOfFrame _: return phase == 2;
				case WaitForFixedUpdate _: return phase == 0;
				default:
					if ( phase != 1 ) return false;
					switch ( w )
					{
						case null: return true;
						case WaitForSeconds _: return Time.time >= co.m_resumeAt;
						case CustomYieldInstruction c: return !c.keepWaiting;
						case Coroutine other: return other.m_done;
						case AsyncOperation op: return op.isDone;
						default: return true;
					}
			}
		}

		static void RunCoroutines( int phase )
		{
			foreach ( Coroutine co in s_coroutines.ToArray() )
			{
				if ( co.m_done ) continue;
				if ( !Alive( co.m_owner ) ) { Finish( co ); continue; }
				if ( Ready( co, phase ) ) Advance( co );
			}
		}

		// Invoke

		internal static void AddInvoke( MonoBehaviour owner, string method, float time, float repeat )
		{
			s_invokes.Add( new InvokeEntry { owner = owner, method = method, due = Time.time + time, repeat = repeat } );
		}
		internal static void CancelInvoke( MonoBehaviour owner, string method ) { s_invokes.RemoveAll( i => i.owner == (object)owner && ( method == null || i.method == method ) ); }

		static void RunInvokes()
		{
			foreach ( InvokeEntry i in s_invokes.ToArray() )
			{
				if ( !s_invokes.Contains( i ) ) continue;
				if ( !Alive( i.owner ) ) { s_invokes.Remove( i ); continue; }
				if ( Time.time < i.due ) continue;
				if ( i.repeat > 0f ) i.due += i.repeat; else s_invokes.Remove( i );
				SendNow( i.owner, i.method );
			}
		}

		// destroy

		internal static void ScheduleDestroy( Object obj, float t )
		{
			s_pendingDestroys.Add( new KeyValuePair<Object, float>( obj, Time.time + t ) );
		}

		static void RunDestroys( bool all )
		{
			foreach ( var pair in s_pendingDestroys.ToArray() )
			{
				if ( !all && pair.Value > Time.time ) continue;
				s_pendingDestroys.Remove( pair );
				if ( pair.Key ) DestroyNow( pair.Key );
			}
		}

		internal static void DestroyNow( Object obj )
		{
			switch ( obj )
			{
				case GameObject go:
					if ( go.m_destroyed ) return;
					if ( !go.m_isAsset && go.activeInHierarchy ) Deactivate( go );
					DestroyHierarchy( go );
					go.transform.m_parent?.m_children.Remove( go.transform );
					go.transform.m_parent = null;
					break;
				case Transform t:
					Debug.LogError( "Destroying the transform component is not permitted." );
					break;
				case Component c:
					if ( c.m_destroyed ) return;
					if ( c is MonoBehaviour mb )
					{
						Disable( mb );
						if ( mb.m_awoken ) SendNow( mb, "OnDestroy" );
						StopCoroutines( mb, x => true );
						s_behaviours.Remove( mb );
					}
					c.m_destroyed = true;
					c.gameObject?.m_components.Remove( c );
					break;
				default:
					if ( obj.m_destroyed ) return;
					SendNow( obj, "OnDisable" );
					SendNow( obj, "OnDestroy" );
					obj.m_destroyed = true;
					break;
			}
		}

		static void DestroyHierarchy( GameObject go )
		{
			foreach ( Transform child in go.transform.m_children.ToArray() ) DestroyHierarchy( child.gameObject );
			foreach ( Component c in go.m_components.ToArray() )
			{
				if ( c is MonoBehaviour mb )
				{
					if ( mb.m_awoken ) SendNow( mb, "OnDestroy" );
					StopCoroutines( mb, x => true );
					s_behaviours.Remove( mb );
					s_invokes.RemoveAll( i => i.owner == (object)mb );
				}
				c.m_destroyed = true;
			}
			go.m_destroyed = true;
			s_objects.Remove( go );
		}

		/// <summary>Destroys every scene object not kept by DontDestroyOnLoad (a scene change).</summary>
		internal static void UnloadScene()
		{
			foreach ( GameObject go in s_objects.Where( g => !g.m_destroyed && g.transform.m_parent == null && !g.m_dontDestroy ).ToArray() )
				DestroyNow( go );
		}

		// the frame

		/// <summary>Runs one frame: posted work, Start, FixedUpdate, physics, Update, coroutines and Invoke,
		/// LateUpdate, end of frame, scene changes and destroys.</summary>
		public static void Step()
		{
			// Game time advances by the same FrameTime every frame, unlike Unity, where each
			// frame's length is measured and varies.
			Time.Advance( FrameTime );
			Input.NextFrame();
			RunPosted();
			foreach ( MonoBehaviour mb in s_behaviours.ToArray() )
				if ( Running( mb ) && !mb.m_started ) { mb.m_started = true; SendNow( mb, "Start" ); }
			// FixedUpdate and the physics step run exactly once per frame here, whereas Unity runs
			// them zero or more times per frame to keep pace with its fixed timestep.
			SendToAll( "FixedUpdate" );
			Physics.Step();
			RunCoroutines( 0 );
			SendToAll( "Update" );
			RunInvokes();
			RunCoroutines( 1 );
			SendToAll( "LateUpdate" );
			RunCoroutines( 2 );
			SceneManagement.SceneManager.RunPendingLoads();
			RunDestroys( false );
		}

		/// <summary>Runs frames for the given number of seconds of game time.</summary>
		public static void Run( float seconds )
		{
			int frames = Mathf.CeilToInt( seconds / FrameTime );
			for ( int i = 0; i < frames && !QuitRequested; i++ ) Step();
		}

		/// <summary>Destroys every object and clears the engine's state, then raises Resetting.</summary>
		public static void Reset()
		{
			foreach ( GameObject go in s_objects.Where( g => !g.m_destroyed && g.transform.m_parent == null ).ToArray() ) DestroyNow( go );
			s_objects.Clear();
			s_behaviours.Clear();
			s_coroutines.Clear();
			s_invokes.Clear();
			s_pendingDestroys.Clear();
			QuitRequested = false;
			Time.ResetClock();
			Input.ResetInput();
			SceneManagement.SceneManager.ResetScenes();
			Resources.ClearCache();
			PlayerPrefs.Reload();
			ResetPosted();
		}
	}
}
