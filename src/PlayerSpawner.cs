using UnityEngine;
using System.Collections.Generic;

public class PlayerSpawner : MonoBehaviour
{
	[SerializeField]
	public bool m_isDebugSpawner = false;

	static Dictionary<int, PlayerSpawner> m_serverLookup = new Dictionary<int, PlayerSpawner>();

    /// <summary>
    /// Key is built from the position at 0.1 precision, e.g. x=1.23 and z=4.56 give 12*1000+45 =
    /// 12045. Different positions can produce the same key; a spawner whose key is already taken
    /// is not registered.
    /// </summary>
    public int GetUniqueID()
    {
        return ((int)(transform.position.x * 10f)) * 1000 + ((int)(transform.position.z * 10f));
    }

	void Start()
	{
		if (!m_serverLookup.ContainsKey(GetUniqueID()))
			m_serverLookup.Add(GetUniqueID(), this);
	}

	/// <summary>
	/// Returns Vector3.zero when no spawners are registered.
	/// </summary>
	static public Vector3 GetClosestPos( Vector3 pos )
	{
		float closestDist = float.MaxValue;
		Vector3 res = Vector3.zero;
		foreach (var v in m_serverLookup)
		{
			if (Vector3.Distance(pos, v.Value.transform.position) < closestDist)
			{
				closestDist = Vector3.Distance(pos, v.Value.transform.position);
				res = v.Value.transform.position;
			}
		}
		return res;
	}

	static public Transform GetDebugSpawner()
	{
		foreach (var v in m_serverLookup)
		{
			if (v.Value.m_isDebugSpawner)
			{
				return v.Value.transform;
			}
		}
		return null;
	}

	/// <summary>
	/// Returns a uniformly random registered spawner, or null when none exist.
	/// </summary>
	static public Transform GetRandomSpawner()
	{
		int ind = Random.Range(0, m_serverLookup.Count);
		foreach (var v in m_serverLookup)
		{
			if (ind == 0)
			{
				return v.Value.transform;
			}
			--ind;
		}
		return null;
	}

	/// <summary>
	/// The key is recomputed from the current position, so a spawner moved after Start will not be
	/// removed.
	/// </summary>
	void OnDestroy()
	{
		PlayerSpawner registered;
		if (m_serverLookup.TryGetValue(GetUniqueID(), out registered) && registered == this)
			m_serverLookup.Remove(GetUniqueID());
	}
}
