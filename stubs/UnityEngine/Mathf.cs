// Stand-in for the engine's math helpers, colours, rectangles, bounds, curves and random numbers
// (not the engine itself): computed for real.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public static partial class Mathf
	{
		public const float PI = (float)Math.PI;
		public const float Infinity = float.PositiveInfinity;
		public const float NegativeInfinity = float.NegativeInfinity;
		public const float Deg2Rad = PI / 180f;
		public const float Rad2Deg = 180f / PI;
		public static readonly float Epsilon = float.Epsilon;

		public static float Sin( float f ) { return (float)Math.Sin( f ); }
		public static float Cos( float f ) { return (float)Math.Cos( f ); }
		public static float Tan( float f ) { return (float)Math.Tan( f ); }
		public static float Asin( float f ) { return (float)Math.Asin( f ); }
		public static float Acos( float f ) { return (float)Math.Acos( f ); }
		public static float Atan( float f ) { return (float)Math.Atan( f ); }
		public static float Atan2( float y, float x ) { return (float)Math.Atan2( y, x ); }
		public static float Sqrt( float f ) { return (float)Math.Sqrt( f ); }
		public static float Abs( float f ) { return Math.Abs( f ); }
		public static int Abs( int v ) { return Math.Abs( v ); }
		public static float Min( float a, float b ) { return a < b ? a : b; }
		public static float Min( params float[] values ) { return values.Length == 0 ? 0f : values.Min(); }
		public static int Min( int a, int b ) { return a < b ? a : b; }
		public static int Min( params int[] values ) { return values.Length == 0 ? 0 : values.Min(); }
		public static float Max( float a, float b ) { return a > b ? a : b; }
		public static float Max( params float[] values ) { return values.Length == 0 ? 0f : values.Max(); }
		public static int Max( int a, int b ) { return a > b ? a : b; }
		public static int Max( params int[] values ) { return values.Length == 0 ? 0 : values.Max(); }
		public static float Pow( float f, float p ) { return (float)Math.Pow( f, p ); }
		public static float Exp( float p ) { return (float)Math.Exp( p ); }
		public static float Log( float f ) { return (float)Math.Log( f ); }
		public static float Log( float f, float p ) { return (float)Math.Log( f, p ); }
		public static float Log10( float f ) { return (float)Math.Log10( f ); }
		public static float Ceil( float f ) { return (float)Math.Ceiling( f ); }
		public static float Floor( float f ) { return (float)Math.Floor( f ); }
		public static float Round( float f ) { return (float)Math.Round( f, MidpointRounding.ToEven ); }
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
		public static float MoveTowardsAngle( float current, float target, float maxDelta )
		{
			float d = DeltaAngle( current, target );
			return -maxDelta < d && d < maxDelta ? target : MoveTowards( current, current + d, maxDelta );
		}
		public static float Repeat( float t, float length ) { return Clamp( t - Floor( t / length ) * length, 0f, length ); }
		public static float PingPong( float t, float length ) { t = Repeat( t, length * 2f ); return length - Math.Abs( t - length ); }
		public static float DeltaAngle( float current, float target )
		{
			float d = Repeat( target - current, 360f );
			return d > 180f ? d - 360f : d;
		}
		public static float SmoothStep( float from, float to, float t )
		{
			t = Clamp01( t );
			t = -2f * t * t * t + 3f * t * t;
			return to * t + from * ( 1f - t );
		}
		public static bool Approximately( float a, float b ) { return Math.Abs( b - a ) < Math.Max( 1e-6f * Math.Max( Math.Abs( a ), Math.Abs( b ) ), Epsilon * 8f ); }
		public static int NextPowerOfTwo( int v ) { int p = 1; while ( p < v ) p <<= 1; return p; }
		public static bool IsPowerOfTwo( int v ) { return v > 0 && ( v & ( v - 1 ) ) == 0; }
		public static float PerlinNoise( float x, float y ) { return 0.5f + 0.25f * ( (float)Math.Sin( x * 12.9898f + y * 78.233f ) ); }

		public static float SmoothDamp( float current, float target, ref float currentVelocity, float smoothTime )
		{
			return SmoothDamp( current, target, ref currentVelocity, smoothTime, Infinity, Time.deltaTime );
		}
		public static float SmoothDamp( float current, float target, ref float currentVelocity, float smoothTime, float maxSpeed )
		{
			return SmoothDamp( current, target, ref currentVelocity, smoothTime, maxSpeed, Time.deltaTime );
		}
		public static float SmoothDamp( float current, float target, ref float currentVelocity, float smoothTime, float maxSpeed, float deltaTime )
		{
			smoothTime = Max( 0.0001f, smoothTime );
			float omega = 2f / smoothTime, x = omega * deltaTime;
			float exp = 1f / ( 1f + x + 0.48f * x * x + 0.235f * x * x * x );
			float change = current - target, origTarget = target;
			float maxChange = maxSpeed * smoothTime;
			change = Clamp( change, -maxChange, maxChange );
			target = current - change;
			float temp = ( currentVelocity + omega * change ) * deltaTime;
			currentVelocity = ( currentVelocity - omega * temp ) * exp;
			float output = target + ( change + temp ) * exp;
			if ( origTarget - current > 0f == output > origTarget ) { output = origTarget; currentVelocity = ( output - origTarget ) / deltaTime; }
			return output;
		}
		public static float SmoothDampAngle( float current, float target, ref float currentVelocity, float smoothTime )
		{
			return SmoothDamp( current, current + DeltaAngle( current, target ), ref currentVelocity, smoothTime );
		}
	}

	public static partial class Random
	{
		static System.Random s_random = new System.Random( 0 );

		public static void InitState( int seed ) { s_random = new System.Random( seed ); }
		public static int seed { set { InitState( value ); } }

		public static float value { get { return (float)s_random.NextDouble(); } }
		public static float Range( float min, float max ) { return min + (float)s_random.NextDouble() * ( max - min ); }
		public static int Range( int min, int max ) { return max <= min ? min : s_random.Next( min, max ); }
		public static Vector2 insideUnitCircle { get { float a = Range( 0f, Mathf.PI * 2f ), r = Mathf.Sqrt( value ); return new Vector2( Mathf.Cos( a ) * r, Mathf.Sin( a ) * r ); } }
		public static Vector3 onUnitSphere { get { return new Vector3( Range( -1f, 1f ), Range( -1f, 1f ), Range( -1f, 1f ) ).normalized; } }
		public static Vector3 insideUnitSphere { get { return onUnitSphere * value; } }
		public static Quaternion rotation { get { return Quaternion.Euler( Range( 0f, 360f ), Range( 0f, 360f ), Range( 0f, 360f ) ); } }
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
		public static Color blue { get { return new Color( 0f, 0f, 1f ); } }
		public static Color yellow { get { return new Color( 1f, 0.921568632f, 0.0156862754f ); } }
		public static Color cyan { get { return new Color( 0f, 1f, 1f ); } }
		public static Color magenta { get { return new Color( 1f, 0f, 1f ); } }
		public static Color gray { get { return new Color( 0.5f, 0.5f, 0.5f ); } }
		public static Color grey { get { return gray; } }
		public static Color clear { get { return new Color( 0f, 0f, 0f, 0f ); } }

		public float this[int i]
		{
			get { return i == 0 ? r : i == 1 ? g : i == 2 ? b : i == 3 ? a : throw new IndexOutOfRangeException(); }
			set { if ( i == 0 ) r = value; else if ( i == 1 ) g = value; else if ( i == 2 ) b = value; else if ( i == 3 ) a = value; else throw new IndexOutOfRangeException(); }
		}

		public float grayscale { get { return 0.299f * r + 0.587f * g + 0.114f * b; } }

		public static Color Lerp( Color x, Color y, float t ) { t = Mathf.Clamp01( t ); return LerpUnclamped( x, y, t ); }
		public static Color LerpUnclamped( Color x, Color y, float t ) { return new Color( x.r + ( y.r - x.r ) * t, x.g + ( y.g - x.g ) * t, x.b + ( y.b - x.b ) * t, x.a + ( y.a - x.a ) * t ); }

		public static void RGBToHSV( Color c, out float h, out float s, out float v )
		{
			float max = Math.Max( c.r, Math.Max( c.g, c.b ) ), min = Math.Min( c.r, Math.Min( c.g, c.b ) ), d = max - min;
			v = max;
			s = max > 0f ? d / max : 0f;
			if ( d == 0f ) h = 0f;
			else if ( max == c.r ) h = ( ( c.g - c.b ) / d + 6f ) % 6f / 6f;
			else if ( max == c.g ) h = ( ( c.b - c.r ) / d + 2f ) / 6f;
			else h = ( ( c.r - c.g ) / d + 4f ) / 6f;
		}

		public static Color HSVToRGB( float h, float s, float v )
		{
			float c = v * s, hp = h * 6f % 6f, x = c * ( 1f - Math.Abs( hp % 2f - 1f ) ), m = v - c;
			float r = 0f, g = 0f, b = 0f;
			if ( hp < 1f ) { r = c; g = x; } else if ( hp < 2f ) { r = x; g = c; } else if ( hp < 3f ) { g = c; b = x; }
			else if ( hp < 4f ) { g = x; b = c; } else if ( hp < 5f ) { r = x; b = c; } else { r = c; b = x; }
			return new Color( r + m, g + m, b + m );
		}

		public static Color operator *( Color x, Color y ) { return new Color( x.r * y.r, x.g * y.g, x.b * y.b, x.a * y.a ); }
		public static Color operator *( Color x, float d ) { return new Color( x.r * d, x.g * d, x.b * d, x.a * d ); }
		public static Color operator *( float d, Color x ) { return x * d; }
		public static Color operator /( Color x, float d ) { return new Color( x.r / d, x.g / d, x.b / d, x.a / d ); }
		public static Color operator +( Color x, Color y ) { return new Color( x.r + y.r, x.g + y.g, x.b + y.b, x.a + y.a ); }
		public static Color operator -( Color x, Color y ) { return new Color( x.r - y.r, x.g - y.g, x.b - y.b, x.a - y.a ); }
		public static bool operator ==( Color x, Color y ) { return x.Equals( y ); }
		public static bool operator !=( Color x, Color y ) { return !x.Equals( y ); }
		public static implicit operator Vector4( Color c ) { return new Vector4( c.r, c.g, c.b, c.a ); }
		public static implicit operator Color( Vector4 v ) { return new Color( v.x, v.y, v.z, v.w ); }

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
		public static Color32 Lerp( Color32 x, Color32 y, float t ) { return Color.Lerp( x, y, t ); }
		public override string ToString() { return string.Format( "RGBA({0}, {1}, {2}, {3})", r, g, b, a ); }
	}

	[Serializable]
	public partial struct Rect
	{
		public float x, y, width, height;

		public Rect( float x, float y, float width, float height ) { this.x = x; this.y = y; this.width = width; this.height = height; }
		public Rect( Vector2 position, Vector2 size ) : this( position.x, position.y, size.x, size.y ) { }

		public static Rect zero { get { return new Rect(); } }
		public Vector2 position { get { return new Vector2( x, y ); } set { x = value.x; y = value.y; } }
		public Vector2 size { get { return new Vector2( width, height ); } set { width = value.x; height = value.y; } }
		public Vector2 center { get { return new Vector2( x + width / 2f, y + height / 2f ); } set { x = value.x - width / 2f; y = value.y - height / 2f; } }
		public Vector2 min { get { return new Vector2( xMin, yMin ); } }
		public Vector2 max { get { return new Vector2( xMax, yMax ); } }
		public float xMin { get { return Math.Min( x, x + width ); } set { float xm = xMax; x = value; width = xm - x; } }
		public float yMin { get { return Math.Min( y, y + height ); } set { float ym = yMax; y = value; height = ym - y; } }
		public float xMax { get { return Math.Max( x, x + width ); } set { width = value - x; } }
		public float yMax { get { return Math.Max( y, y + height ); } set { height = value - y; } }

		public bool Contains( Vector2 p ) { return p.x >= xMin && p.x < xMax && p.y >= yMin && p.y < yMax; }
		public bool Contains( Vector3 p ) { return Contains( (Vector2)p ); }
		public bool Overlaps( Rect o ) { return o.xMax > xMin && o.xMin < xMax && o.yMax > yMin && o.yMin < yMax; }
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
		public void Expand( float amount ) { m_extents += Vector3.one * ( amount * 0.5f ); }
		public bool Contains( Vector3 p ) { Vector3 a = min, b = max; return p.x >= a.x && p.x <= b.x && p.y >= a.y && p.y <= b.y && p.z >= a.z && p.z <= b.z; }
		public bool Intersects( Bounds o ) { return min.x <= o.max.x && max.x >= o.min.x && min.y <= o.max.y && max.y >= o.min.y && min.z <= o.max.z && max.z >= o.min.z; }
		public Vector3 ClosestPoint( Vector3 p ) { return Vector3.Max( min, Vector3.Min( max, p ) ); }
		public float SqrDistance( Vector3 p ) { return ( ClosestPoint( p ) - p ).sqrMagnitude; }
	}

	[Serializable]
	public partial struct Ray
	{
		Vector3 m_origin, m_direction;
		public Ray( Vector3 origin, Vector3 direction ) { m_origin = origin; m_direction = direction.normalized; }
		public Vector3 origin { get { return m_origin; } set { m_origin = value; } }
		public Vector3 direction { get { return m_direction; } set { m_direction = value.normalized; } }
		public Vector3 GetPoint( float distance ) { return m_origin + m_direction * distance; }
	}

	public partial struct Plane
	{
		Vector3 m_normal;
		float m_distance;
		public Plane( Vector3 inNormal, Vector3 inPoint ) { m_normal = inNormal.normalized; m_distance = -Vector3.Dot( m_normal, inPoint ); }
		public Plane( Vector3 inNormal, float d ) { m_normal = inNormal.normalized; m_distance = d; }
		public Vector3 normal { get { return m_normal; } set { m_normal = value; } }
		public float distance { get { return m_distance; } set { m_distance = value; } }
		public float GetDistanceToPoint( Vector3 p ) { return Vector3.Dot( m_normal, p ) + m_distance; }
		public bool GetSide( Vector3 p ) { return GetDistanceToPoint( p ) > 0f; }
		public bool Raycast( Ray ray, out float enter )
		{
			float vdot = Vector3.Dot( ray.direction, m_normal ), ndot = -Vector3.Dot( ray.origin, m_normal ) - m_distance;
			if ( Mathf.Approximately( vdot, 0f ) ) { enter = 0f; return false; }
			enter = ndot / vdot;
			return enter > 0f;
		}
	}

	[Serializable]
	public partial struct LayerMask
	{
		int m_Mask;
		public int value { get { return m_Mask; } set { m_Mask = value; } }
		public static implicit operator int( LayerMask m ) { return m.m_Mask; }
		public static implicit operator LayerMask( int i ) { return new LayerMask { m_Mask = i }; }
		static readonly string[] s_names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };
		public static int NameToLayer( string name ) { int i = Array.IndexOf( s_names, name ); return i; }
		public static string LayerToName( int layer ) { return layer >= 0 && layer < s_names.Length ? s_names[layer] : ""; }
		public static int GetMask( params string[] names ) { int m = 0; foreach ( string n in names ) { int l = NameToLayer( n ); if ( l >= 0 ) m |= 1 << l; } return m; }
	}

	public enum WrapMode { Once = 1, Loop = 2, PingPong = 4, Default = 0, ClampForever = 8, Clamp = 1 }

	[Serializable]
	public partial struct Keyframe
	{
		public float time, value, inTangent, outTangent;
		public Keyframe( float time, float value ) { this.time = time; this.value = value; inTangent = outTangent = 0f; }
		public Keyframe( float time, float value, float inTangent, float outTangent ) { this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent; }
	}

	/// <summary>Evaluates linearly between its keys.</summary>
	[Serializable]
	public partial class AnimationCurve
	{
		public Keyframe[] m_keys = new Keyframe[0];

		public AnimationCurve() { }
		public AnimationCurve( params Keyframe[] keys ) { m_keys = keys.OrderBy( k => k.time ).ToArray(); }

		public Keyframe[] keys { get { return (Keyframe[])m_keys.Clone(); } set { m_keys = value.OrderBy( k => k.time ).ToArray(); } }
		public int length { get { return m_keys.Length; } }
		public Keyframe this[int index] { get { return m_keys[index]; } }
		public WrapMode preWrapMode { get; set; }
		public WrapMode postWrapMode { get; set; }

		public int AddKey( float time, float value ) { return AddKey( new Keyframe( time, value ) ); }
		public int AddKey( Keyframe key )
		{
			var list = new List<Keyframe>( m_keys ) { key };
			m_keys = list.OrderBy( k => k.time ).ToArray();
			return Array.IndexOf( m_keys, key );
		}
		public void MoveKey( int index, Keyframe key ) { m_keys[index] = key; m_keys = m_keys.OrderBy( k => k.time ).ToArray(); }
		public void RemoveKey( int index ) { var l = m_keys.ToList(); l.RemoveAt( index ); m_keys = l.ToArray(); }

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
		public static AnimationCurve EaseInOut( float timeStart, float valueStart, float timeEnd, float valueEnd ) { return Linear( timeStart, valueStart, timeEnd, valueEnd ); }
		public static AnimationCurve Constant( float timeStart, float timeEnd, float value ) { return Linear( timeStart, value, timeEnd, value ); }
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
