/*
 * Spawns tutorial AI cars once per instance, guarded by one flag that two paths share. Update
 * fires as soon as a local player car exists and spawns the configured count across the tutorial
 * spawners. A trigger entry by any car can spend the flag first, but it spawns two AI only when
 * that car is the local player's.
 */
using UnityEngine;

public class ChooseTeamMapObject : MonoBehaviour 
{
	[SerializeField]
	private UIBlockingMessageManager m_messageManager	= null;
	[SerializeField]
	private UIMenuGenericMessagePopUp m_chooseTeam		= null;
	[SerializeField]
	private int m_aiToSpawn								= 6;
	[SerializeField]
	private int m_scoreBeforeSpawnAI					= 10;
	private bool m_triggered;

	void Update()
	{
		if (Car.LocalPlayerCar != null && !m_triggered)
		{
            m_triggered = true;
            // i % Length wraps around the spawner list, so with 6 AI and 4 spawners the fifth and
            // sixth reuse spawners 0 and 1.
            for (int i = 0; i < m_aiToSpawn; ++i)
			{
				Game.Instance.AIManager.CreateTutorialAI(i, Game.Instance.m_AISpawnersTutorial[i % Game.Instance.m_AISpawnersTutorial.Length].transform);
			}
		}
    }

	void OnTriggerEnter(Collider other)
	{
		if (!m_triggered)
		{
			if (other.gameObject.GetComponent<Car>() != null)
			{
				// The flag is set before the player check, so a non-player car that enters first
				// uses up the one-shot trigger.
				m_triggered = true;
				var car = other.gameObject.GetComponent<Car>();
				// Check to see if team has already been chosen or we're not the player
				if (car == Car.LocalPlayerCar)
				{
					for (int i = 0; i < 2; ++i)
					{
						// Spawners 0 and 1 are indexed directly, so the list needs at least two
						// entries.
						Game.Instance.AIManager.CreateTutorialAI(i, Game.Instance.m_AISpawnersTutorial[i].transform);
					}
				}
			}
		}
	}
}
