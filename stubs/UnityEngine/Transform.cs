// Stand-in for the engine's transform hierarchy (not the engine itself): computed for real.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Only Self exists here, with the value 0; Unity's Space also has World, and there World is 0
	/// and Self is 1.
	/// </summary>
	public enum Space { Self }

	public partial class Transform : Component, IEnumerable
	{
		internal Transform m_parent;
		internal readonly List<Transform> m_children = new List<Transform>();
		Vector3 m_localPosition;
		Quaternion m_localRotation = Quaternion.identity;
		Vector3 m_localScale = Vector3.one;

		internal virtual void CopyFrom( Transform other )
		{
			m_parent = other.m_parent;
			if ( m_parent != null ) m_parent.m_children[m_parent.m_children.IndexOf( other )] = this;
			m_children.AddRange( other.m_children );
			foreach ( Transform c in m_children ) c.m_parent = this;
			m_localPosition = other.m_localPosition;
			m_localRotation = other.m_localRotation;
			m_localScale = other.m_localScale;
		}

		public Vector3 localPosition { get { return m_localPosition; } set { m_localPosition = value; } }
		public Quaternion localRotation { get { return m_localRotation; } set { m_localRotation = value.normalized; } }
		public Vector3 localScale { get { return m_localScale; } set { m_localScale = value; } }

		public Vector3 position
		{
			get { return m_parent == null ? m_localPosition : m_parent.TransformPoint( m_localPosition ); }
			set { localPosition = m_parent == null ? value : m_parent.InverseTransformPoint( value ); }
		}
		public Quaternion rotation
		{
			get { return m_parent == null ? m_localRotation : m_parent.rotation * m_localRotation; }
			set { localRotation = m_parent == null ? value : Quaternion.Inverse( m_parent.rotation ) * value; }
		}
		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler( value ); } }
		public Vector3 lossyScale { get { return m_parent == null ? m_localScale : Vector3.Scale( m_parent.lossyScale, m_localScale ); } }

		public Vector3 forward { get { return rotation * Vector3.forward; } set { rotation = Quaternion.LookRotation( value ); } }
		public Vector3 right { get { return rotation * Vector3.right; } set { rotation = Quaternion.FromToRotation( Vector3.right, value ); } }
		public Vector3 up { get { return rotation * Vector3.up; } set { rotation = Quaternion.FromToRotation( Vector3.up, value ); } }

		public Transform parent { get { return m_parent; } set { SetParent( value, true ); } }
		public Transform root { get { Transform t = this; while ( t.m_parent != null ) t = t.m_parent; return t; } }
		public int childCount { get { return m_children.Count; } }

		public void SetParent( Transform p ) { SetParent( p, true ); }

		public void SetParent( Transform p, bool worldPositionStays )
		{
			if ( p == m_parent ) return;
			bool wasActive = gameObject.activeInHierarchy;
			Vector3 pos = position; Quaternion rot = rotation; Vector3 scale = lossyScale;
			m_parent?.m_children.Remove( this );
			m_parent = p;
			p?.m_children.Add( this );
			if ( worldPositionStays )
			{
				position = pos;
				rotation = rot;
				Vector3 ps = p == null ? Vector3.one : p.lossyScale;
				localScale = new Vector3( Div( scale.x, ps.x ), Div( scale.y, ps.y ), Div( scale.z, ps.z ) );
			}
			bool isActive = gameObject.activeInHierarchy;
			if ( wasActive != isActive && !gameObject.m_isAsset )
			{
				if ( isActive ) EngineLoop.Activate( gameObject ); else EngineLoop.Deactivate( gameObject );
			}
		}

		static float Div( float a, float b ) { return b == 0f ? a : a / b; }

		public Vector3 TransformPoint( Vector3 p )
		{
			Vector3 v = m_localRotation * Vector3.Scale( m_localScale, p ) + m_localPosition;
			return m_parent == null ? v : m_parent.TransformPoint( v );
		}

		public Vector3 InverseTransformPoint( Vector3 p )
		{
			Vector3 v = m_parent == null ? p : m_parent.InverseTransformPoint( p );
			v = Quaternion.Inverse( m_localRotation ) * ( v - m_localPosition );
			return new Vector3( Div( v.x, m_localScale.x ), Div( v.y, m_localScale.y ), Div( v.z, m_localScale.z ) );
		}

		public Vector3 TransformDirection( Vector3 d ) { return rotation * d; }
		public Vector3 InverseTransformDirection( Vector3 d ) { return Quaternion.Inverse( rotation ) * d; }
		public Vector3 TransformVector( Vector3 v ) { return TransformPoint( v ) - TransformPoint( Vector3.zero ); }

		public void Rotate( Vector3 axis, float angle ) { Rotate( axis, angle, Space.Self ); }
		public void Rotate( Vector3 axis, float angle, Space relativeTo )
		{
			if ( relativeTo == Space.Self ) localRotation = m_localRotation * Quaternion.AngleAxis( angle, axis );
			else rotation = Quaternion.AngleAxis( angle, axis ) * rotation;
		}

		public void LookAt( Vector3 worldPosition ) { LookAt( worldPosition, Vector3.up ); }
		public void LookAt( Vector3 worldPosition, Vector3 worldUp )
		{
			Vector3 d = worldPosition - position;
			if ( d.sqrMagnitude > 0f ) rotation = Quaternion.LookRotation( d, worldUp );
		}

		/// <summary>
		/// An index out of range throws the list's ArgumentOutOfRangeException here; Unity throws a
		/// UnityException.
		/// </summary>
		public Transform GetChild( int index ) { return m_children[index]; }
		public void SetSiblingIndex( int index )
		{
			// A root transform keeps its place here; Unity moves it among the scene's root
			// objects.
			if ( m_parent == null ) return;
			m_parent.m_children.Remove( this );
			m_parent.m_children.Insert( Mathf.Clamp( index, 0, m_parent.m_children.Count ), this );
		}
		public void SetAsFirstSibling() { SetSiblingIndex( 0 ); }
		public void SetAsLastSibling() { SetSiblingIndex( int.MaxValue ); }
		public bool IsChildOf( Transform p ) { for ( Transform t = this; t != null; t = t.m_parent ) if ( t == p ) return true; return false; }

		public Transform Find( string n )
		{
			Transform t = this;
			foreach ( string part in n.Split( '/' ) )
			{
				Transform next = null;
				foreach ( Transform c in t.m_children ) if ( c.name == part ) { next = c; break; }
				if ( next == null ) return null;
				t = next;
			}
			return t;
		}
		public Transform FindChild( string n ) { return Find( n ); }

		public IEnumerator GetEnumerator() { return m_children.ToArray().GetEnumerator(); }
	}
}
