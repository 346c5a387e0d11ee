// Stand-in for the engine's drawing, animation and sound (not the engine itself): plain and inert,
// the objects keep the values set on them and draw nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
	public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
	public enum BlendMode { Zero, One }
	public enum CompareFunction { Disabled, Never, Less, Equal, LessEqual, Greater, NotEqual, GreaterEqual, Always }
}

namespace UnityEngine
{
	public enum FilterMode { Point, Bilinear, Trilinear }
	public enum TextureWrapMode { Repeat, Clamp, Mirror }
	public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
	public enum RenderTextureFormat { ARGB32, Depth, Default = 7 }
	public enum DepthTextureMode { None = 0, Depth = 1, DepthNormals = 2 }
	public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }
	public enum LightType { Spot, Directional, Point }

	public partial class Texture : Object
	{
		public virtual int width { get; set; } = 4;
		public virtual int height { get; set; } = 4;
		public FilterMode filterMode { get; set; }
		public TextureWrapMode wrapMode { get; set; }
	}

	public partial class Texture2D : Texture
	{
		public Texture2D() { }
		public Texture2D( int width, int height ) { this.width = width; this.height = height; }
		public Texture2D( int width, int height, TextureFormat format, bool mipChain ) : this( width, height ) { }
		public static Texture2D whiteTexture { get { return new Texture2D( 4, 4 ); } }
		public static Texture2D blackTexture { get { return new Texture2D( 4, 4 ); } }
		public void SetPixel( int x, int y, Color color ) { }
		public void SetPixels( Color[] colors ) { }
		public Color GetPixel( int x, int y ) { return Color.white; }
		public Color[] GetPixels() { return new Color[width * height]; }
		public Color32[] GetPixels32() { return new Color32[width * height]; }
		public void SetPixels32( Color32[] colors ) { }
		public void ReadPixels( Rect source, int destX, int destY ) { }
		public void ReadPixels( Rect source, int destX, int destY, bool recalculateMipMaps ) { }
		public void Apply() { }
		public void Apply( bool updateMipmaps ) { }
		public byte[] EncodeToPNG() { return new byte[0]; }
		public bool LoadImage( byte[] data ) { return data != null; }
		public void Resize( int w, int h ) { width = w; height = h; }
	}

	public partial class RenderTexture : Texture
	{
		public RenderTexture() { }
		public RenderTexture( int width, int height, int depth ) { this.width = width; this.height = height; this.depth = depth; }
		public RenderTexture( int width, int height, int depth, RenderTextureFormat format ) : this( width, height, depth ) { this.format = format; }
		public int depth { get; set; }
		public RenderTextureFormat format { get; set; }
		public int antiAliasing { get; set; } = 1;
		public static RenderTexture active { get; set; }
		public bool Create() { return true; }
		public void Release() { }
		public bool IsCreated() { return true; }
		public void DiscardContents() { }
		public static RenderTexture GetTemporary( int width, int height ) { return new RenderTexture( width, height, 0 ); }
		public static RenderTexture GetTemporary( int width, int height, int depth ) { return new RenderTexture( width, height, depth ); }
		public static RenderTexture GetTemporary( int width, int height, int depth, RenderTextureFormat format ) { return new RenderTexture( width, height, depth, format ); }
		public static void ReleaseTemporary( RenderTexture temp ) { }
	}

	public partial class Sprite : Object
	{
		public Texture2D texture { get; set; }
		public Rect rect { get; set; }
		public Rect textureRect { get { return rect; } }
		public Vector2 pivot { get; set; }
		public Bounds bounds { get; set; }
		public float pixelsPerUnit { get; set; } = 100f;
		public static Sprite Create( Texture2D texture, Rect rect, Vector2 pivot ) { return new Sprite { texture = texture, rect = rect, pivot = pivot }; }
		public static Sprite Create( Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit ) { return new Sprite { texture = texture, rect = rect, pivot = pivot, pixelsPerUnit = pixelsPerUnit }; }
	}

	public partial class Shader : Object
	{
		public static Shader Find( string name ) { return new Shader { name = name }; }
		public static int PropertyToID( string name ) { return name.GetHashCode(); }
		public static void SetGlobalFloat( string name, float value ) { }
		public static void SetGlobalColor( string name, Color value ) { }
		public static void SetGlobalTexture( string name, Texture value ) { }
	}

	public partial class Material : Object
	{
		readonly Dictionary<string, object> m_values = new Dictionary<string, object>();
		readonly HashSet<string> m_keywords = new HashSet<string>();

		public Material() { }
		public Material( Shader shader ) { this.shader = shader; }
		public Material( Material source )
		{
			if ( source == null ) return;
			shader = source.shader;
			name = source.name;
			foreach ( var p in source.m_values ) m_values[p.Key] = p.Value;
		}

		public Shader shader { get; set; }
		public int renderQueue { get; set; } = 2000;
		public Color color { get { return GetColor( "_Color" ); } set { SetColor( "_Color", value ); } }
		public Texture mainTexture { get { return GetTexture( "_MainTex" ); } set { SetTexture( "_MainTex", value ); } }
		public Vector2 mainTextureOffset { get { return GetTextureOffset( "_MainTex" ); } set { SetTextureOffset( "_MainTex", value ); } }
		public Vector2 mainTextureScale { get { return GetTextureScale( "_MainTex" ); } set { SetTextureScale( "_MainTex", value ); } }

		T Get<T>( string key, T fallback ) { return m_values.TryGetValue( key, out object v ) && v is T t ? t : fallback; }
		static string Id( int id ) { return "#" + id; }

		public bool HasProperty( string name ) { return true; }
		public bool HasProperty( int id ) { return true; }
		public void SetColor( string name, Color value ) { m_values[name] = value; }
		public void SetColor( int id, Color value ) { m_values[Id( id )] = value; }
		public Color GetColor( string name ) { return Get( name, Color.white ); }
		public Color GetColor( int id ) { return Get( Id( id ), Color.white ); }
		public void SetFloat( string name, float value ) { m_values[name] = value; }
		public void SetFloat( int id, float value ) { m_values[Id( id )] = value; }
		public float GetFloat( string name ) { return Get( name, 0f ); }
		public float GetFloat( int id ) { return Get( Id( id ), 0f ); }
		public void SetInt( string name, int value ) { m_values[name] = value; }
		public int GetInt( string name ) { return Get( name, 0 ); }
		public void SetTexture( string name, Texture value ) { m_values[name] = value; }
		public void SetTexture( int id, Texture value ) { m_values[Id( id )] = value; }
		public Texture GetTexture( string name ) { return Get<Texture>( name, null ); }
		public void SetTextureOffset( string name, Vector2 value ) { m_values[name + "_ST_offset"] = value; }
		public Vector2 GetTextureOffset( string name ) { return Get( name + "_ST_offset", Vector2.zero ); }
		public void SetTextureScale( string name, Vector2 value ) { m_values[name + "_ST_scale"] = value; }
		public Vector2 GetTextureScale( string name ) { return Get( name + "_ST_scale", Vector2.one ); }
		public void EnableKeyword( string keyword ) { m_keywords.Add( keyword ); }
		public void DisableKeyword( string keyword ) { m_keywords.Remove( keyword ); }
		public bool IsKeywordEnabled( string keyword ) { return m_keywords.Contains( keyword ); }
		public void CopyPropertiesFromMaterial( Material mat ) { foreach ( var p in mat.m_values ) m_values[p.Key] = p.Value; }
	}

	public partial class Mesh : Object
	{
		public Vector3[] vertices { get; set; } = new Vector3[0];
		public Vector3[] normals { get; set; } = new Vector3[0];
		public Vector2[] uv { get; set; } = new Vector2[0];
		public Vector2[] uv2 { get; set; } = new Vector2[0];
		public Color[] colors { get; set; } = new Color[0];
		public Color32[] colors32 { get; set; } = new Color32[0];
		public int[] triangles { get; set; } = new int[0];
		public int vertexCount { get { return vertices.Length; } }
		public int subMeshCount { get; set; } = 1;
		public Bounds bounds { get; set; }

		public void Clear() { vertices = new Vector3[0]; normals = new Vector3[0]; uv = new Vector2[0]; triangles = new int[0]; colors = new Color[0]; }
		public void RecalculateNormals() { }
		public void RecalculateBounds()
		{
			if ( vertices.Length == 0 ) { bounds = new Bounds(); return; }
			var b = new Bounds( vertices[0], Vector3.zero );
			foreach ( Vector3 v in vertices ) b.Encapsulate( v );
			bounds = b;
		}
		public void SetVertices( List<Vector3> v ) { vertices = v.ToArray(); }
		public void SetTriangles( int[] t, int submesh ) { triangles = t; }
		public void SetTriangles( List<int> t, int submesh ) { triangles = t.ToArray(); }
		public void SetUVs( int channel, List<Vector2> uvs ) { if ( channel == 0 ) uv = uvs.ToArray(); else uv2 = uvs.ToArray(); }
		public void SetColors( List<Color> c ) { colors = c.ToArray(); }
		public int[] GetTriangles( int submesh ) { return triangles; }
		public void MarkDynamic() { }
		public void UploadMeshData( bool markNoLongerReadable ) { }
	}

	public partial class Renderer : Component
	{
		Material[] m_materials = { new Material() };

		public bool enabled { get; set; } = true;
		public bool isVisible { get { return enabled && gameObject.activeInHierarchy; } }
		public Material material { get { return m_materials.Length > 0 ? m_materials[0] : null; } set { if ( m_materials.Length == 0 ) m_materials = new Material[1]; m_materials[0] = value; } }
		public Material sharedMaterial { get { return material; } set { material = value; } }
		public Material[] materials { get { return m_materials; } set { m_materials = value ?? new Material[0]; } }
		public Material[] sharedMaterials { get { return m_materials; } set { m_materials = value ?? new Material[0]; } }
		public Bounds bounds { get { return new Bounds( transform.position, Vector3.one ); } }
		public Rendering.ShadowCastingMode shadowCastingMode { get; set; } = Rendering.ShadowCastingMode.On;
		public bool receiveShadows { get; set; } = true;
		public int sortingOrder { get; set; }
		public int sortingLayerID { get; set; }
		public string sortingLayerName { get; set; } = "Default";
		public void SetPropertyBlock( MaterialPropertyBlock properties ) { }
		public void GetPropertyBlock( MaterialPropertyBlock properties ) { }
	}

	public partial class MaterialPropertyBlock
	{
		public void SetColor( string name, Color value ) { }
		public void SetColor( int id, Color value ) { }
		public void SetFloat( string name, float value ) { }
		public void SetFloat( int id, float value ) { }
		public void SetTexture( string name, Texture value ) { }
		public void Clear() { }
	}

	public partial class MeshRenderer : Renderer { }
	public partial class SkinnedMeshRenderer : Renderer { public Mesh sharedMesh { get; set; } }
	public partial class SpriteRenderer : Renderer { public Sprite sprite { get; set; } public Color color { get; set; } = Color.white; }
	public partial class LineRenderer : Renderer
	{
		Vector3[] m_positions = new Vector3[0];
		public int positionCount { get { return m_positions.Length; } set { Array.Resize( ref m_positions, value ); } }
		public float startWidth { get; set; }
		public float endWidth { get; set; }
		public Color startColor { get; set; }
		public Color endColor { get; set; }
		public bool useWorldSpace { get; set; } = true;
		public void SetPosition( int index, Vector3 position ) { m_positions[index] = position; }
		public Vector3 GetPosition( int index ) { return m_positions[index]; }
		public void SetPositions( Vector3[] positions ) { m_positions = (Vector3[])positions.Clone(); }
		public void SetVertexCount( int count ) { positionCount = count; }
	}
	public partial class TrailRenderer : Renderer
	{
		public float time { get; set; }
		public bool emitting { get; set; } = true;
		public void Clear() { }
	}

	public partial class MeshFilter : Component
	{
		public Mesh mesh { get; set; } = new Mesh();
		public Mesh sharedMesh { get { return mesh; } set { mesh = value; } }
	}

	public partial class Camera : Behaviour
	{
		public static Camera main { get { foreach ( Camera c in FindObjectsOfType<Camera>() ) if ( c.CompareTag( "MainCamera" ) ) return c; return null; } }
		public static Camera current { get { return main; } }
		public static Camera[] allCameras { get { return FindObjectsOfType<Camera>(); } }

		public float fieldOfView { get; set; } = 60f;
		public float nearClipPlane { get; set; } = 0.3f;
		public float farClipPlane { get; set; } = 1000f;
		public bool orthographic { get; set; }
		public float orthographicSize { get; set; } = 5f;
		public float aspect { get { return (float)pixelWidth / pixelHeight; } set { } }
		public float depth { get; set; }
		public int cullingMask { get; set; } = -1;
		public Color backgroundColor { get; set; }
		public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
		public RenderTexture targetTexture { get; set; }
		public DepthTextureMode depthTextureMode { get; set; }
		public Rect rect { get; set; } = new Rect( 0f, 0f, 1f, 1f );
		public Rect pixelRect { get { return new Rect( 0f, 0f, pixelWidth, pixelHeight ); } }
		public int pixelWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
		public int pixelHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }
		public bool allowHDR { get; set; }
		public bool allowMSAA { get; set; }

		public void Render() { }
		public void ResetAspect() { }

		/// <summary>A pinhole projection from the transform: enough for on-screen tests.</summary>
		public Vector3 WorldToScreenPoint( Vector3 position )
		{
			Vector3 local = transform.InverseTransformPoint( position );
			float f = pixelHeight * 0.5f / Mathf.Tan( fieldOfView * 0.5f * Mathf.Deg2Rad );
			float z = local.z == 0f ? 1e-6f : local.z;
			return new Vector3( pixelWidth * 0.5f + local.x * f / z, pixelHeight * 0.5f + local.y * f / z, local.z );
		}
		public Vector3 WorldToViewportPoint( Vector3 position )
		{
			Vector3 s = WorldToScreenPoint( position );
			return new Vector3( s.x / pixelWidth, s.y / pixelHeight, s.z );
		}
		public Vector3 ScreenToWorldPoint( Vector3 position )
		{
			float f = pixelHeight * 0.5f / Mathf.Tan( fieldOfView * 0.5f * Mathf.Deg2Rad );
			var local = new Vector3( ( position.x - pixelWidth * 0.5f ) * position.z / f, ( position.y - pixelHeight * 0.5f ) * position.z / f, position.z );
			return transform.TransformPoint( local );
		}
		public Vector3 ViewportToWorldPoint( Vector3 position ) { return ScreenToWorldPoint( new Vector3( position.x * pixelWidth, position.y * pixelHeight, position.z ) ); }
		public Vector3 ScreenToViewportPoint( Vector3 position ) { return new Vector3( position.x / pixelWidth, position.y / pixelHeight, position.z ); }
		public Vector3 ViewportToScreenPoint( Vector3 position ) { return new Vector3( position.x * pixelWidth, position.y * pixelHeight, position.z ); }
		public Ray ScreenPointToRay( Vector3 position ) { Vector3 p = ScreenToWorldPoint( new Vector3( position.x, position.y, 1f ) ); return new Ray( transform.position, p - transform.position ); }
		public Ray ViewportPointToRay( Vector3 position ) { return ScreenPointToRay( ViewportToScreenPoint( position ) ); }
	}

	public partial class Light : Behaviour
	{
		public LightType type { get; set; } = LightType.Point;
		public Color color { get; set; } = Color.white;
		public float intensity { get; set; } = 1f;
		public float range { get; set; } = 10f;
		public float spotAngle { get; set; } = 30f;
		public LightShadows shadows { get; set; }
		public float shadowStrength { get; set; } = 1f;
		public int cullingMask { get; set; } = -1;
	}
	public enum LightShadows { None, Hard, Soft }

	public partial class Projector : Behaviour
	{
		public Material material { get; set; }
		public float orthographicSize { get; set; } = 10f;
		public float fieldOfView { get; set; } = 60f;
		public float nearClipPlane { get; set; } = 0.1f;
		public float farClipPlane { get; set; } = 100f;
		public bool orthographic { get; set; }
		public int ignoreLayers { get; set; }
	}

	public partial class Skybox : Behaviour { public Material material { get; set; } }

	public static partial class RenderSettings
	{
		public static Material skybox { get; set; }
		public static Color ambientLight { get; set; }
		public static bool fog { get; set; }
		public static Color fogColor { get; set; }
		public static float fogDensity { get; set; }
	}

	public static partial class GUI
	{
		public static int depth { get; set; }
		public static Color color { get; set; } = Color.white;
		public static void DrawTexture( Rect position, Texture image ) { }
		public static void Label( Rect position, string text ) { }
		public static bool Button( Rect position, string text ) { return false; }
	}

	public static partial class ColorUtility
	{
		public static bool TryParseHtmlString( string htmlString, out Color color )
		{
			color = Color.white;
			if ( string.IsNullOrEmpty( htmlString ) || htmlString[0] != '#' ) return false;
			string hex = htmlString.Substring( 1 );
			if ( hex.Length == 3 || hex.Length == 4 )
			{
				var expanded = new System.Text.StringBuilder();
				foreach ( char ch in hex ) expanded.Append( ch ).Append( ch );
				hex = expanded.ToString();
			}
			if ( hex.Length != 6 && hex.Length != 8 ) return false;
			if ( !uint.TryParse( hex, System.Globalization.NumberStyles.HexNumber, null, out uint v ) ) return false;
			if ( hex.Length == 6 ) v = ( v << 8 ) | 0xFF;
			color = new Color32( (byte)( v >> 24 ), (byte)( v >> 16 ), (byte)( v >> 8 ), (byte)v );
			return true;
		}
		public static string ToHtmlStringRGB( Color color ) { Color32 c = color; return string.Format( "{0:X2}{1:X2}{2:X2}", c.r, c.g, c.b ); }
		public static string ToHtmlStringRGBA( Color color ) { Color32 c = color; return string.Format( "{0:X2}{1:X2}{2:X2}{3:X2}", c.r, c.g, c.b, c.a ); }
	}

	public static partial class GeometryUtility
	{
		public static Plane[] CalculateFrustumPlanes( Camera camera ) { return new Plane[6]; }
		/// <summary>Inert drawing: every box counts as seen.</summary>
		public static bool TestPlanesAABB( Plane[] planes, Bounds bounds ) { return true; }
	}

	public partial class AudioClip : Object
	{
		public float length { get; set; }
	}

	public partial class AudioSource : Behaviour
	{
		public AudioClip clip { get; set; }
		public float volume { get; set; } = 1f;
		public float pitch { get; set; } = 1f;
		public bool loop { get; set; }
		public bool mute { get; set; }
		public bool playOnAwake { get; set; } = true;
		public float time { get; set; }
		public bool isPlaying { get; private set; }
		public void Play() { isPlaying = true; }
		public void Play( ulong delay ) { isPlaying = true; }
		public void PlayOneShot( AudioClip clip ) { }
		public void PlayOneShot( AudioClip clip, float volumeScale ) { }
		public void Stop() { isPlaying = false; }
		public void Pause() { isPlaying = false; }
		public void UnPause() { isPlaying = true; }
	}
	public partial class AudioListener : Behaviour { public static float volume { get; set; } = 1f; public static bool pause { get; set; } }

	public partial class AnimationClip : Object
	{
		public float length { get; set; }
		public bool legacy { get; set; }
	}

	public partial class RuntimeAnimatorController : Object { }

	public enum AnimatorCullingMode { AlwaysAnimate, CullUpdateTransforms, CullCompletely }

	public partial struct AnimatorStateInfo
	{
		public int fullPathHash { get; set; }
		public int shortNameHash { get; set; }
		public float normalizedTime { get; set; }
		public float length { get; set; }
		public bool IsName( string name ) { return false; }
		public bool IsTag( string tag ) { return false; }
	}

	public partial class Animator : Behaviour
	{
		readonly Dictionary<string, object> m_parameters = new Dictionary<string, object>();

		public RuntimeAnimatorController runtimeAnimatorController { get; set; }
		public float speed { get; set; } = 1f;
		public bool applyRootMotion { get; set; }
		public AnimatorCullingMode cullingMode { get; set; }
		public bool isInitialized { get { return true; } }

		public static int StringToHash( string name ) { return name.GetHashCode(); }
		public void SetTrigger( string name ) { m_parameters[name] = true; }
		public void SetTrigger( int id ) { m_parameters["#" + id] = true; }
		public void ResetTrigger( string name ) { m_parameters[name] = false; }
		public void ResetTrigger( int id ) { m_parameters["#" + id] = false; }
		public void SetBool( string name, bool value ) { m_parameters[name] = value; }
		public void SetBool( int id, bool value ) { m_parameters["#" + id] = value; }
		public bool GetBool( string name ) { return m_parameters.TryGetValue( name, out object v ) && v is bool b && b; }
		public void SetFloat( string name, float value ) { m_parameters[name] = value; }
		public void SetFloat( int id, float value ) { m_parameters["#" + id] = value; }
		public float GetFloat( string name ) { return m_parameters.TryGetValue( name, out object v ) && v is float f ? f : 0f; }
		public void SetInteger( string name, int value ) { m_parameters[name] = value; }
		public void SetInteger( int id, int value ) { m_parameters["#" + id] = value; }
		public int GetInteger( string name ) { return m_parameters.TryGetValue( name, out object v ) && v is int i ? i : 0; }
		public void Play( string stateName ) { }
		public void Play( string stateName, int layer ) { }
		public void Play( string stateName, int layer, float normalizedTime ) { }
		public void Play( int stateNameHash ) { }
		public void Play( int stateNameHash, int layer, float normalizedTime ) { }
		public void CrossFade( string stateName, float transitionDuration ) { }
		public void Rebind() { }
		public void Update( float deltaTime ) { }
		public AnimatorStateInfo GetCurrentAnimatorStateInfo( int layerIndex ) { return new AnimatorStateInfo(); }
	}

	public partial class AnimationState
	{
		public float time { get; set; }
		public float speed { get; set; } = 1f;
		public float normalizedTime { get; set; }
		public float length { get; set; }
	}

	public partial class Animation : Behaviour, System.Collections.IEnumerable
	{
		public AnimationClip clip { get; set; }
		public bool isPlaying { get; private set; }
		public bool playAutomatically { get; set; } = true;
		public AnimationState this[string name] { get { return new AnimationState(); } }
		public bool Play() { return isPlaying = clip != null; }
		public bool Play( string animation ) { isPlaying = true; return true; }
		public void Stop() { isPlaying = false; }
		public void Stop( string name ) { isPlaying = false; }
		public bool IsPlaying( string name ) { return isPlaying; }
		public void Rewind() { }
		public void Sample() { }
		public void CrossFade( string animation ) { isPlaying = true; }
		public void AddClip( AnimationClip clip, string newName ) { }
		public System.Collections.IEnumerator GetEnumerator() { return new AnimationState[0].GetEnumerator(); }
	}
}
