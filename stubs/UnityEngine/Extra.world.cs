// Stand-in for the engine (not the engine itself): members the match's car, smashable, target
// ring and scene-switch code call, in their plain form. Drawing is inert.
using System;

namespace UnityEngine
{
	public partial class Rigidbody
	{
		public void AddTorque( float x, float y, float z ) { AddTorque( new Vector3( x, y, z ) ); }
	}

	public partial class Mesh
	{
		public void UploadMeshData( bool markNoLongerReadable ) { }
	}

	public partial class Texture2D
	{
		public Color32[] GetPixels32() { return Array.ConvertAll( GetPixels(), c => (Color32)c ); }
	}

	public static partial class GUI
	{
		public static int depth { get; set; }
		public static void DrawTexture( Rect position, Texture image ) { }
	}
}
