// Stand-in for the engine's object model (not the engine itself): identity, destroy, instantiate.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public partial class Object
	{
		static int s_nextId;
		internal readonly int m_instanceId = ++s_nextId;
		internal bool m_destroyed;
		string m_name = "";

		public virtual string name
		{
			get { return m_name; }
			set { m_name = value ?? ""; }
		}

		public int GetInstanceID() { return m_instanceId; }

		public override string ToString() { return name + " (" + GetType().FullName + ")"; }
		public override bool Equals( object other ) { return other is Object o ? this == o : other == null && IsNull( this ); }
		public override int GetHashCode() { return m_instanceId; }

		static bool IsNull( Object o ) { return ReferenceEquals( o, null ) || o.m_destroyed; }

		public static bool operator ==( Object a, Object b )
		{
			bool an = IsNull( a ), bn = IsNull( b );
			if ( an || bn ) return an && bn;
			return ReferenceEquals( a, b );
		}
		public static bool operator !=( Object a, Object b ) { return !( a == b ); }
		public static implicit operator bool( Object o ) { return !IsNull( o ); }

		public static void Destroy( Object obj ) { Destroy( obj, 0f ); }
		public static void Destroy( Object obj, float t ) { if ( !IsNull( obj ) ) EngineLoop.ScheduleDestroy( obj, t ); }
		public static void DestroyImmediate( Object obj ) { if ( !IsNull( obj ) ) EngineLoop.DestroyNow( obj ); }

		public static void DontDestroyOnLoad( Object target )
		{
			GameObject go = target as GameObject ?? ( target as Component )?.gameObject;
			if ( go == null ) return;
			if ( go.transform.parent == null ) go.m_dontDestroy = true;
			else Debug.LogWarning( "DontDestroyOnLoad only works for root GameObjects or components on root GameObjects." );
		}

		public static T Instantiate<T>( T original ) where T : Object { return (T)Cloner.Clone( original, null, false, null ); }
		public static T Instantiate<T>( T original, Transform parent ) where T : Object { return (T)Cloner.Clone( original, parent, false, null ); }
		public static T Instantiate<T>( T original, Transform parent, bool instantiateInWorldSpace ) where T : Object { return (T)Cloner.Clone( original, parent, instantiateInWorldSpace, null ); }
		public static T Instantiate<T>( T original, Vector3 position, Quaternion rotation ) where T : Object { return (T)Cloner.Clone( original, null, false, Tuple.Create( position, rotation ) ); }
		public static T Instantiate<T>( T original, Vector3 position, Quaternion rotation, Transform parent ) where T : Object { return (T)Cloner.Clone( original, parent, false, Tuple.Create( position, rotation ) ); }

		public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType( typeof( T ) ); }
		public static Object FindObjectOfType( Type type ) { return FindObjectsOfType( type ).FirstOrDefault(); }
		public static T[] FindObjectsOfType<T>() where T : Object { return FindObjectsOfType( typeof( T ) ).Cast<T>().ToArray(); }

		public static Object[] FindObjectsOfType( Type type )
		{
			var found = new List<Object>();
			foreach ( GameObject go in EngineLoop.SceneObjects() )
			{
				if ( !go.activeInHierarchy ) continue;
				if ( type.IsAssignableFrom( typeof( GameObject ) ) ) found.Add( go );
				foreach ( Component c in go.m_components )
					if ( type.IsInstanceOfType( c ) && !( c is Behaviour b && !b.enabled ) ) found.Add( c );
			}
			return found.ToArray();
		}
	}

	public partial class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance( typeof( T ) ); }
		public static ScriptableObject CreateInstance( Type type )
		{
			var so = (ScriptableObject)Activator.CreateInstance( type, true );
			so.name = "";
			Fields.FillDefaults( so );
			EngineLoop.SendNow( so, "Awake" );
			EngineLoop.SendNow( so, "OnEnable" );
			return so;
		}
	}
}
