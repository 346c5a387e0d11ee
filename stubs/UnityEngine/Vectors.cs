// Stand-in for the engine's vector math (not the engine itself): computed for real.
using System;

namespace UnityEngine
{
	[Serializable]
	public partial struct Vector3 : IEquatable<Vector3>
	{
		public const float kEpsilon = 1e-5f;
		public float x, y, z;

		public Vector3( float x, float y, float z ) { this.x = x; this.y = y; this.z = z; }
		public Vector3( float x, float y ) { this.x = x; this.y = y; z = 0f; }

		public float this[int i]
		{
			get { return i == 0 ? x : i == 1 ? y : i == 2 ? z : throw new IndexOutOfRangeException(); }
			set { if ( i == 0 ) x = value; else if ( i == 1 ) y = value; else if ( i == 2 ) z = value; else throw new IndexOutOfRangeException(); }
		}

		public static Vector3 zero { get { return new Vector3( 0f, 0f, 0f ); } }
		public static Vector3 one { get { return new Vector3( 1f, 1f, 1f ); } }
		public static Vector3 up { get { return new Vector3( 0f, 1f, 0f ); } }
		public static Vector3 down { get { return new Vector3( 0f, -1f, 0f ); } }
		public static Vector3 left { get { return new Vector3( -1f, 0f, 0f ); } }
		public static Vector3 right { get { return new Vector3( 1f, 0f, 0f ); } }
		public static Vector3 forward { get { return new Vector3( 0f, 0f, 1f ); } }
		public static Vector3 back { get { return new Vector3( 0f, 0f, -1f ); } }

		public float sqrMagnitude { get { return x * x + y * y + z * z; } }
		public float magnitude { get { return (float)Math.Sqrt( sqrMagnitude ); } }
		public Vector3 normalized { get { return Normalize( this ); } }

		public static Vector3 Normalize( Vector3 v ) { float m = v.magnitude; return m > kEpsilon ? v / m : zero; }
		public static float Dot( Vector3 a, Vector3 b ) { return a.x * b.x + a.y * b.y + a.z * b.z; }
		public static Vector3 Cross( Vector3 a, Vector3 b ) { return new Vector3( a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x ); }
		public static float Distance( Vector3 a, Vector3 b ) { return ( a - b ).magnitude; }
		public static Vector3 Scale( Vector3 a, Vector3 b ) { return new Vector3( a.x * b.x, a.y * b.y, a.z * b.z ); }
		public static Vector3 Min( Vector3 a, Vector3 b ) { return new Vector3( Math.Min( a.x, b.x ), Math.Min( a.y, b.y ), Math.Min( a.z, b.z ) ); }
		public static Vector3 Max( Vector3 a, Vector3 b ) { return new Vector3( Math.Max( a.x, b.x ), Math.Max( a.y, b.y ), Math.Max( a.z, b.z ) ); }
		public static Vector3 Lerp( Vector3 a, Vector3 b, float t ) { return LerpUnclamped( a, b, Mathf.Clamp01( t ) ); }
		public static Vector3 LerpUnclamped( Vector3 a, Vector3 b, float t ) { return new Vector3( a.x + ( b.x - a.x ) * t, a.y + ( b.y - a.y ) * t, a.z + ( b.z - a.z ) * t ); }
		public static Vector3 Project( Vector3 v, Vector3 n ) { float d = Dot( n, n ); return d < Mathf.Epsilon ? zero : n * ( Dot( v, n ) / d ); }
		public static Vector3 ProjectOnPlane( Vector3 v, Vector3 n ) { return v - Project( v, n ); }

		public static float Angle( Vector3 from, Vector3 to )
		{
			float d = (float)Math.Sqrt( from.sqrMagnitude * to.sqrMagnitude );
			if ( d < 1e-15f ) return 0f;
			return (float)Math.Acos( Mathf.Clamp( Dot( from, to ) / d, -1f, 1f ) ) * Mathf.Rad2Deg;
		}

		public static float SignedAngle( Vector3 from, Vector3 to, Vector3 axis )
		{
			float a = Angle( from, to );
			return Dot( axis, Cross( from, to ) ) < 0f ? -a : a;
		}

		public static Vector3 MoveTowards( Vector3 current, Vector3 target, float maxDistanceDelta )
		{
			Vector3 d = target - current;
			float m = d.magnitude;
			if ( m <= maxDistanceDelta || m == 0f ) return target;
			return current + d / m * maxDistanceDelta;
		}

		public static Vector3 Slerp( Vector3 a, Vector3 b, float t )
		{
			t = Mathf.Clamp01( t );
			float ma = a.magnitude, mb = b.magnitude;
			if ( ma < kEpsilon || mb < kEpsilon ) return Lerp( a, b, t );
			Vector3 na = a / ma, nb = b / mb;
			float angle = Angle( na, nb );
			Vector3 axis = Cross( na, nb );
			if ( axis.sqrMagnitude < 1e-12f ) return Lerp( a, b, t );
			return Quaternion.AngleAxis( angle * t, axis ) * na * Mathf.Lerp( ma, mb, t );
		}

		public static Vector3 RotateTowards( Vector3 current, Vector3 target, float maxRadiansDelta, float maxMagnitudeDelta )
		{
			float mc = current.magnitude, mt = target.magnitude;
			if ( mc < kEpsilon || mt < kEpsilon ) return MoveTowards( current, target, maxMagnitudeDelta );
			float angle = Angle( current, target ) * Mathf.Deg2Rad;
			// A negative maxRadiansDelta gives a negative step, which Slerp clamps to 0, so this
			// stub keeps the direction and changes only the length; Unity turns such a vector away
			// from the target.
			float step = angle <= 0f ? 1f : Math.Min( 1f, maxRadiansDelta / angle );
			Vector3 dir = Slerp( current / mc, target / mt, step ).normalized;
			return dir * Mathf.MoveTowards( mc, mt, maxMagnitudeDelta );
		}

		public static Vector3 operator +( Vector3 a, Vector3 b ) { return new Vector3( a.x + b.x, a.y + b.y, a.z + b.z ); }
		public static Vector3 operator -( Vector3 a, Vector3 b ) { return new Vector3( a.x - b.x, a.y - b.y, a.z - b.z ); }
		public static Vector3 operator *( Vector3 a, float d ) { return new Vector3( a.x * d, a.y * d, a.z * d ); }
		public static Vector3 operator *( float d, Vector3 a ) { return new Vector3( a.x * d, a.y * d, a.z * d ); }
		public static Vector3 operator /( Vector3 a, float d ) { return new Vector3( a.x / d, a.y / d, a.z / d ); }
		public static bool operator ==( Vector3 a, Vector3 b ) { return ( a - b ).sqrMagnitude < 9.99999944E-11f; }
		public static bool operator !=( Vector3 a, Vector3 b ) { return !( a == b ); }
		public static implicit operator Vector2( Vector3 v ) { return new Vector2( v.x, v.y ); }
		public static implicit operator Vector3( Vector2 v ) { return new Vector3( v.x, v.y, 0f ); }

		public bool Equals( Vector3 o ) { return x == o.x && y == o.y && z == o.z; }
		public override bool Equals( object o ) { return o is Vector3 v && Equals( v ); }
		public override int GetHashCode() { return HashCode.Combine( x, y, z ); }
		public override string ToString() { return string.Format( "({0:F1}, {1:F1}, {2:F1})", x, y, z ); }
	}

	[Serializable]
	public partial struct Vector2 : IEquatable<Vector2>
	{
		public float x, y;

		public Vector2( float x, float y ) { this.x = x; this.y = y; }

		public static Vector2 zero { get { return new Vector2( 0f, 0f ); } }
		public static Vector2 one { get { return new Vector2( 1f, 1f ); } }
		public static Vector2 up { get { return new Vector2( 0f, 1f ); } }
		public static Vector2 down { get { return new Vector2( 0f, -1f ); } }

		public float sqrMagnitude { get { return x * x + y * y; } }
		public float magnitude { get { return (float)Math.Sqrt( sqrMagnitude ); } }
		public Vector2 normalized { get { float m = magnitude; return m > 1e-5f ? this / m : zero; } }

		public static float Dot( Vector2 a, Vector2 b ) { return a.x * b.x + a.y * b.y; }
		public static float Distance( Vector2 a, Vector2 b ) { return ( a - b ).magnitude; }
		public static Vector2 Lerp( Vector2 a, Vector2 b, float t ) { return LerpUnclamped( a, b, Mathf.Clamp01( t ) ); }
		public static Vector2 LerpUnclamped( Vector2 a, Vector2 b, float t ) { return new Vector2( a.x + ( b.x - a.x ) * t, a.y + ( b.y - a.y ) * t ); }
		public static Vector2 Scale( Vector2 a, Vector2 b ) { return new Vector2( a.x * b.x, a.y * b.y ); }

		public static Vector2 operator +( Vector2 a, Vector2 b ) { return new Vector2( a.x + b.x, a.y + b.y ); }
		public static Vector2 operator -( Vector2 a, Vector2 b ) { return new Vector2( a.x - b.x, a.y - b.y ); }
		public static Vector2 operator -( Vector2 a ) { return new Vector2( -a.x, -a.y ); }
		public static Vector2 operator *( Vector2 a, float d ) { return new Vector2( a.x * d, a.y * d ); }
		public static Vector2 operator /( Vector2 a, float d ) { return new Vector2( a.x / d, a.y / d ); }
		public static bool operator ==( Vector2 a, Vector2 b ) { return ( a - b ).sqrMagnitude < 9.99999944E-11f; }
		public static bool operator !=( Vector2 a, Vector2 b ) { return !( a == b ); }

		public bool Equals( Vector2 o ) { return x == o.x && y == o.y; }
		public override bool Equals( object o ) { return o is Vector2 v && Equals( v ); }
		public override int GetHashCode() { return HashCode.Combine( x, y ); }
		public override string ToString() { return string.Format( "({0:F1}, {1:F1})", x, y ); }
	}

}
