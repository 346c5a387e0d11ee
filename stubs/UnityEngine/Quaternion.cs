// Stand-in for the engine's rotation and matrix math (not the engine itself): computed for real.
using System;

namespace UnityEngine
{
	[Serializable]
	public partial struct Quaternion : IEquatable<Quaternion>
	{
		public float x, y, z, w;

		public Quaternion( float x, float y, float z, float w ) { this.x = x; this.y = y; this.z = z; this.w = w; }

		public static Quaternion identity { get { return new Quaternion( 0f, 0f, 0f, 1f ); } }

		public Quaternion normalized
		{
			get
			{
				float m = (float)Math.Sqrt( x * x + y * y + z * z + w * w );
				return m < 1e-9f ? identity : new Quaternion( x / m, y / m, z / m, w / m );
			}
		}

		public static float Dot( Quaternion a, Quaternion b ) { return a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w; }

		public static Quaternion AngleAxis( float angle, Vector3 axis )
		{
			Vector3 n = axis.normalized;
			if ( n.sqrMagnitude < 1e-12f ) return identity;
			float h = angle * Mathf.Deg2Rad * 0.5f, s = (float)Math.Sin( h );
			return new Quaternion( n.x * s, n.y * s, n.z * s, (float)Math.Cos( h ) );
		}

		public void ToAngleAxis( out float angle, out Vector3 axis )
		{
			Quaternion q = normalized;
			angle = 2f * (float)Math.Acos( Mathf.Clamp( q.w, -1f, 1f ) ) * Mathf.Rad2Deg;
			float s = (float)Math.Sqrt( Math.Max( 0f, 1f - q.w * q.w ) );
			axis = s < 1e-6f ? Vector3.right : new Vector3( q.x / s, q.y / s, q.z / s );
		}

		public static Quaternion Euler( float x, float y, float z )
		{
			return AngleAxis( y, Vector3.up ) * AngleAxis( x, Vector3.right ) * AngleAxis( z, Vector3.forward );
		}
		public static Quaternion Euler( Vector3 e ) { return Euler( e.x, e.y, e.z ); }

		public Vector3 eulerAngles
		{
			get
			{
				float m12 = 2f * ( y * z - w * x );
				float ex, ey, ez;
				if ( Math.Abs( m12 ) < 0.999999f )
				{
					ex = (float)Math.Asin( -m12 );
					ey = (float)Math.Atan2( 2f * ( x * z + w * y ), 1f - 2f * ( x * x + y * y ) );
					ez = (float)Math.Atan2( 2f * ( x * y + w * z ), 1f - 2f * ( x * x + z * z ) );
				}
				else
				{
					ex = m12 < 0f ? Mathf.PI * 0.5f : -Mathf.PI * 0.5f;
					ey = (float)Math.Atan2( -2f * ( x * z - w * y ), 1f - 2f * ( y * y + z * z ) );
					ez = 0f;
				}
				return new Vector3( Wrap( ex * Mathf.Rad2Deg ), Wrap( ey * Mathf.Rad2Deg ), Wrap( ez * Mathf.Rad2Deg ) );
			}
			set { this = Euler( value ); }
		}

		static float Wrap( float a ) { a %= 360f; if ( a < 0f ) a += 360f; return a; }

		public static Quaternion Inverse( Quaternion q )
		{
			float n = Dot( q, q );
			if ( n < 1e-12f ) return identity;
			return new Quaternion( -q.x / n, -q.y / n, -q.z / n, q.w / n );
		}

		public static float Angle( Quaternion a, Quaternion b )
		{
			float d = Math.Min( Math.Abs( Dot( a.normalized, b.normalized ) ), 1f );
			return d > 0.999999f ? 0f : (float)Math.Acos( d ) * 2f * Mathf.Rad2Deg;
		}

		public static Quaternion LookRotation( Vector3 forward ) { return LookRotation( forward, Vector3.up ); }

		public static Quaternion LookRotation( Vector3 forward, Vector3 upwards )
		{
			Vector3 f = forward.normalized;
			if ( f.sqrMagnitude < 1e-12f ) return identity;
			Vector3 r = Vector3.Cross( upwards, f );
			if ( r.sqrMagnitude < 1e-12f ) r = Vector3.Cross( Math.Abs( f.y ) < 0.9f ? Vector3.up : Vector3.forward, f );
			r = r.normalized;
			Vector3 u = Vector3.Cross( f, r );
			return FromBasis( r, u, f );
		}

		static Quaternion FromBasis( Vector3 r, Vector3 u, Vector3 f )
		{
			float m00 = r.x, m01 = u.x, m02 = f.x, m10 = r.y, m11 = u.y, m12 = f.y, m20 = r.z, m21 = u.z, m22 = f.z;
			float trace = m00 + m11 + m22;
			Quaternion q;
			if ( trace > 0f )
			{
				float s = (float)Math.Sqrt( trace + 1f ) * 2f;
				q = new Quaternion( ( m21 - m12 ) / s, ( m02 - m20 ) / s, ( m10 - m01 ) / s, 0.25f * s );
			}
			else if ( m00 > m11 && m00 > m22 )
			{
				float s = (float)Math.Sqrt( 1f + m00 - m11 - m22 ) * 2f;
				q = new Quaternion( 0.25f * s, ( m01 + m10 ) / s, ( m02 + m20 ) / s, ( m21 - m12 ) / s );
			}
			else if ( m11 > m22 )
			{
				float s = (float)Math.Sqrt( 1f + m11 - m00 - m22 ) * 2f;
				q = new Quaternion( ( m01 + m10 ) / s, 0.25f * s, ( m12 + m21 ) / s, ( m02 - m20 ) / s );
			}
			else
			{
				float s = (float)Math.Sqrt( 1f + m22 - m00 - m11 ) * 2f;
				q = new Quaternion( ( m02 + m20 ) / s, ( m12 + m21 ) / s, 0.25f * s, ( m10 - m01 ) / s );
			}
			return q.normalized;
		}

		public static Quaternion FromToRotation( Vector3 from, Vector3 to )
		{
			Vector3 a = from.normalized, b = to.normalized;
			float d = Vector3.Dot( a, b );
			if ( d > 0.999999f ) return identity;
			if ( d < -0.999999f )
			{
				Vector3 axis = Vector3.Cross( Vector3.right, a );
				if ( axis.sqrMagnitude < 1e-6f ) axis = Vector3.Cross( Vector3.up, a );
				return AngleAxis( 180f, axis );
			}
			return AngleAxis( Vector3.Angle( a, b ), Vector3.Cross( a, b ) );
		}

		public void SetFromToRotation( Vector3 from, Vector3 to ) { this = FromToRotation( from, to ); }
		public void SetLookRotation( Vector3 view ) { this = LookRotation( view ); }

		public static Quaternion Slerp( Quaternion a, Quaternion b, float t ) { return SlerpUnclamped( a, b, Mathf.Clamp01( t ) ); }

		public static Quaternion SlerpUnclamped( Quaternion a, Quaternion b, float t )
		{
			float d = Dot( a, b );
			if ( d < 0f ) { b = new Quaternion( -b.x, -b.y, -b.z, -b.w ); d = -d; }
			if ( d > 0.9995f ) return LerpUnclamped( a, b, t );
			float theta = (float)Math.Acos( d ), s = (float)Math.Sin( theta );
			float wa = (float)Math.Sin( ( 1f - t ) * theta ) / s, wb = (float)Math.Sin( t * theta ) / s;
			return new Quaternion( a.x * wa + b.x * wb, a.y * wa + b.y * wb, a.z * wa + b.z * wb, a.w * wa + b.w * wb ).normalized;
		}

		public static Quaternion Lerp( Quaternion a, Quaternion b, float t ) { return LerpUnclamped( a, b, Mathf.Clamp01( t ) ); }

		public static Quaternion LerpUnclamped( Quaternion a, Quaternion b, float t )
		{
			if ( Dot( a, b ) < 0f ) b = new Quaternion( -b.x, -b.y, -b.z, -b.w );
			return new Quaternion( a.x + ( b.x - a.x ) * t, a.y + ( b.y - a.y ) * t, a.z + ( b.z - a.z ) * t, a.w + ( b.w - a.w ) * t ).normalized;
		}

		public static Quaternion RotateTowards( Quaternion from, Quaternion to, float maxDegreesDelta )
		{
			float angle = Angle( from, to );
			if ( angle == 0f ) return to;
			return SlerpUnclamped( from, to, Math.Min( 1f, maxDegreesDelta / angle ) );
		}

		public static Quaternion operator *( Quaternion a, Quaternion b )
		{
			return new Quaternion(
				a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
				a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
				a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
				a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z );
		}

		public static Vector3 operator *( Quaternion q, Vector3 v )
		{
			float x2 = q.x * 2f, y2 = q.y * 2f, z2 = q.z * 2f;
			float xx = q.x * x2, yy = q.y * y2, zz = q.z * z2, xy = q.x * y2, xz = q.x * z2, yz = q.y * z2;
			float wx = q.w * x2, wy = q.w * y2, wz = q.w * z2;
			return new Vector3(
				( 1f - ( yy + zz ) ) * v.x + ( xy - wz ) * v.y + ( xz + wy ) * v.z,
				( xy + wz ) * v.x + ( 1f - ( xx + zz ) ) * v.y + ( yz - wx ) * v.z,
				( xz - wy ) * v.x + ( yz + wx ) * v.y + ( 1f - ( xx + yy ) ) * v.z );
		}

		public static bool operator ==( Quaternion a, Quaternion b ) { return Dot( a, b ) > 0.999999f; }
		public static bool operator !=( Quaternion a, Quaternion b ) { return !( a == b ); }

		public bool Equals( Quaternion o ) { return x == o.x && y == o.y && z == o.z && w == o.w; }
		public override bool Equals( object o ) { return o is Quaternion q && Equals( q ); }
		public override int GetHashCode() { return HashCode.Combine( x, y, z, w ); }
		public override string ToString() { return string.Format( "({0:F1}, {1:F1}, {2:F1}, {3:F1})", x, y, z, w ); }
	}

	[Serializable]
	public partial struct Matrix4x4
	{
		readonly float[] m;

		Matrix4x4( float[] values ) { m = values; }

		float[] M { get { return m ?? new float[16]; } }
		public float this[int row, int column] { get { return M[row * 4 + column]; } }

		public static Matrix4x4 identity { get { var a = new float[16]; a[0] = a[5] = a[10] = a[15] = 1f; return new Matrix4x4( a ); } }

		public static Matrix4x4 TRS( Vector3 pos, Quaternion q, Vector3 s )
		{
			Vector3 r = q * new Vector3( s.x, 0f, 0f ), u = q * new Vector3( 0f, s.y, 0f ), f = q * new Vector3( 0f, 0f, s.z );
			return new Matrix4x4( new[] { r.x, u.x, f.x, pos.x, r.y, u.y, f.y, pos.y, r.z, u.z, f.z, pos.z, 0f, 0f, 0f, 1f } );
		}

		public Vector3 MultiplyPoint( Vector3 p ) { return MultiplyPoint3x4( p ); }
		public Vector3 MultiplyPoint3x4( Vector3 p )
		{
			float[] a = M;
			return new Vector3( a[0] * p.x + a[1] * p.y + a[2] * p.z + a[3], a[4] * p.x + a[5] * p.y + a[6] * p.z + a[7], a[8] * p.x + a[9] * p.y + a[10] * p.z + a[11] );
		}
		public Vector3 MultiplyVector( Vector3 p )
		{
			float[] a = M;
			return new Vector3( a[0] * p.x + a[1] * p.y + a[2] * p.z, a[4] * p.x + a[5] * p.y + a[6] * p.z, a[8] * p.x + a[9] * p.y + a[10] * p.z );
		}

		public Matrix4x4 inverse
		{
			get
			{
				var a = (float[])M.Clone();
				var inv = identity.M;
				for ( int c = 0; c < 4; c++ )
				{
					int p = c;
					for ( int r = c + 1; r < 4; r++ ) if ( Math.Abs( a[r * 4 + c] ) > Math.Abs( a[p * 4 + c] ) ) p = r;
					if ( Math.Abs( a[p * 4 + c] ) < 1e-12f ) return new Matrix4x4( new float[16] );
					for ( int k = 0; k < 4; k++ )
					{
						float t = a[c * 4 + k]; a[c * 4 + k] = a[p * 4 + k]; a[p * 4 + k] = t;
						t = inv[c * 4 + k]; inv[c * 4 + k] = inv[p * 4 + k]; inv[p * 4 + k] = t;
					}
					float d = a[c * 4 + c];
					for ( int k = 0; k < 4; k++ ) { a[c * 4 + k] /= d; inv[c * 4 + k] /= d; }
					for ( int r = 0; r < 4; r++ )
					{
						if ( r == c ) continue;
						float f = a[r * 4 + c];
						for ( int k = 0; k < 4; k++ ) { a[r * 4 + k] -= f * a[c * 4 + k]; inv[r * 4 + k] -= f * inv[c * 4 + k]; }
					}
				}
				return new Matrix4x4( inv );
			}
		}

		public static Matrix4x4 operator *( Matrix4x4 x, Matrix4x4 y )
		{
			float[] a = x.M, b = y.M, r = new float[16];
			for ( int i = 0; i < 4; i++ )
				for ( int j = 0; j < 4; j++ )
					for ( int k = 0; k < 4; k++ ) r[i * 4 + j] += a[i * 4 + k] * b[k * 4 + j];
			return new Matrix4x4( r );
		}
	}
}
