// Stand-in for the engine's physics and its old web request (not the engine itself): rays hit the
// boxes that active objects hold, on their layers, nearest first; each fixed step a body that is
// not kinematic moves by its velocity (no gravity) and rests on the top of a solid box below it,
// and a trigger that starts or stops overlapping another body's collider sends OnTriggerEnter or
// OnTriggerExit to both objects; collision messages come only when a caller sends them; WWW has
// no network and finishes with an error.
using System;
using System.Collections.Generic;
using System.Linq;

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

		/// <summary>
		/// The transform moves at once, unlike Unity, where MovePosition takes effect over the next
		/// physics step.
		/// </summary>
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
		/// <summary>
		/// Torque is ignored here and angularVelocity never changes, unlike Unity, which spins the
		/// body.
		/// </summary>
		public void AddTorque( float x, float y, float z ) { }
		/// <summary>
		/// The explosion is ignored here and velocity stays as it was, unlike Unity, which pushes
		/// the body away from the explosion point.
		/// </summary>
		public void AddExplosionForce( float explosionForce, Vector3 explosionPosition, float explosionRadius ) { }
	}

	public partial class Collider : Component
	{
		public bool enabled { get; set; } = true;
		public bool isTrigger { get; set; }
		public virtual Bounds bounds { get { return new Bounds( transform.position, Vector3.one ); } }
		/// <summary>
		/// The base collider never reports a hit, and SphereCollider does not override it, so rays
		/// pass through spheres here, unlike Unity.
		/// </summary>
		public virtual bool Raycast( Ray ray, out RaycastHit hitInfo, float maxDistance ) { hitInfo = new RaycastHit(); return false; }
	}

	public partial class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;
		public override Bounds bounds { get { return new Bounds( transform.TransformPoint( center ), Vector3.Scale( size, transform.lossyScale ) ); } }

		/// <summary>The ray in the box's own space against its faces; a ray that starts inside misses.</summary>
		public override bool Raycast( Ray ray, out RaycastHit hitInfo, float maxDistance )
		{
			hitInfo = new RaycastHit();
			Vector3 o = transform.InverseTransformPoint( ray.origin ) - center;
			Vector3 d = transform.InverseTransformPoint( ray.origin + ray.direction ) - center - o;
			Vector3 half = size * 0.5f;
			float near = float.NegativeInfinity, far = float.PositiveInfinity;
			Vector3 normal = Vector3.zero;
			for ( int i = 0; i < 3; i++ )
			{
				if ( Mathf.Abs( d[i] ) < 1e-6f )
				{
					if ( Mathf.Abs( o[i] ) > half[i] ) return false;
					continue;
				}
				float t1 = ( -half[i] - o[i] ) / d[i], t2 = ( half[i] - o[i] ) / d[i];
				Vector3 n = Vector3.zero;
				n[i] = d[i] > 0f ? -1f : 1f;
				if ( t1 > t2 ) { float t = t1; t1 = t2; t2 = t; }
				if ( t1 > near ) { near = t1; normal = n; }
				far = Mathf.Min( far, t2 );
			}
			if ( near > far || near < -1e-4f || near > maxDistance ) return false;
			near = Mathf.Max( 0f, near );
			hitInfo = new RaycastHit { point = ray.origin + ray.direction * near, normal = transform.TransformDirection( normal ), distance = near, collider = this };
			return true;
		}
	}
	public partial class SphereCollider : Collider
	{
		public Vector3 center { get; set; }
		public float radius { get; set; } = 0.5f;
		/// <summary>
		/// The box size ignores the transform's scale, unlike Unity, whose sphere bounds grow with
		/// the object's scale.
		/// </summary>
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
		static readonly HashSet<(Collider, Collider)> s_touching = new HashSet<(Collider, Collider)>();

		public static bool Raycast( Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask ) { return Raycast( new Ray( origin, direction ), out hitInfo, maxDistance, layerMask ); }
		public static bool Raycast( Ray ray, float maxDistance, int layerMask ) { return Raycast( ray, out RaycastHit hit, maxDistance, layerMask ); }
		public static bool Raycast( Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask )
		{
			hitInfo = Hits( ray, maxDistance, layerMask ).OrderBy( h => h.distance ).FirstOrDefault();
			return hitInfo.collider != null;
		}
		public static int RaycastNonAlloc( Ray ray, RaycastHit[] results, float maxDistance, int layerMask )
		{
			int count = 0;
			foreach ( RaycastHit hit in Hits( ray, maxDistance, layerMask ) )
				if ( count < results.Length ) results[count++] = hit;
			return count;
		}

		static IEnumerable<RaycastHit> Hits( Ray ray, float maxDistance, int layerMask )
		{
			foreach ( Collider c in Colliders() )
				if ( ( layerMask & ( 1 << c.gameObject.layer ) ) != 0 && c.Raycast( ray, out RaycastHit hit, maxDistance ) )
					yield return hit;
		}

		static Collider[] Colliders()
		{
			return EngineLoop.SceneObjects().Where( g => g.activeInHierarchy ).SelectMany( g => g.GetComponents<Collider>() ).Where( c => c.enabled ).ToArray();
		}

		/// <summary>The frame loop's physics step, after FixedUpdate.</summary>
		internal static void Step()
		{
			Collider[] colliders = Colliders();
			foreach ( Rigidbody body in EngineLoop.SceneObjects().Where( g => g.activeInHierarchy ).SelectMany( g => g.GetComponents<Rigidbody>() ).ToArray() )
				if ( !body.isKinematic && body.velocity != Vector3.zero ) Move( body, colliders );

			var now = new HashSet<(Collider, Collider)>();
			foreach ( Collider trigger in colliders.Where( c => c.isTrigger ) )
			{
				Rigidbody own = trigger.GetComponentInParent<Rigidbody>();
				foreach ( Collider other in colliders )
				{
					Rigidbody body = other.GetComponentInParent<Rigidbody>();
					if ( other != trigger && body != own && ( body != null || own != null ) && !now.Contains( (other, trigger) ) && trigger.bounds.Intersects( other.bounds ) ) now.Add( (trigger, other) );
				}
			}
			foreach ( var pair in s_touching.Where( p => !now.Contains( p ) && Array.IndexOf( colliders, p.Item1 ) >= 0 && Array.IndexOf( colliders, p.Item2 ) >= 0 ).ToArray() ) Send( "OnTriggerExit", pair );
			foreach ( var pair in now.Where( p => !s_touching.Contains( p ) ).ToArray() ) Send( "OnTriggerEnter", pair );
			s_touching.Clear();
			s_touching.UnionWith( now );
		}

		static void Move( Rigidbody body, Collider[] colliders )
		{
			Vector3 step = body.velocity * Time.fixedDeltaTime;
			Collider[] own = body.GetComponentsInChildren<Collider>();
			Collider mine = own.FirstOrDefault( c => !c.isTrigger );
			if ( step.y < 0f && mine != null )
			{
				Bounds b = mine.bounds;
				var down = new Ray( new Vector3( b.center.x, b.min.y, b.center.z ), Vector3.down );
				foreach ( Collider c in colliders )
				{
					if ( c.isTrigger || Array.IndexOf( own, c ) >= 0 || !c.Raycast( down, out RaycastHit hit, -step.y ) ) continue;
					step.y = -hit.distance;
					body.velocity = new Vector3( body.velocity.x, 0f, body.velocity.z );
				}
			}
			body.position += step;
		}

		static void Send( string message, (Collider, Collider) pair )
		{
			Rigidbody body = pair.Item2.GetComponentInParent<Rigidbody>();
			foreach ( MonoBehaviour mb in pair.Item1.gameObject.GetComponents<MonoBehaviour>() ) EngineLoop.SendNow( mb, message, pair.Item2 );
			foreach ( MonoBehaviour mb in ( body != null ? body.gameObject : pair.Item2.gameObject ).GetComponents<MonoBehaviour>() ) EngineLoop.SendNow( mb, message, pair.Item1 );
		}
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
