// Stand-in for the engine's physics and its old web request (not the engine itself): inert;
// bodies keep their fields, rays hit nothing, collision messages come only when a caller sends
// them; WWW has no network and finishes with an error.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }
	public enum CollisionDetectionMode { Discrete, Continuous, ContinuousDynamic, ContinuousSpeculative }
	public enum RigidbodyInterpolation { None, Interpolate, Extrapolate }
	public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }
	[Flags] public enum RigidbodyConstraints { None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8, FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64, FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126 }

	public partial class Rigidbody : Component
	{
		public Vector3 velocity { get; set; }
		public Vector3 angularVelocity { get; set; }
		public float mass { get; set; } = 1f;
		public float drag { get; set; }
		public float angularDrag { get; set; } = 0.05f;
		public bool useGravity { get; set; } = true;
		public bool isKinematic { get; set; }
		public bool detectCollisions { get; set; } = true;
		public float maxAngularVelocity { get; set; } = 7f;
		public Vector3 centerOfMass { get; set; }
		public Vector3 worldCenterOfMass { get { return transform.TransformPoint( centerOfMass ); } }
		public Vector3 inertiaTensor { get; set; } = Vector3.one;
		public RigidbodyConstraints constraints { get; set; }
		public CollisionDetectionMode collisionDetectionMode { get; set; }
		public RigidbodyInterpolation interpolation { get; set; }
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
		public void AddForce( float x, float y, float z ) { AddForce( new Vector3( x, y, z ) ); }
		public void AddRelativeForce( Vector3 force ) { AddForce( transform.TransformDirection( force ) ); }
		public void AddRelativeForce( Vector3 force, ForceMode mode ) { AddForce( transform.TransformDirection( force ), mode ); }
		public void AddTorque( Vector3 torque ) { }
		public void AddTorque( float x, float y, float z ) { }
		public void AddTorque( Vector3 torque, ForceMode mode ) { }
		public void AddRelativeTorque( Vector3 torque ) { }
		public void AddRelativeTorque( Vector3 torque, ForceMode mode ) { }
		public void AddForceAtPosition( Vector3 force, Vector3 position ) { AddForce( force ); }
		public void AddForceAtPosition( Vector3 force, Vector3 position, ForceMode mode ) { AddForce( force, mode ); }
		public void AddExplosionForce( float explosionForce, Vector3 explosionPosition, float explosionRadius ) { }
		public void AddExplosionForce( float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier ) { }
		public void AddExplosionForce( float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier, ForceMode mode ) { }
		public Vector3 GetPointVelocity( Vector3 worldPoint ) { return velocity; }
		public void Sleep() { }
		public void WakeUp() { }
		public bool IsSleeping() { return false; }
		public void ResetCenterOfMass() { centerOfMass = Vector3.zero; }
		public void ResetInertiaTensor() { }
	}

	public partial class PhysicMaterial : Object
	{
		public float bounciness { get; set; }
		public float dynamicFriction { get; set; }
		public float staticFriction { get; set; }
	}

	public partial class Collider : Component
	{
		public bool enabled { get; set; } = true;
		public bool isTrigger { get; set; }
		public Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(); } }
		public PhysicMaterial material { get; set; }
		public PhysicMaterial sharedMaterial { get; set; }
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
	public partial class CapsuleCollider : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;
		public float height { get; set; } = 2f;
		public int direction { get; set; } = 1;
	}
	public partial class MeshCollider : Collider
	{
		public Mesh sharedMesh { get; set; }
		public bool convex { get; set; }
	}

	public partial struct ContactPoint
	{
		public Vector3 point { get; set; }
		public Vector3 normal { get; set; }
		public Collider thisCollider { get; set; }
		public Collider otherCollider { get; set; }
		public float separation { get; set; }
	}

	/// <summary>What a collision message carries; only a caller that sends one makes it.</summary>
	public partial class Collision
	{
		public Collider collider { get; set; }
		public Rigidbody rigidbody { get { return collider != null ? collider.attachedRigidbody : null; } }
		public Transform transform { get { return collider != null ? collider.transform : null; } }
		public GameObject gameObject { get { return collider != null ? collider.gameObject : null; } }
		public Vector3 relativeVelocity { get; set; }
		public Vector3 impulse { get; set; }
		public ContactPoint[] contacts { get; set; } = new ContactPoint[0];
		public int contactCount { get { return contacts.Length; } }
		public ContactPoint GetContact( int index ) { return contacts[index]; }
	}

	public partial struct RaycastHit
	{
		public Vector3 point { get; set; }
		public Vector3 normal { get; set; }
		public float distance { get; set; }
		public Collider collider { get; set; }
		public Vector2 textureCoord { get; set; }
		public int triangleIndex { get; set; }
		public Transform transform { get { return collider != null ? collider.transform : null; } }
		public Rigidbody rigidbody { get { return collider != null ? collider.attachedRigidbody : null; } }
	}

	public static partial class Physics
	{
		public const int DefaultRaycastLayers = -5;
		public const int AllLayers = -1;
		public static Vector3 gravity { get; set; } = new Vector3( 0f, -9.81f, 0f );
		public static bool queriesHitTriggers { get; set; } = true;

		public static bool Raycast( Vector3 origin, Vector3 direction ) { return false; }
		public static bool Raycast( Vector3 origin, Vector3 direction, float maxDistance ) { return false; }
		public static bool Raycast( Vector3 origin, Vector3 direction, float maxDistance, int layerMask ) { return false; }
		public static bool Raycast( Vector3 origin, Vector3 direction, out RaycastHit hitInfo ) { hitInfo = new RaycastHit(); return false; }
		public static bool Raycast( Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance ) { hitInfo = new RaycastHit(); return false; }
		public static bool Raycast( Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask ) { hitInfo = new RaycastHit(); return false; }
		public static bool Raycast( Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction q ) { hitInfo = new RaycastHit(); return false; }
		public static bool Raycast( Ray ray ) { return false; }
		public static bool Raycast( Ray ray, float maxDistance ) { return false; }
		public static bool Raycast( Ray ray, float maxDistance, int layerMask ) { return false; }
		public static bool Raycast( Ray ray, out RaycastHit hitInfo ) { hitInfo = new RaycastHit(); return false; }
		public static bool Raycast( Ray ray, out RaycastHit hitInfo, float maxDistance ) { hitInfo = new RaycastHit(); return false; }
		public static bool Raycast( Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask ) { hitInfo = new RaycastHit(); return false; }
		public static bool Raycast( Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction q ) { hitInfo = new RaycastHit(); return false; }
		public static RaycastHit[] RaycastAll( Ray ray ) { return new RaycastHit[0]; }
		public static RaycastHit[] RaycastAll( Ray ray, float maxDistance ) { return new RaycastHit[0]; }
		public static RaycastHit[] RaycastAll( Ray ray, float maxDistance, int layerMask ) { return new RaycastHit[0]; }
		public static RaycastHit[] RaycastAll( Vector3 origin, Vector3 direction, float maxDistance ) { return new RaycastHit[0]; }
		public static RaycastHit[] RaycastAll( Vector3 origin, Vector3 direction, float maxDistance, int layerMask ) { return new RaycastHit[0]; }
		public static int RaycastNonAlloc( Ray ray, RaycastHit[] results ) { return 0; }
		public static int RaycastNonAlloc( Ray ray, RaycastHit[] results, float maxDistance ) { return 0; }
		public static int RaycastNonAlloc( Ray ray, RaycastHit[] results, float maxDistance, int layerMask ) { return 0; }
		public static int RaycastNonAlloc( Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance ) { return 0; }
		public static int RaycastNonAlloc( Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance, int layerMask ) { return 0; }
		public static bool SphereCast( Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance ) { hitInfo = new RaycastHit(); return false; }
		public static bool SphereCast( Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask ) { hitInfo = new RaycastHit(); return false; }
		public static bool Linecast( Vector3 start, Vector3 end ) { return false; }
		public static bool Linecast( Vector3 start, Vector3 end, int layerMask ) { return false; }
		public static bool Linecast( Vector3 start, Vector3 end, out RaycastHit hitInfo ) { hitInfo = new RaycastHit(); return false; }
		public static bool Linecast( Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask ) { hitInfo = new RaycastHit(); return false; }
		public static Collider[] OverlapSphere( Vector3 position, float radius ) { return new Collider[0]; }
		public static Collider[] OverlapSphere( Vector3 position, float radius, int layerMask ) { return new Collider[0]; }
		public static int OverlapSphereNonAlloc( Vector3 position, float radius, Collider[] results ) { return 0; }
		public static int OverlapSphereNonAlloc( Vector3 position, float radius, Collider[] results, int layerMask ) { return 0; }
		public static Collider[] OverlapBox( Vector3 center, Vector3 halfExtents ) { return new Collider[0]; }
		public static Collider[] OverlapBox( Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask ) { return new Collider[0]; }
		public static void IgnoreCollision( Collider a, Collider b ) { }
		public static void IgnoreCollision( Collider a, Collider b, bool ignore ) { }
		public static void IgnoreLayerCollision( int layer1, int layer2 ) { }
		public static void IgnoreLayerCollision( int layer1, int layer2, bool ignore ) { }
	}

	public partial class WWW : CustomYieldInstruction, IDisposable
	{
		public WWW( string url ) { this.url = url; }
		public WWW( string url, byte[] postData ) { this.url = url; }
		public WWW( string url, WWWForm form ) { this.url = url; }
		public WWW( string url, byte[] postData, Dictionary<string, string> headers ) { this.url = url; }
		public string url { get; }
		public bool isDone { get { return true; } }
		public string error { get { return "No network: the engine stand-in makes no request"; } }
		public string text { get { return ""; } }
		public byte[] bytes { get { return new byte[0]; } }
		public Texture2D texture { get { return new Texture2D(); } }
		public float progress { get { return 1f; } }
		public Dictionary<string, string> responseHeaders { get { return new Dictionary<string, string>(); } }
		public override bool keepWaiting { get { return false; } }
		public void Dispose() { }

		public static string EscapeURL( string s ) { return Uri.EscapeDataString( s ?? "" ).Replace( "%20", "+" ); }
		public static string UnEscapeURL( string s ) { return Uri.UnescapeDataString( ( s ?? "" ).Replace( "+", " " ) ); }
	}

	public partial class WWWForm
	{
		readonly Dictionary<string, string> m_fields = new Dictionary<string, string>();
		public void AddField( string fieldName, string value ) { m_fields[fieldName] = value; }
		public void AddField( string fieldName, int i ) { m_fields[fieldName] = i.ToString(); }
		public void AddBinaryData( string fieldName, byte[] contents ) { }
		public void AddBinaryData( string fieldName, byte[] contents, string fileName, string mimeType ) { }
		public Dictionary<string, string> headers { get { return new Dictionary<string, string>(); } }
		public byte[] data { get { return new byte[0]; } }
	}
}
