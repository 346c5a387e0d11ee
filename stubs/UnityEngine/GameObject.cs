// Stand-in for the engine's game objects and components (not the engine itself).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

	public sealed partial class GameObject : Object
	{
		internal Transform m_transform;
		internal readonly List<Component> m_components = new List<Component>();
		internal bool m_activeSelf = true;
		internal bool m_isAsset;
		internal bool m_dontDestroy;

		public string tag { get; set; } = "Untagged";
		public int layer { get; set; }
		public bool isStatic { get; set; }

		public GameObject() : this( "New Game Object" ) { }
		public GameObject( string name ) : this( name, new Type[0] ) { }

		public GameObject( string name, params Type[] components )
		{
			this.name = name;
			m_isAsset = EngineLoop.s_buildingAssets > 0;
			bool rect = components.Any( t => typeof( RectTransform ).IsAssignableFrom( t ) );
			m_transform = rect ? new RectTransform() : new Transform();
			m_transform.m_gameObject = this;
			m_components.Add( m_transform );
			if ( !m_isAsset ) EngineLoop.Register( this );
			foreach ( Type t in components )
				if ( !typeof( Transform ).IsAssignableFrom( t ) ) AddComponent( t );
		}

		public GameObject gameObject { get { return this; } }
		public Transform transform { get { return m_transform; } }
		public bool activeSelf { get { return m_activeSelf; } }
		public bool activeInHierarchy
		{
			get
			{
				if ( m_destroyed || !m_activeSelf ) return false;
				Transform p = m_transform.m_parent;
				return p == null || p.gameObject.activeInHierarchy;
			}
		}
		public SceneManagement.Scene scene { get { return SceneManagement.SceneManager.GetActiveScene(); } }

		public void SetActive( bool value )
		{
			if ( m_activeSelf == value ) return;
			bool before = activeInHierarchy;
			m_activeSelf = value;
			bool after = activeInHierarchy;
			if ( m_isAsset || before == after ) return;
			if ( after ) EngineLoop.Activate( this ); else EngineLoop.Deactivate( this );
		}

		public bool CompareTag( string t ) { return tag == t; }

		public T AddComponent<T>() where T : Component { return (T)AddComponent( typeof( T ) ); }

		public Component AddComponent( Type type )
		{
			if ( typeof( Transform ).IsAssignableFrom( type ) )
			{
				if ( type == typeof( RectTransform ) && !( m_transform is RectTransform ) ) ReplaceTransform( new RectTransform() );
				return m_transform;
			}
			var c = (Component)Activator.CreateInstance( type, true );
			c.m_gameObject = this;
			Fields.FillDefaults( c );
			m_components.Add( c );
			if ( !m_isAsset ) EngineLoop.ComponentAdded( c );
			return c;
		}

		internal void ReplaceTransform( Transform t )
		{
			Transform old = m_transform;
			t.m_gameObject = this;
			t.CopyFrom( old );
			m_components[m_components.IndexOf( old )] = t;
			m_transform = t;
			old.m_destroyed = true;
		}

		public T GetComponent<T>() { return (T)(object)GetComponent( typeof( T ) ); }
		public Component GetComponent( Type type ) { return m_components.FirstOrDefault( c => !c.m_destroyed && type.IsInstanceOfType( c ) ); }
		public Component GetComponent( string type ) { return m_components.FirstOrDefault( c => !c.m_destroyed && c.GetType().Name == type ); }
		public T[] GetComponents<T>() { return m_components.Where( c => !c.m_destroyed && c is T ).Cast<T>().ToArray(); }
		public void GetComponents<T>( List<T> results ) { results.Clear(); results.AddRange( GetComponents<T>() ); }
		public Component[] GetComponents( Type type ) { return m_components.Where( c => !c.m_destroyed && type.IsInstanceOfType( c ) ).ToArray(); }

		public T GetComponentInChildren<T>() { return GetComponentInChildren<T>( false ); }
		public T GetComponentInChildren<T>( bool includeInactive ) { return (T)(object)GetComponentInChildren( typeof( T ), includeInactive ); }
		public Component GetComponentInChildren( Type type ) { return GetComponentInChildren( type, false ); }
		public Component GetComponentInChildren( Type type, bool includeInactive ) { return GetComponentsInChildren( type, includeInactive ).FirstOrDefault(); }

		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>( false ); }
		public T[] GetComponentsInChildren<T>( bool includeInactive ) { return GetComponentsInChildren( typeof( T ), includeInactive ).Cast<T>().ToArray(); }
		public void GetComponentsInChildren<T>( List<T> results ) { results.Clear(); results.AddRange( GetComponentsInChildren<T>( false ) ); }
		public void GetComponentsInChildren<T>( bool includeInactive, List<T> results ) { results.Clear(); results.AddRange( GetComponentsInChildren<T>( includeInactive ) ); }

		public Component[] GetComponentsInChildren( Type type, bool includeInactive = false )
		{
			var found = new List<Component>();
			CollectInChildren( type, includeInactive, found );
			return found.ToArray();
		}

		void CollectInChildren( Type type, bool includeInactive, List<Component> found )
		{
			if ( m_destroyed || ( !includeInactive && !m_isAsset && !activeInHierarchy ) || ( !includeInactive && m_isAsset && !m_activeSelf ) ) return;
			found.AddRange( m_components.Where( c => !c.m_destroyed && type.IsInstanceOfType( c ) ) );
			foreach ( Transform child in m_transform.m_children.ToArray() ) child.gameObject.CollectInChildren( type, includeInactive, found );
		}

		public T GetComponentInParent<T>() { return (T)(object)GetComponentInParent( typeof( T ) ); }
		public Component GetComponentInParent( Type type )
		{
			for ( Transform t = m_transform; t != null; t = t.m_parent )
			{
				Component c = t.gameObject.GetComponent( type );
				if ( c != null ) return c;
			}
			return null;
		}
		public T[] GetComponentsInParent<T>( bool includeInactive = false )
		{
			var found = new List<T>();
			for ( Transform t = m_transform; t != null; t = t.m_parent ) found.AddRange( t.gameObject.GetComponents<T>() );
			return found.ToArray();
		}

		public void SendMessage( string methodName ) { SendMessage( methodName, null, SendMessageOptions.RequireReceiver ); }
		public void SendMessage( string methodName, object value ) { SendMessage( methodName, value, SendMessageOptions.RequireReceiver ); }
		public void SendMessage( string methodName, SendMessageOptions options ) { SendMessage( methodName, null, options ); }
		public void SendMessage( string methodName, object value, SendMessageOptions options )
		{
			foreach ( MonoBehaviour mb in GetComponents<MonoBehaviour>() ) EngineLoop.SendNow( mb, methodName, value );
		}
		public void BroadcastMessage( string methodName ) { BroadcastMessage( methodName, null, SendMessageOptions.RequireReceiver ); }
		public void BroadcastMessage( string methodName, object value ) { BroadcastMessage( methodName, value, SendMessageOptions.RequireReceiver ); }
		public void BroadcastMessage( string methodName, SendMessageOptions options ) { BroadcastMessage( methodName, null, options ); }
		public void BroadcastMessage( string methodName, object value, SendMessageOptions options )
		{
			foreach ( MonoBehaviour mb in GetComponentsInChildren<MonoBehaviour>() ) EngineLoop.SendNow( mb, methodName, value );
		}

		public static GameObject Find( string name )
		{
			foreach ( GameObject go in EngineLoop.SceneObjects() )
			{
				if ( !go.activeInHierarchy || go.transform.parent != null ) continue;
				if ( go.name == name ) return go;
				int slash = name.IndexOf( '/' );
				if ( slash > 0 && go.name == name.Substring( 0, slash ) )
				{
					Transform t = go.transform.Find( name.Substring( slash + 1 ) );
					if ( t != null && t.gameObject.activeInHierarchy ) return t.gameObject;
				}
			}
			foreach ( GameObject go in EngineLoop.SceneObjects() )
				if ( go.activeInHierarchy && go.name == name ) return go;
			return null;
		}
		public static GameObject FindWithTag( string tag ) { return FindGameObjectWithTag( tag ); }
		public static GameObject FindGameObjectWithTag( string tag ) { return FindGameObjectsWithTag( tag ).FirstOrDefault(); }
		public static GameObject[] FindGameObjectsWithTag( string tag ) { return EngineLoop.SceneObjects().Where( g => g.activeInHierarchy && g.tag == tag ).ToArray(); }

		public static GameObject CreatePrimitive( PrimitiveType type )
		{
			var go = new GameObject( type.ToString() );
			go.AddComponent<MeshFilter>();
			go.AddComponent<MeshRenderer>();
			return go;
		}
	}

	public enum PrimitiveType { Sphere, Capsule, Cylinder, Cube, Plane, Quad }

	public partial class Component : Object
	{
		internal GameObject m_gameObject;

		public GameObject gameObject { get { return m_gameObject; } }
		public Transform transform { get { return m_gameObject.m_transform; } }
		public override string name { get { return m_gameObject != null ? m_gameObject.name : base.name; } set { if ( m_gameObject != null ) m_gameObject.name = value; else base.name = value; } }
		public string tag { get { return m_gameObject.tag; } set { m_gameObject.tag = value; } }

		public bool CompareTag( string t ) { return m_gameObject.tag == t; }

		public T GetComponent<T>() { return m_gameObject.GetComponent<T>(); }
		public Component GetComponent( Type type ) { return m_gameObject.GetComponent( type ); }
		public Component GetComponent( string type ) { return m_gameObject.GetComponent( type ); }
		public T[] GetComponents<T>() { return m_gameObject.GetComponents<T>(); }
		public void GetComponents<T>( List<T> results ) { m_gameObject.GetComponents( results ); }
		public Component[] GetComponents( Type type ) { return m_gameObject.GetComponents( type ); }
		public T GetComponentInChildren<T>() { return m_gameObject.GetComponentInChildren<T>(); }
		public T GetComponentInChildren<T>( bool includeInactive ) { return m_gameObject.GetComponentInChildren<T>( includeInactive ); }
		public Component GetComponentInChildren( Type type ) { return m_gameObject.GetComponentInChildren( type ); }
		public T[] GetComponentsInChildren<T>() { return m_gameObject.GetComponentsInChildren<T>(); }
		public T[] GetComponentsInChildren<T>( bool includeInactive ) { return m_gameObject.GetComponentsInChildren<T>( includeInactive ); }
		public void GetComponentsInChildren<T>( List<T> results ) { m_gameObject.GetComponentsInChildren( results ); }
		public void GetComponentsInChildren<T>( bool includeInactive, List<T> results ) { m_gameObject.GetComponentsInChildren( includeInactive, results ); }
		public Component[] GetComponentsInChildren( Type type, bool includeInactive = false ) { return m_gameObject.GetComponentsInChildren( type, includeInactive ); }
		public T GetComponentInParent<T>() { return m_gameObject.GetComponentInParent<T>(); }
		public T[] GetComponentsInParent<T>( bool includeInactive = false ) { return m_gameObject.GetComponentsInParent<T>( includeInactive ); }

		public void SendMessage( string methodName ) { m_gameObject.SendMessage( methodName ); }
		public void SendMessage( string methodName, object value ) { m_gameObject.SendMessage( methodName, value ); }
		public void SendMessage( string methodName, object value, SendMessageOptions options ) { m_gameObject.SendMessage( methodName, value, options ); }
		public void BroadcastMessage( string methodName ) { m_gameObject.BroadcastMessage( methodName ); }
		public void BroadcastMessage( string methodName, object value ) { m_gameObject.BroadcastMessage( methodName, value ); }
	}

	public partial class Behaviour : Component
	{
		internal bool m_enabled = true;

		public bool enabled
		{
			get { return m_enabled; }
			set
			{
				if ( m_enabled == value ) return;
				m_enabled = value;
				if ( this is MonoBehaviour mb && m_gameObject != null && !m_gameObject.m_isAsset && m_gameObject.activeInHierarchy )
				{
					if ( value ) EngineLoop.Enable( mb ); else EngineLoop.Disable( mb );
				}
			}
		}
		public bool isActiveAndEnabled { get { return m_enabled && m_gameObject != null && m_gameObject.activeInHierarchy; } }
	}
}
