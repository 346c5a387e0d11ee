// Stand-in for the engine's drawing, animation and sound (not the engine itself): plain and inert,
// the objects keep the values set on them and draw nothing.
using System.Collections.Generic;

namespace UnityEngine.Rendering
{
	public enum ShadowCastingMode { Off, On, ShadowsOnly }
}

namespace UnityEngine
{
	public enum TextureFormat { RGB24 = 3, ARGB32 = 5 }
	public enum DepthTextureMode { None = 0, Depth = 1 }

	public partial class Texture : Object
	{
		public virtual int width { get; set; } = 4;
		public virtual int height { get; set; } = 4;
	}

	public partial class Texture2D : Texture
	{
		public Texture2D() { }
		public Texture2D( int width, int height ) { this.width = width; this.height = height; }
		public Texture2D( int width, int height, TextureFormat format, bool mipChain ) : this( width, height ) { }
		/// <summary>
		/// All pixels come back zeroed, and nothing given to SetPixels32 or ReadPixels is kept,
		/// unlike Unity, whose texture holds the pixels written to it.
		/// </summary>
		public Color32[] GetPixels32() { return new Color32[width * height]; }
		public void SetPixels32( Color32[] colors ) { }
		public void ReadPixels( Rect source, int destX, int destY ) { }
		public void Apply() { }
	}

	public partial class RenderTexture : Texture
	{
		public RenderTexture() { }
		public RenderTexture( int width, int height, int depth ) { this.width = width; this.height = height; }
		public static RenderTexture active { get; set; }
	}

	public partial class Sprite : Object
	{
		public static Sprite Create( Texture2D texture, Rect rect, Vector2 pivot ) { return new Sprite(); }
	}

	public partial class Shader : Object
	{
	}

	public partial class Material : Object
	{
		readonly Dictionary<string, object> m_values = new Dictionary<string, object>();

		public Material() { }
		public Material( Material source )
		{
			if ( source == null ) return;
			shader = source.shader;
			name = source.name;
			foreach ( var p in source.m_values ) m_values[p.Key] = p.Value;
		}

		public Shader shader { get; set; }
		public Color color { get { return GetColor( "_Color" ); } set { SetColor( "_Color", value ); } }

		T Get<T>( string key, T fallback ) { return m_values.TryGetValue( key, out object v ) && v is T t ? t : fallback; }

		public void SetColor( string name, Color value ) { m_values[name] = value; }
		public Color GetColor( string name ) { return Get( name, Color.white ); }
		public void SetFloat( string name, float value ) { m_values[name] = value; }
		public void SetTexture( string name, Texture value ) { m_values[name] = value; }
		public void SetTextureOffset( string name, Vector2 value ) { m_values[name + "_ST_offset"] = value; }
		public void EnableKeyword( string keyword ) { }
		public void DisableKeyword( string keyword ) { }
	}

	public partial class Mesh : Object
	{
		public Vector3[] vertices { get; set; } = new Vector3[0];
		public Vector3[] normals { get; set; } = new Vector3[0];
		public Vector2[] uv { get; set; } = new Vector2[0];
		public Color[] colors { get; set; } = new Color[0];
		public Color32[] colors32 { get; set; } = new Color32[0];
		public int[] triangles { get; set; } = new int[0];
		public int vertexCount { get { return vertices.Length; } }
		public int subMeshCount { get; set; } = 1;

		/// <summary>
		/// The submesh index is ignored, so every submesh shares one triangle array, unlike Unity,
		/// which keeps one array per submesh.
		/// </summary>
		public void SetTriangles( int[] t, int submesh ) { triangles = t; }
		public int[] GetTriangles( int submesh ) { return triangles; }
		public void UploadMeshData( bool markNoLongerReadable ) { }
	}

	public partial class Renderer : Component
	{
		Material[] m_materials = { new Material() };

		public bool enabled { get; set; } = true;
		/// <summary>
		/// Reading material gives the shared instance itself, unlike Unity, which copies the shared
		/// material into a per-renderer one on first access.
		/// </summary>
		public Material material { get { return m_materials.Length > 0 ? m_materials[0] : null; } set { if ( m_materials.Length == 0 ) m_materials = new Material[1]; m_materials[0] = value; } }
		public Material sharedMaterial { get { return material; } set { material = value; } }
		public Material[] sharedMaterials { get { return m_materials; } set { m_materials = value ?? new Material[0]; } }
		/// <summary>
		/// A unit box at the position, whatever the mesh, unlike Unity, whose bounds enclose the
		/// rendered mesh in world space.
		/// </summary>
		public Bounds bounds { get { return new Bounds( transform.position, Vector3.one ); } }
		public Rendering.ShadowCastingMode shadowCastingMode { get; set; } = Rendering.ShadowCastingMode.On;
		public bool receiveShadows { get; set; } = true;
	}

	public partial class MeshRenderer : Renderer { }
	public partial class TrailRenderer : Renderer
	{
		public float time { get; set; }
	}

	public partial class MeshFilter : Component
	{
		public Mesh mesh { get; set; } = new Mesh();
		public Mesh sharedMesh { get { return mesh; } set { mesh = value; } }
	}

	public partial class Camera : Behaviour
	{
		public static Camera main { get { foreach ( Camera c in FindObjectsOfType<Camera>() ) if ( c.CompareTag( "MainCamera" ) ) return c; return null; } }

		public float fieldOfView { get; set; } = 60f;
		public float farClipPlane { get; set; } = 1000f;
		/// <summary>
		/// A value set here is ignored, unlike Unity, where setting aspect overrides the screen
		/// ratio.
		/// </summary>
		public float aspect { get { return (float)pixelWidth / pixelHeight; } set { } }
		public int cullingMask { get; set; } = -1;
		public RenderTexture targetTexture { get; set; }
		public DepthTextureMode depthTextureMode { get; set; }
		public int pixelWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
		public int pixelHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }

		public void Render() { }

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
	}

	public partial class Light : Behaviour
	{
		public float intensity { get; set; } = 1f;
	}

	public partial class Projector : Behaviour
	{
		public float orthographicSize { get; set; } = 10f;
	}

	public static partial class GUI
	{
		public static int depth { get; set; }
		public static void DrawTexture( Rect position, Texture image ) { }
	}

	public enum EventType { Layout, Repaint }

	public sealed class Event
	{
		public static Event current { get; set; }
		public EventType type { get; set; }
	}

	public static partial class ColorUtility
	{
		public static bool TryParseHtmlString( string htmlString, out Color color )
		{
			color = Color.white;
			// Only '#' hex forms parse, and a color name such as "red" gives false, unlike Unity,
			// which also accepts a set of named colors.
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
	}

	public static partial class GeometryUtility
	{
		/// <summary>
		/// Six default planes come back, unlike Unity, which computes them from the camera.
		/// </summary>
		public static Plane[] CalculateFrustumPlanes( Camera camera ) { return new Plane[6]; }
		/// <summary>Inert drawing: every box counts as seen.</summary>
		public static bool TestPlanesAABB( Plane[] planes, Bounds bounds ) { return true; }
	}

	public partial class AnimationClip : Object
	{
		public float length { get; set; }
	}

	public partial class Animator : Behaviour
	{
		public float speed { get; set; } = 1f;

		public void SetTrigger( string name ) { }
		public void SetBool( string name, bool value ) { }
		public void Play( string stateName, int layer, float normalizedTime ) { }
	}
}
