// Stand-in for the engine's game objects and components (not the engine itself).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public enum SendMessageOptions { RequireReceiver }

	public sealed partial class GameObject : Object
	{
		internal Transform m_transform;
		internal readonly List<Component> m_components = new List<Component>();
		internal bool m_activeSelf = true;
		internal bool m_isAsset;
		internal bool m_dontDestroy;

		public string tag { get; set; } = "Untagged";
		public int layer { get; set; }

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

		public void SetActive( bool value )
		{
			if ( m_activeSelf == value ) return;
			bool before = activeInHierarchy;
			m_activeSelf = value;
			bool after = activeInHierarchy;
			if ( m_isAsset || before == after ) return;
			if ( after ) EngineLoop.Activate( this ); else EngineLoop.Deactivate( this );
		}

		/// <summary>
		/// Compares the strings only, so a tag name that is not defined just gives false here,
		/// unlike Unity, which also logs an error for an undefined tag.
		/// </summary>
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
		public T[] GetComponents<T>() { return m_components.Where( c => !c.m_destroyed && c is T ).Cast<T>().ToArray(); }

		public T GetComponentInChildren<T>() { return GetComponentInChildren<T>( false ); }
		public T GetComponentInChildren<T>( bool includeInactive ) { return (T)(object)GetComponentInChildren( typeof( T ), includeInactive ); }
		public Component GetComponentInChildren( Type type, bool includeInactive ) { return GetComponentsInChildren( type, includeInactive ).FirstOrDefault(); }

		public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>( false ); }
		public T[] GetComponentsInChildren<T>( bool includeInactive ) { return GetComponentsInChildren( typeof( T ), includeInactive ).Cast<T>().ToArray(); }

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
		/// <summary>
		/// Walks every ancestor whether it is active or not, unlike Unity, whose
		/// GetComponentInParent without includeInactive skips components on inactive GameObjects.
		/// </summary>
		public Component GetComponentInParent( Type type )
		{
			for ( Transform t = m_transform; t != null; t = t.m_parent )
			{
				Component c = t.gameObject.GetComponent( type );
				if ( c != null ) return c;
			}
			return null;
		}

		public void SendMessage( string methodName, object value ) { SendMessage( methodName, value, SendMessageOptions.RequireReceiver ); }
		/// <summary>
		/// The options argument is ignored, so no error is logged when no MonoBehaviour receives
		/// the message, unlike Unity with RequireReceiver.
		/// </summary>
		public void SendMessage( string methodName, object value, SendMessageOptions options )
		{
			foreach ( MonoBehaviour mb in GetComponents<MonoBehaviour>() ) EngineLoop.SendNow( mb, methodName, value );
		}
	}

	public partial class Component : Object
	{
		internal GameObject m_gameObject;

		public GameObject gameObject { get { return m_gameObject; } }
		public Transform transform { get { return m_gameObject.m_transform; } }
		public override string name { get { return m_gameObject != null ? m_gameObject.name : base.name; } set { if ( m_gameObject != null ) m_gameObject.name = value; else base.name = value; } }
		public string tag { get { return m_gameObject.tag; } set { m_gameObject.tag = value; } }

		public bool CompareTag( string t ) { return m_gameObject.tag == t; }

		public T GetComponent<T>() { return m_gameObject.GetComponent<T>(); }
		public T GetComponentInChildren<T>() { return m_gameObject.GetComponentInChildren<T>(); }
		public T[] GetComponentsInChildren<T>() { return m_gameObject.GetComponentsInChildren<T>(); }
		public T[] GetComponentsInChildren<T>( bool includeInactive ) { return m_gameObject.GetComponentsInChildren<T>( includeInactive ); }
		public T GetComponentInParent<T>() { return m_gameObject.GetComponentInParent<T>(); }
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
