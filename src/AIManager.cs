/*
 * Spawns AI cars and ranks the cars on the tutorial leaderboard. With no Bootstrap instance, cars
 * are built locally. Otherwise a randomised car definition is serialised and sent as a network
 * event. Tutorial opponents are built per team from stored cars in m_tutorialCars. CreateWeaponAI
 * sets m_spawnForTarget and IsSpawnForTarget clears it when read, so the two must be used as a
 * pair. In the tutorial scene, Update ranks every live car by score about every 1.5 seconds.
 */
using UnityEngine;
using System.Collections.Generic;
using CrashyTownServerData;
using System.Linq;

public class AIManager : MonoBehaviour
{
    /// <summary>
    /// Read-once flag: the getter returns the stored value and resets it to false, so a second read
    /// returns false until CreateWeaponAI runs again.
    /// </summary>
    public bool IsSpawnForTarget
    {
        get
        {
            var wasSpawnForTarget = m_spawnForTarget;
            m_spawnForTarget = false;
            return wasSpawnForTarget;
        }
    }

    public void CreateWeaponAI()
    {
        RequestNetworkAI(true);
        m_spawnForTarget = true;
    }

    private int m_localAIPlayersCreated = 0;
    private bool m_spawnForTarget = false;

    [SerializeField]
    private StoredCar[] m_tutorialCars;

    /// <summary>
    /// Each car is scheduled through Invoke with its own random 0–1 second delay, so a count of 3
    /// gives three staggered spawns. The network branch invokes the parameterless RequestNetworkAI,
    /// which forwards false.
    /// </summary>
    public void CreateAIPlayers(int count, Car.AIBehaviour behaviour)
    {
        if (Bootstrap.Instance == null)
        {
            for (int cars = 0; cars < count; cars++)
            {
                Invoke("CreateLocalAI", Random.Range(0.0f, 1.0f));
            }
        }
        else
        {
            for (int cars = 0; cars < count; cars++)
            {
                Invoke("RequestNetworkAI", Random.Range(0.0f, 1.0f));
            }
        }
    }

    private Car CreateLocalAI()
    {
        Car aiCar = Instantiate(Game.Instance.CarPrefab);
        aiCar.gameObject.name = "Car (AI " + m_localAIPlayersCreated + ")";
        m_localAIPlayersCreated++;
        // Random.Range with ints excludes the upper bound, so the index is always 0 to Count-1.
        CarInstanceDefinition carInstanceDefinition = new CarInstanceDefinition(Game.Instance.CarMakeModelList.m_carDefinitionList[Random.Range(0, Game.Instance.CarMakeModelList.m_carDefinitionList.Count)]);
        carInstanceDefinition.Randomise();
        aiCar.SetAI(carInstanceDefinition);
        aiCar.UpdateFromGarageInfo(carInstanceDefinition);
        Transform spawner = PlayerSpawner.GetRandomSpawner();
        aiCar.transform.position = spawner.position;
        // Only the spawner's yaw is kept, so the car starts level even if the spawner transform is
        // tilted.
        aiCar.transform.rotation = Quaternion.AngleAxis(spawner.rotation.eulerAngles.y, Vector3.up);
        return aiCar;
    }

    /// <summary>
    /// team indexes m_tutorialCars. When a stored car exists for that team, its definition replaces
    /// the randomised one, so the team and decal set just below apply only when there is no stored
    /// car.
    /// </summary>
    public Car CreateTutorialAI(int team, Transform spawner)
    {
        Car aiCar = Instantiate(Game.Instance.CarPrefab);
        aiCar.gameObject.name = "Tutorial AI";        
        m_localAIPlayersCreated++;
        CarInstanceDefinition carInstanceDefinition = new CarInstanceDefinition(Game.Instance.CarMakeModelList.m_carDefinitionList[Random.Range(0, Game.Instance.CarMakeModelList.m_carDefinitionList.Count)]);
        carInstanceDefinition.Randomise();
        carInstanceDefinition.m_team = team;
        carInstanceDefinition.m_decal = -1;

        WeaponProperties weaponProperties = null;
        int health = 0;

        if (m_tutorialCars != null && m_tutorialCars.Length > team && m_tutorialCars[team] != null)
        {
            carInstanceDefinition = m_tutorialCars[team].CarInstanceDefinition;
            aiCar.LeaderboardUpdate((byte)(team + 2));
            aiCar.AddScore(m_tutorialCars[team].m_AIStartingPoints, Car.ScoreSource.Other);
            // health holds damage, not remaining health: a starting health of 70 gives 30 damage,
            // applied below as if dealt by the local player's car. A starting health of 100 gives
            // 0, and no damage is applied.
            health = 100 - m_tutorialCars[team].m_AIStartingHealth;
            weaponProperties = m_tutorialCars[team].m_AIStartingWeapon;
        }

        aiCar.SetAI(carInstanceDefinition);
        aiCar.UpdateFromGarageInfo(carInstanceDefinition);
        aiCar.SetAINickname(team);
        Car.AddAIForLeaderboard(team + 1, aiCar);
        aiCar.transform.position = spawner.position;
        aiCar.transform.rotation = Quaternion.AngleAxis(spawner.rotation.eulerAngles.y, Vector3.up);
        aiCar.SetVelocityOverride(0.5f);

        if (health != 0)
        {
            aiCar.DoLocalDamage(health, Car.LocalPlayerCar);
        }

        if (weaponProperties != null)
        {
            aiCar.GiveWeapon(weaponProperties.name);
        }

        // Runs after the damage and weapon steps so the visual reflects both.
        aiCar.UpdateDamageVisual();

        return aiCar;
    }

    private void RequestNetworkAI()
    {
        RequestNetworkAI(false);
    }

    private float m_lastLeaderboardUpdate;

    /// <summary>
    /// The timer grows by deltaTime each frame and is reset on the frame it passes 1.5. It only
    /// runs in the tutorial scene while at least one network car exists.
    /// </summary>
    public void Update()
    {
        if (SceneManagerHelper.ActiveSceneName == "tutorial")
        {
            if (Car.NetworkCarCount > 0)
            {
                if (m_lastLeaderboardUpdate > 1.5f)
                {
                    m_lastLeaderboardUpdate = 0;

                    List<LeaderboardEntry> leaderboard = new List<LeaderboardEntry>();

                    foreach (Car c in Car.m_allCarsList)
                    {
                        if (!c.IsDead)
                        {
                            leaderboard.Add(new LeaderboardEntry() { m_actorNumber = c.NetworkViewID, m_score = c.Score });
                        }
                    }

                    // OrderByDescending is stable, so cars with equal scores keep their list
                    // order. The car at index i gets position i + 1.
                    List<LeaderboardEntry> leaderboardEntryList = leaderboard.OrderByDescending(x => x.m_score).ToList();

                    for (int i = 0; i < leaderboardEntryList.Count; i++)
                    {
                        // An actor number below 1, such as a NetworkViewID of 0, is taken as the
                        // local player's car.
                        if (leaderboardEntryList[i].m_actorNumber < 1)
                        {
                            Car.LocalPlayerCar.LeaderboardPosition = i + 1;
                            Game.Instance.UILeaderboardManager.UpdatePlayerCarPosition(i + 1);
                        }
                        else
                        {
                            Car.GetByViewID(leaderboardEntryList[i].m_actorNumber).LeaderboardPosition = i + 1;
                        }
                    }
                    
                    Game.Instance.UILeaderboardManager.SetLeaderboardEntries(leaderboard.OrderByDescending(x => x.m_score).Take(3).ToArray());
                }
                else
                {
                    m_lastLeaderboardUpdate += Time.deltaTime;
                }
            }
        }        
    }

    private void RequestNetworkAI(bool forceOtherTeam)
    {
        CarInstanceDefinition carInstanceDefinition = new CarInstanceDefinition(Game.Instance.CarMakeModelList.m_carDefinitionList[Random.Range(0, Game.Instance.CarMakeModelList.m_carDefinitionList.Count)]);
        carInstanceDefinition.Randomise();

        if (forceOtherTeam)
        {
            // Picks the next of three teams after the local player's: team 2 gives (2+1)%3 = 0,
            // and team 0 gives 1.
            carInstanceDefinition.m_team = (Car.LocalPlayerCar.Team + 1) % 3;
        }

        // Sends the serialised definition as event code 98 with reliable delivery.
        PhotonNetwork.RaiseEvent(98, carInstanceDefinition.Serialize(), true, RaiseEventOptions.Default);
    }
}
