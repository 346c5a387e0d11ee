// Stand-in for the engine's physics and its old web request (not the engine itself): inert;
// bodies keep their fields, rays hit nothing, collision messages come only when a caller sends
// them; WWW has no network and finishes with an error.
using System;

namespace UnityEngine
{
	public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }

	public partial class Rigidbody : Component
	{
		public Vector3 velocity { get; set; }
		public Vector3 angularVelocity { get; set; }
		public float mass { get; set; } = 1f;
		public bool isKinematic { get; set; }
		public Vector3 position { get { return transform.position; } set { transform.position = value; } }
		public Quaternion rotation { get { return transform.rotation; } set { transform.rotation = value; } }

		public void MovePosition( Vector3 p ) { transform.position = p; }
		public void MoveRotation( Quaternion r ) { transform.rotation = r; }
		public void AddForce( Vector3 force ) { AddForce( force, ForceMode.Force ); }
		public void AddForce( Vector3 force, ForceMode mode )
		{
			if ( isKinematic ) return;
			switch ( mode )
			{
				case ForceMode.Impulse: velocity += force / mass; break;
				case ForceMode.VelocityChange: velocity += force; break;
				case ForceMode.Acceleration: velocity += force * Time.fixedDeltaTime; break;
				default: velocity += force / mass * Time.fixedDeltaTime; break;
			}
		}
		public void AddRelativeForce( Vector3 force, ForceMode mode ) { AddForce( transform.TransformDirection( force ), mode ); }
		public void AddTorque( float x, float y, float z ) { }
		public void AddExplosionForce( float explosionForce, Vector3 explosionPosition, float explosionRadius ) { }
	}

	public partial class Collider : Component
	{
		public bool enabled { get; set; } = true;
		public bool isTrigger { get; set; }
		public virtual Bounds bounds { get { return new Bounds( transform.position, Vector3.one ); } }
		public bool Raycast( Ray ray, out RaycastHit hitInfo, float maxDistance ) { hitInfo = new RaycastHit(); return false; }
	}

	public partial class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;
		public override Bounds bounds { get { return new Bounds( transform.TransformPoint( center ), Vector3.Scale( size, transform.lossyScale ) ); } }
	}
	public partial class SphereCollider : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;
		public override Bounds bounds { get { return new Bounds( transform.TransformPoint( center ), Vector3.one * radius * 2f ); } }
	}

	public partial struct ContactPoint
	{
		public Vector3 normal { get; set; }
	}

	/// <summary>What a collision message carries; only a caller that sends one makes it.</summary>
	public partial class Collision
	{
		public Collider collider { get; set; }
		public GameObject gameObject { get { return collider != null ? collider.gameObject : null; } }
		public ContactPoint[] contacts { get; set; } = new ContactPoint[0];
	}

	public partial struct RaycastHit
	{
		public Vector3 point { get; set; }
		public Vector3 normal { get; set; }
		public float distance { get; set; }
		public Collider collider { get; set; }
		public Transform transform { get { return collider != null ? collider.transform : null; } }
	}

	public static partial class Physics
	{
		public static bool Raycast( Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask ) { hitInfo = new RaycastHit(); return false; }
		public static bool Raycast( Ray ray, float maxDistance, int layerMask ) { return false; }
		public static bool Raycast( Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask ) { hitInfo = new RaycastHit(); return false; }
		public static int RaycastNonAlloc( Ray ray, RaycastHit[] results, float maxDistance, int layerMask ) { return 0; }
	}

	public partial class WWW : CustomYieldInstruction, IDisposable
	{
		public WWW( string url ) { }
		public Texture2D texture { get { return new Texture2D(); } }
		public override bool keepWaiting { get { return false; } }
		public void Dispose() { }

		public static string EscapeURL( string s ) { return Uri.EscapeDataString( s ?? "" ).Replace( "%20", "+" ); }
	}
}
