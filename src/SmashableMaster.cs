using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The match's register of smashables. The server names a smashable by its index in
/// m_smashables: it respawns smashables by index, marks the ones that hold the day's gems, and
/// checks the list against its own. With the ShowGems perk, a beacon stands on each gem holder.
/// </summary>
public class SmashableMaster : MonoBehaviour
{
	public Smashable[] m_smashables;

	[SerializeField] private GameObject m_gemBeaconPrefab;

	private static SmashableMaster s_instance;

	private List<Smashable> m_gemSpawners = new List<Smashable>();
	private bool m_showGemBeacons;

	public static SmashableMaster Instance
	{
		get { return s_instance; }
	}

	void Awake()
	{
		s_instance = this;
	}

	void OnDestroy()
	{
		if (s_instance == this)
			s_instance = null;
	}

	/// <summary>
	/// Gives each smashable its index as its id. With no list set up, every smashable of the scene
	/// is taken, ordered by position so that every player gets the same indices.
	/// </summary>
	public void AssignGuids()
	{
		if (m_smashables == null || m_smashables.Length == 0)
		{
			m_smashables = FindObjectsOfType<Smashable>()
				.OrderBy(s => s.transform.position.x)
				.ThenBy(s => s.transform.position.z)
				.ThenBy(s => s.transform.position.y)
				.ToArray();
		}

		for (int i = 0; i < m_smashables.Length; i++)
			m_smashables[i].SetUniqueID(i);
	}

	public void Respawn(int index)
	{
		if (index >= 0 && index < m_smashables.Length)
			m_smashables[index].ResetObject();
	}

	public void MarkGemSpawner(int index)
	{
		if (index < 0 || index >= m_smashables.Length)
			return;

		Smashable smashable = m_smashables[index];
		smashable.SetGemSpawner(true);
		if (!m_gemSpawners.Contains(smashable))
			m_gemSpawners.Add(smashable);
		if (m_showGemBeacons)
			ShowBeacon(smashable);
	}

	public void SetGemBeacon(bool show)
	{
		m_showGemBeacons = show;
		foreach (Smashable smashable in m_gemSpawners)
		{
			if (show)
				ShowBeacon(smashable);
			else
				RemoveBeacon(smashable);
		}
	}

	/// <summary>
	/// Called when the gem has been dropped: the smashable holds no gem any more.
	/// </summary>
	public void ClearGemMarker(Smashable smashable)
	{
		m_gemSpawners.Remove(smashable);
		RemoveBeacon(smashable);
	}

	/// <summary>
	/// Compares the smashable at index with the server's entry for it: whether it gives rewards,
	/// its points, and its position on the ground in whole units (x and z rounded).
	/// </summary>
	public bool Check(int index, bool allowsRewards, int points, int x, int z)
	{
		if (index < 0 || index >= m_smashables.Length)
		{
			Debug.LogFormat("Smashable Check : index {0} is not in the list", index);
			return false;
		}

		Smashable smashable = m_smashables[index];
		Vector3 position = smashable.transform.position;
		bool match = smashable.AllowsRewards == allowsRewards && smashable.PointsToAward == points
			&& Mathf.RoundToInt(position.x) == x && Mathf.RoundToInt(position.z) == z;
		if (!match)
			Debug.LogFormat("Smashable Check : index {0} ({1}) differs from the server", index, smashable.name);
		return match;
	}

	private void ShowBeacon(Smashable smashable)
	{
		if (smashable.m_gemBeacon == null && m_gemBeaconPrefab != null)
			smashable.m_gemBeacon = Instantiate(m_gemBeaconPrefab, smashable.transform.position, Quaternion.identity, smashable.transform);
		if (smashable.m_gemBeacon != null)
			smashable.m_gemBeacon.SetActive(smashable.GetSmashedState == Smashable.SmashedState.ALIVE);
	}

	private void RemoveBeacon(Smashable smashable)
	{
		if (smashable.m_gemBeacon != null)
		{
			Destroy(smashable.m_gemBeacon);
			smashable.m_gemBeacon = null;
		}
	}
}
