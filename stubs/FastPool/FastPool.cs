// Stand-in for the FastPool pooling add-on (not the real one): a pool instantiates its prefab
// and destroys returned objects through the engine; nothing is kept for reuse.
using System.Collections.Generic;
using UnityEngine;

public static class FastPoolManager
{
	static readonly Dictionary<GameObject, FastPool> s_pools = new Dictionary<GameObject, FastPool>();

	static FastPoolManager()
	{
		EngineLoop.Resetting += () => s_pools.Clear();
	}

	public static FastPool GetPool( GameObject prefab, bool createIfNotExists )
	{
		FastPool pool;
		if ( !s_pools.TryGetValue( prefab, out pool ) && createIfNotExists )
			s_pools[prefab] = pool = new FastPool( prefab );
		return pool;
	}
}

public class FastPool
{
	readonly GameObject m_prefab;

	public FastPool( GameObject prefab ) { m_prefab = prefab; }

	public GameObject FastInstantiate( Vector3 position, Quaternion rotation, Transform parent )
	{
		GameObject go = Object.Instantiate( m_prefab, position, rotation, parent );
		go.SetActive( true );
		return go;
	}

	public void FastDestroy( GameObject sceneObject ) { Object.Destroy( sceneObject ); }
}
