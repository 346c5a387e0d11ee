using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Tracks the local player's progress through a race by comparing each checkpoint entered against
/// the manager's current checkpoint.
/// </summary>
public class RacingCheckpoint : MonoBehaviour
{
    /// <summary>
    /// On the finish line, each entry begins one possible race direction; on other checkpoints, the
    /// entry at the chosen direction's index is the required next checkpoint.
    /// </summary>
    public List<RacingCheckpoint> m_nextCheckpoints;
    public bool m_isFinishline;
    public int m_index;

    public void OnTriggerEnter(Collider other)
    {
        if (other.gameObject.GetComponent<Car>() != null)
        {
            // Only the local player's car advances or resets the race; other cars pass through
            // without effect.
            if (Car.LocalPlayerCar == other.gameObject.GetComponent<Car>())
            {
                // With no current checkpoint, only the finish line can start a race, and other
                // checkpoints are ignored.
                if (Game.Instance.RaceManager.CurrentCheckpoint == null)
                {
                    if (m_isFinishline)
                    {
                        Game.Instance.RaceManager.CurrentCheckpoint = this;
                        Debug.Log("The race has started!");
                        PhotonNetwork.RaiseEvent(74, m_index, true, new RaiseEventOptions());
                        Game.Instance.RaceManager.StartedRace();
                    }
                }
                else
                {
                    // The first checkpoint after the finish line picks the direction: if the
                    // finish line lists [A, B] and B is entered, direction becomes 1, and every
                    // later checkpoint must be its predecessor's m_nextCheckpoints[1].
                    if (Game.Instance.RaceManager.CurrentCheckpoint.m_isFinishline && Game.Instance.RaceManager.CurrentCheckpoint.m_nextCheckpoints.Contains(this))
                    {
                        Game.Instance.RaceManager.m_raceDirection = Game.Instance.RaceManager.CurrentCheckpoint.m_nextCheckpoints.IndexOf(this);
                        Game.Instance.RaceManager.CurrentCheckpoint = this;
                        PhotonNetwork.RaiseEvent(74, m_index, true, new RaiseEventOptions());
                        Debug.Log("Hit checkpoint!");
                        Game.Instance.RaceManager.CorrectCheckpoint();
                    }
                    else if (!Game.Instance.RaceManager.CurrentCheckpoint.m_isFinishline && Game.Instance.RaceManager.CurrentCheckpoint.m_nextCheckpoints[Game.Instance.RaceManager.m_raceDirection] == this)
                    {
                        Game.Instance.RaceManager.CurrentCheckpoint = this;

                        // Reaching the finish line in order ends the lap and race, and no network
                        // event is raised here.
                        if (m_isFinishline)
                        {
                            Game.Instance.RaceManager.FinishLap();

                            Debug.Log("Race finished!");
                            Game.Instance.RaceManager.FinishedRace();
                        }
                        else
                        {
                            PhotonNetwork.RaiseEvent(74, m_index, true, new RaiseEventOptions());
                            Debug.Log("Hit checkpoint!");
                            Game.Instance.RaceManager.CorrectCheckpoint();
                        }
                    }
                    else
                    {
                        Debug.Log("Failed race!");

                        // After a wrong checkpoint, the finish line restarts the race at once,
                        // while any other checkpoint clears progress so only the finish line can
                        // start again.
                        if (m_isFinishline)
                        {
                            Game.Instance.RaceManager.StartedRace();
                            Debug.Log("The race has started!");
                            PhotonNetwork.RaiseEvent(74, m_index, true, new RaiseEventOptions());
                            Game.Instance.RaceManager.CurrentCheckpoint = this;
                        }
                        else
                        {
                            Game.Instance.RaceManager.CurrentCheckpoint = null;
                            Game.Instance.RaceManager.WrongCheckpoint();
                        }
                    }
                }
            }
        }
    }
}
