// Stand-in for the engine's math helpers, colours, rectangles, bounds, curves and random numbers
// (not the engine itself): computed for real.
using System;
using System.Linq;

namespace UnityEngine
{
	public static partial class Mathf
	{
		public const float PI = (float)Math.PI;
		public const float Deg2Rad = PI / 180f;
		public const float Rad2Deg = 180f / PI;
		public static readonly float Epsilon = float.Epsilon;

		public static float Sin( float f ) { return (float)Math.Sin( f ); }
		public static float Cos( float f ) { return (float)Math.Cos( f ); }
		public static float Tan( float f ) { return (float)Math.Tan( f ); }
		public static float Atan( float f ) { return (float)Math.Atan( f ); }
		public static float Atan2( float y, float x ) { return (float)Math.Atan2( y, x ); }
		public static float Sqrt( float f ) { return (float)Math.Sqrt( f ); }
		public static float Abs( float f ) { return Math.Abs( f ); }
		public static int Abs( int v ) { return Math.Abs( v ); }
		public static float Min( float a, float b ) { return a < b ? a : b; }
		public static int Min( int a, int b ) { return a < b ? a : b; }
		public static float Max( float a, float b ) { return a > b ? a : b; }
		public static int Max( int a, int b ) { return a > b ? a : b; }
		public static float Pow( float f, float p ) { return (float)Math.Pow( f, p ); }
		public static float Exp( float p ) { return (float)Math.Exp( p ); }
		public static float Floor( float f ) { return (float)Math.Floor( f ); }
		public static int CeilToInt( float f ) { return (int)Math.Ceiling( f ); }
		public static int FloorToInt( float f ) { return (int)Math.Floor( f ); }
		public static int RoundToInt( float f ) { return (int)Math.Round( f, MidpointRounding.ToEven ); }
		public static float Sign( float f ) { return f >= 0f ? 1f : -1f; }
		public static float Clamp( float value, float min, float max ) { return value < min ? min : value > max ? max : value; }
		public static int Clamp( int value, int min, int max ) { return value < min ? min : value > max ? max : value; }
		public static float Clamp01( float value ) { return Clamp( value, 0f, 1f ); }
		public static float Lerp( float a, float b, float t ) { return a + ( b - a ) * Clamp01( t ); }
		public static float LerpUnclamped( float a, float b, float t ) { return a + ( b - a ) * t; }
		public static float LerpAngle( float a, float b, float t ) { return a + DeltaAngle( a, b ) * Clamp01( t ); }
		public static float InverseLerp( float a, float b, float value ) { return a != b ? Clamp01( ( value - a ) / ( b - a ) ) : 0f; }
		public static float MoveTowards( float current, float target, float maxDelta )
		{
			return Math.Abs( target - current ) <= maxDelta ? target : current + Math.Sign( target - current ) * maxDelta;
		}
		public static float Repeat( float t, float length ) { return Clamp( t - Floor( t / length ) * length, 0f, length ); }
		public static float DeltaAngle( float current, float target )
		{
			float d = Repeat( target - current, 360f );
			return d > 180f ? d - 360f : d;
		}
		/// <summary>
		/// Returns 0.5 plus a quarter of a sine of a sum of scaled x and y, so results stay within
		/// 0.25 to 0.75 and repeat along the sine, unlike Unity, whose PerlinNoise gives gradient
		/// noise.
		/// </summary>
		public static float PerlinNoise( float x, float y ) { return 0.5f + 0.25f * ( (float)Math.Sin( x * 12.9898f + y * 78.233f ) ); }
	}

	public static partial class Random
	{
		/// <summary>
		/// The fixed seed 0 gives the same sequence on every run, unlike Unity, which seeds its
		/// generator differently at each startup unless Random.InitState is called.
		/// </summary>
		static System.Random s_random = new System.Random( 0 );

		public static float value { get { return (float)s_random.NextDouble(); } }
		/// <summary>
		/// NextDouble never returns 1, so max itself is never produced, unlike Unity's float Range,
		/// which can return both ends.
		/// </summary>
		public static float Range( float min, float max ) { return min + (float)s_random.NextDouble() * ( max - min ); }
		public static int Range( int min, int max ) { return max <= min ? min : s_random.Next( min, max ); }
		public static Vector2 insideUnitCircle { get { float a = Range( 0f, Mathf.PI * 2f ), r = Mathf.Sqrt( value ); return new Vector2( Mathf.Cos( a ) * r, Mathf.Sin( a ) * r ); } }
	}

	[Serializable]
	public partial struct Color : IEquatable<Color>
	{
		public float r, g, b, a;

		public Color( float r, float g, float b, float a ) { this.r = r; this.g = g; this.b = b; this.a = a; }
		public Color( float r, float g, float b ) : this( r, g, b, 1f ) { }

		public static Color white { get { return new Color( 1f, 1f, 1f ); } }
		public static Color black { get { return new Color( 0f, 0f, 0f ); } }
		public static Color red { get { return new Color( 1f, 0f, 0f ); } }
		public static Color green { get { return new Color( 0f, 1f, 0f ); } }
		public static Color yellow { get { return new Color( 1f, 0.921568632f, 0.0156862754f ); } }
		public static Color gray { get { return new Color( 0.5f, 0.5f, 0.5f ); } }

		public static Color Lerp( Color x, Color y, float t ) { t = Mathf.Clamp01( t ); return LerpUnclamped( x, y, t ); }
		public static Color LerpUnclamped( Color x, Color y, float t ) { return new Color( x.r + ( y.r - x.r ) * t, x.g + ( y.g - x.g ) * t, x.b + ( y.b - x.b ) * t, x.a + ( y.a - x.a ) * t ); }

		public static Color operator +( Color x, Color y ) { return new Color( x.r + y.r, x.g + y.g, x.b + y.b, x.a + y.a ); }
		public static Color operator -( Color x, Color y ) { return new Color( x.r - y.r, x.g - y.g, x.b - y.b, x.a - y.a ); }
		/// <summary>
		/// Compares all four channels exactly, unlike Unity, whose Color equality treats colours as
		/// equal when their squared difference is below a small tolerance.
		/// </summary>
		public static bool operator ==( Color x, Color y ) { return x.Equals( y ); }
		public static bool operator !=( Color x, Color y ) { return !x.Equals( y ); }

		public bool Equals( Color o ) { return r == o.r && g == o.g && b == o.b && a == o.a; }
		public override bool Equals( object o ) { return o is Color c && Equals( c ); }
		public override int GetHashCode() { return HashCode.Combine( r, g, b, a ); }
		public override string ToString() { return string.Format( "RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a ); }
	}

	[Serializable]
	public partial struct Color32
	{
		public byte r, g, b, a;

		public Color32( byte r, byte g, byte b, byte a ) { this.r = r; this.g = g; this.b = b; this.a = a; }

		static byte ToByte( float f ) { return (byte)Math.Round( Mathf.Clamp01( f ) * 255f ); }
		public static implicit operator Color32( Color c ) { return new Color32( ToByte( c.r ), ToByte( c.g ), ToByte( c.b ), ToByte( c.a ) ); }
		public static implicit operator Color( Color32 c ) { return new Color( c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f ); }
		public override string ToString() { return string.Format( "RGBA({0}, {1}, {2}, {3})", r, g, b, a ); }
	}

	[Serializable]
	public partial struct Rect
	{
		public float x, y, width, height;

		public Rect( float x, float y, float width, float height ) { this.x = x; this.y = y; this.width = width; this.height = height; }

		/// <summary>
		/// For a negative width this returns x + width, the smaller edge, unlike Unity, whose xMin
		/// returns x itself; the same holds for yMin, xMax and yMax, which here always give the
		/// smaller or larger edge.
		/// </summary>
		public float xMin { get { return Math.Min( x, x + width ); } set { float xm = xMax; x = value; width = xm - x; } }
		public float yMin { get { return Math.Min( y, y + height ); } set { float ym = yMax; y = value; height = ym - y; } }
		public float xMax { get { return Math.Max( x, x + width ); } set { width = value - x; } }
		public float yMax { get { return Math.Max( y, y + height ); } set { height = value - y; } }

		public override string ToString() { return string.Format( "(x:{0:F2}, y:{1:F2}, width:{2:F2}, height:{3:F2})", x, y, width, height ); }
	}

	[Serializable]
	public partial struct Bounds
	{
		Vector3 m_center, m_extents;

		public Bounds( Vector3 center, Vector3 size ) { m_center = center; m_extents = size * 0.5f; }

		public Vector3 center { get { return m_center; } set { m_center = value; } }
		public Vector3 size { get { return m_extents * 2f; } set { m_extents = value * 0.5f; } }
		public Vector3 extents { get { return m_extents; } set { m_extents = value; } }
		public Vector3 min { get { return m_center - m_extents; } set { SetMinMax( value, max ); } }
		public Vector3 max { get { return m_center + m_extents; } set { SetMinMax( min, value ); } }

		public void SetMinMax( Vector3 mn, Vector3 mx ) { m_extents = ( mx - mn ) * 0.5f; m_center = mn + m_extents; }
		public void Encapsulate( Vector3 p ) { SetMinMax( Vector3.Min( min, p ), Vector3.Max( max, p ) ); }
		public void Encapsulate( Bounds b ) { Encapsulate( b.min ); Encapsulate( b.max ); }
		public bool Intersects( Bounds b ) { return min.x <= b.max.x && max.x >= b.min.x && min.y <= b.max.y && max.y >= b.min.y && min.z <= b.max.z && max.z >= b.min.z; }
	}

	[Serializable]
	public partial struct Ray
	{
		Vector3 m_origin, m_direction;
		public Ray( Vector3 origin, Vector3 direction ) { m_origin = origin; m_direction = direction.normalized; }
		public Vector3 origin { get { return m_origin; } set { m_origin = value; } }
		public Vector3 direction { get { return m_direction; } set { m_direction = value.normalized; } }
	}

	public partial struct Plane
	{
	}

	[Serializable]
	public partial struct Keyframe
	{
		/// <summary>
		/// Only time and value are stored; Unity keys also carry in and out tangents that shape the
		/// curve between keys.
		/// </summary>
		public float time, value;
		public Keyframe( float time, float value ) { this.time = time; this.value = value; }
	}

	/// <summary>Evaluates linearly between its keys.</summary>
	[Serializable]
	public partial class AnimationCurve
	{
		public Keyframe[] m_keys = new Keyframe[0];

		public AnimationCurve() { }
		public AnimationCurve( params Keyframe[] keys ) { m_keys = keys.OrderBy( k => k.time ).ToArray(); }

		/// <summary>
		/// Unity interpolates with Hermite splines from the key tangents, so only curves whose
		/// tangents make them straight between keys, such as those built by Linear, give the same
		/// values here; keys (0, 0) and (1, 10) give 2.5 at time 0.25.
		/// </summary>
		public float Evaluate( float time )
		{
			if ( m_keys.Length == 0 ) return 0f;
			if ( time <= m_keys[0].time ) return m_keys[0].value;
			Keyframe last = m_keys[m_keys.Length - 1];
			if ( time >= last.time ) return last.value;
			for ( int i = 1; i < m_keys.Length; i++ )
			{
				Keyframe a = m_keys[i - 1], b = m_keys[i];
				if ( time <= b.time )
				{
					float span = b.time - a.time;
					return span <= 0f ? b.value : Mathf.LerpUnclamped( a.value, b.value, ( time - a.time ) / span );
				}
			}
			return last.value;
		}

		public static AnimationCurve Linear( float timeStart, float valueStart, float timeEnd, float valueEnd ) { return new AnimationCurve( new Keyframe( timeStart, valueStart ), new Keyframe( timeEnd, valueEnd ) ); }
	}

	[Serializable]
	public struct GradientColorKey { public Color color; public float time; public GradientColorKey( Color col, float time ) { color = col; this.time = time; } }
	[Serializable]
	public struct GradientAlphaKey { public float alpha, time; public GradientAlphaKey( float alpha, float time ) { this.alpha = alpha; this.time = time; } }

	[Serializable]
	public partial class Gradient
	{
		public GradientColorKey[] colorKeys = { new GradientColorKey( Color.white, 0f ), new GradientColorKey( Color.white, 1f ) };
		public GradientAlphaKey[] alphaKeys = { new GradientAlphaKey( 1f, 0f ), new GradientAlphaKey( 1f, 1f ) };

		public void SetKeys( GradientColorKey[] colors, GradientAlphaKey[] alphas ) { colorKeys = colors; alphaKeys = alphas; }

		public Color Evaluate( float time )
		{
			Color c = Pick( colorKeys.Select( k => ( k.time, k.color ) ).ToArray(), time );
			float a = Pick( alphaKeys.Select( k => ( k.time, new Color( k.alpha, 0f, 0f ) ) ).ToArray(), time ).r;
			c.a = a;
			return c;
		}

		static Color Pick( (float time, Color color)[] keys, float t )
		{
			if ( keys.Length == 0 ) return Color.white;
			keys = keys.OrderBy( k => k.time ).ToArray();
			if ( t <= keys[0].time ) return keys[0].color;
			for ( int i = 1; i < keys.Length; i++ )
				if ( t <= keys[i].time ) return Color.Lerp( keys[i - 1].color, keys[i].color, ( t - keys[i - 1].time ) / Math.Max( 1e-6f, keys[i].time - keys[i - 1].time ) );
			return keys[keys.Length - 1].color;
		}
	}
}
