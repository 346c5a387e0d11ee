/*
 * Keeps a car's movement, health, boost, shield, honk and shop-launch state in step across the
 * Photon network, and hides or shows remote cars by region of interest (ROI). On the owning
 * client, TrySendNetwork sends packets on a repeating timer through SendTransform and sends ROI
 * pulses. On other clients, ReceiveTransform turns each packet into a duration since the previous
 * one and queues it. UpdateNetworkVisual then drains that queue each frame, interpolating from
 * m_currentInterpolatorStart toward the packet at the head. Static dictionaries map actor numbers
 * and view IDs to cars, and actor numbers to synced car definitions and nicknames. The later
 * methods handle flash materials and paint colours.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using ExitGames.Client.Photon.LoadBalancing;
using System.IO;
using DarkTonic.MasterAudio;

public partial class Car : MonoBehaviour
{
    //RECEIVING NETWORK STUFF
    public void ReceiveTransform(NetworkSyncPacket data)
    {
        // A packet whose sender time is not newer than the last accepted one is ignored, which
        // keeps the queue in time order and also drops exact duplicates.
        if (m_lastTransformReceivedTime >= data.m_visualTime) //out of order set sync packets
        {
            return;
        }

        // A packet newer than a pending hide time cancels that hide by resetting it to -1. The
        // re-enable check below and the hide check in UpdateNetworkVisual then treat the car as
        // visible.
        if(data.m_visualTime > m_unregisterVisualTime) //not sure if this can happen for robustness sake clear it
        {
            m_unregisterVisualTime = -1f;
        }

        if (!gameObject.activeSelf && !IsDead) //we should be visible again because we are not dead!
        {
            gameObject.SetActive(true);
        }

        // Coming back from an ROI hide resets the interpolation counters. Because
        // m_transformsReceived becomes 0, this packet takes the snap-to-position path below.
        // UpdateNetworkVisual then waits for a second packet before interpolating again.
        if (m_disabledForROI && data.m_visualTime > m_unregisterVisualTime)
        {
            if(m_chassisNode != null)
                m_chassisNode.gameObject.SetActive(true);
            if(m_networkPacketQueue.Count != 0) //Honestly, something shouldn't be in the queue at this point or shouldn't be calling updates
            {
                Debug.LogWarning("Disabled yet there's stuff in my queue...!");
                m_networkPacketQueue.Clear();
            }

            m_timeWithoutInterpolation = 0f; //lets not skip this packet
            m_networkTimeAheadWeHave = 0f; 
            m_networkBehind = 0f;
            m_transformsReceived = 0; //we will be waiting till we get a packet, we are not fully enabled yet
            m_disabledForROI = false;

            m_bullbar.gameObject.SetActive(true);
        }

        // Only remote cars take their leaderboard position from packets. The label is refreshed
        // only when the value actually changes.
        if(this != LocalPlayerCar && data.m_lbPosition != LeaderboardPosition)
        {
            LeaderboardPosition = data.m_lbPosition;
            Game.Instance.UICarLabels.UpdateLeaderboardPosition(this, LeaderboardPosition);
        }

        //network health
        if(m_debugHealth)
            data.m_health = (byte)m_debugHealthValue;

        // The damage visual is refreshed at once for the first packet, in debug mode, or when the
        // new health is above the current health. In every other case no immediate refresh is made
        // here.
        if (m_networkDesiredHealth != data.m_health)
        {
            m_networkDesiredHealth = data.m_health;
            if (m_debugHealth || m_transformsReceived == 0 || m_networkDesiredHealth > m_networkCurrentHealth) //if our health is lower then it currently is
            {
                UpdateDamageVisual();
            }
        }

        // Local cars, and syncs dropped for debugging, still count the packet, so later packets no
        // longer take the first-packet path. Their transform is not queued.
        if (m_isLocal || m_debugDropSyncs) //if we are the local one, why do it again!
        {
            m_transformsReceived += 1;
            return;
        }

        // Keeps the sender's absolute time before m_visualTime is rewritten below. It is stored at
        // the end as m_lastTransformReceivedTime.
        var gameTime = data.m_visualTime;

        // m_baseTime keeps the absolute sender time, and m_visualTime becomes the gap since the
        // previous packet, which is the interpolation duration in UpdateNetworkVisual. Example:
        // previous 10.0, this packet 10.1, so the car moves between the two over 0.1 s of local
        // time.
        data.m_baseTime = data.m_visualTime;
        data.m_visualTime -= m_lastTransformReceivedTime;
        // SendTransform divides velocity and turn rate by their maxima, so multiplying restores
        // absolute values. Example: 0.5 with m_maxVelocity 40 gives 20.
        data.m_velocity *= this.PropSpeed.m_maxVelocity;
        data.m_turnRate *= this.PropSteering.m_maxTurn;

        // The first packet has no earlier point to interpolate from, so the car is placed directly
        // and the packet becomes the interpolation start.
        if (m_transformsReceived == 0) //this is the first time we have recieved transform, we can set our stuff up from this instead of using what is already there (we might have just arrived from the server)
        {
            m_currentInterpolatorStart = data;
            transform.position = data.m_position; //just be there
            transform.rotation = data.m_rotation;
            m_networkCurrentLerpTime = 0.0f;
        } else
        {
            float posDelta = Vector3.Distance(data.m_position, transform.position);

            // If the gap is larger than m_teleportDistance, the car snaps and the queue is
            // dropped, so it does not sweep visibly across the gap from stale queued points.
            if (posDelta > m_propNetworking.m_teleportDistance) //it's just far too long
            {
                m_currentInterpolatorStart = data;
                transform.position = data.m_position;
                transform.rotation = data.m_rotation;
                m_networkCurrentLerpTime = 0.0f;
                m_networkPacketQueue.Clear();
            }
            else //just queue this packet
            {
                // m_timeWithoutInterpolation grows in UpdateNetworkVisual while the queue is
                // empty.
                if (m_timeWithoutInterpolation > 0f)
                {
                    // A starvation longer than m_maxPacketloss flags the packet.
                    // UpdateNetworkVisual then turns from m_packetLossStartRotation at a capped
                    // rate instead of slerping. Subtracting the starved time shortens the
                    // duration. Example: a gap of 0.5 with 0.3 starved gives 0.2.
                    if (m_timeWithoutInterpolation > m_propNetworking.m_maxPacketloss)
                    {
                        data.m_wasPacketLoss = true;
                        m_packetLossStartRotation = transform.rotation;
                        data.m_visualTime -= m_timeWithoutInterpolation; //make it look like we spent that time interpolating,
                                                                         //this is because otherwise transform.position != data.m_position at the end of packet loss
                                                                         //(remember, if we are doing packet loss we arent using info anywhere else)
                    }
                    m_timeWithoutInterpolation = 0f; //this one can be interpolated regardless to make movement smooth
                }
                m_networkPacketQueue.Enqueue(data);
            }
        }

        m_transformsReceived += 1;
        // Stored as absolute sender time, both for the ordering check at the top and for the next
        // packet's duration.
        m_lastTransformReceivedTime = gameTime;
        // The debug dump writes one '*'-prefixed CSV line per packet: position, Euler rotation,
        // sender time, then local time. It flushes every line so the file stays complete if the
        // game stops.
        if(m_debugNetworkInfo)
        {
            EnsureNetworkTR();
            m_networkDebugTR.WriteLine(String.Format("*{0},{1},{2},{3},{4},{5},{6},{7}",
                data.m_position.x.ToString("F4"),
                data.m_position.y.ToString("F4"),
                data.m_position.z.ToString("F4"),
                data.m_rotation.eulerAngles.x.ToString("F4"),
                data.m_rotation.eulerAngles.y.ToString("F4"),
                data.m_rotation.eulerAngles.z.ToString("F4"),
                m_lastTransformReceivedTime.ToString("F4"),
                Time.time.ToString("F4")
                ));
            m_networkDebugTR.Flush();
        }
    }

    /// <summary>
    /// This is the shop kinematic state last applied from a packet. SendTransform also sends it as
    /// a byte.
    /// </summary>
    public KinematicState NetworkShopState
    {
        get { return m_networkShopAction; }
    }

    /// <summary>
    /// Runs each frame for a networked car. It advances interpolation toward the packet at the head
    /// of the queue, applies that packet's state transitions, and dequeues the packet once its
    /// duration has played out.
    /// </summary>
    public void UpdateNetworkVisual()
    {
        // In the death scene the car is forced to full scale with no shop state, and the rest of
        // the method is skipped.
        if(ForDeathScene)
        {
            SetScale(Vector3.one);
            m_networkShopAction = KinematicState.None;
        }

        // At least two packets are needed: the first becomes the interpolation start and later
        // ones are queued as targets.
        if (m_transformsReceived < 2 || ForDeathScene)
        {
            return;
        }

        // After more than 1.5 s without queued packets, a car that is not ROI-hidden sends a
        // reliable ROIPoll with its view ID every 1.5 s. DeregisterForROI zeroes the countdown, so
        // the next starved frame polls at once.
        if(!IsDisabledForROI && m_timeWithoutInterpolation > 1.5f) //no packets lately, poll the network car for info
        {
            m_timeTillROIPoll -= Time.deltaTime;
            if(m_timeTillROIPoll <= 0f)
            {
                m_timeTillROIPoll = 1.5f;
                PhotonNetwork.RaiseEvent((byte)PhotonEventID.ROIPoll, m_networkViewID, true, RaiseEventOptions.Default);
            }
        }

        //wheel
        m_wheelRotationFront += m_velocity * Time.deltaTime * PropSpeed.m_wheelTurnRate;
        m_wheelRotationBack += m_velocity * Time.deltaTime * PropSpeed.m_wheelTurnRate;

        // The velocity before this frame's change is kept so m_changeInVelocity can be worked out
        // at the end.
        var lastVel = m_velocity;

        // The head packet is peeked, not removed, until its whole duration has elapsed.
        if (m_networkPacketQueue.Count > 0)
        {
            var curData = m_networkPacketQueue.Peek();
            m_lastNetworkWeaponFirePos = curData.m_position;
            m_networkDesiredHealth = curData.m_health;
            m_healing = curData.m_healing;

            if (m_networkCurrentHealth < m_networkDesiredHealth)
            {
                UpdateDamageVisual();
            }

            var targetShopState = (KinematicState)curData.m_shopLaunchState;
            // Boost and shield are mirrored only for remote cars. A shield is shown only while the
            // car is in no shop state; in any shop state, or when the flag is off, it is removed.
            if (!IsLocal)
            {
                if (curData.m_boosting && !IsBoosting)
                {
                    StartBoostTest(true);
                }
                else if (!curData.m_boosting && IsBoosting)
                {
                    StopBoosting();
                }

                if (curData.m_shield && curData.m_shopLaunchState == (int)KinematicState.None && m_shieldInstance == null)
                {
                    DeployShield(30f); //Should be the same as the max time locally, so close enough
                }
                if(!curData.m_shield || curData.m_shopLaunchState != (int)KinematicState.None)
                {
                    if(m_shieldInstance != null) //because we are doing it in our own update check, also do it here too so we dont have a one frame bounce
                    {
                        DestroyShield();
                    }
                }
            }
            // The checks below compare the previous state in m_networkShopAction with the packet's
            // target state before it is overwritten. Each transition is therefore seen on the
            // first frame that peeks a packet carrying the new state.
            if(m_networkShopAction == KinematicState.None)
            {
                if (targetShopState == KinematicState.Waiting || targetShopState == KinematicState.MoveToLaunch)
                {//don't mess with these they are done locally
                    // Clearing the hold state lets the MoveToLaunch case below decide again
                    // whether this car is Shown or Hidden for the new launch.
                    m_shopHoldState = ShopHoldState.None;//VITAL
                }
            }

            // The land effect is only flagged here. It plays when this packet's interpolation
            // finishes, at the landed position.
            if(m_networkShopAction == KinematicState.Falling && targetShopState == KinematicState.None)
            {
                //act as though they had just had the decal animation play
                m_playShopLandEffect = true;
            }

            // Opening the door relies on m_nearestShop having been found in an earlier frame, and
            // it is skipped if none was found.
            if(m_networkShopAction == KinematicState.Waiting && targetShopState == KinematicState.MoveToLaunch)
            {//if I am not in the shop specifically I want to spawn in their door as they wait, otherwise dont
                if(LocalPlayerCar != null && !LocalPlayerCar.InShop)
                {
                    if (m_nearestShop != null)
                    {
                        m_nearestShop.OpenSideDoor();
                    }
                }
            }

            // While rotating and shown, the shop's spin follows this car's yaw.
            if(m_networkShopAction == KinematicState.Rotate && m_nearestShop != null && m_shopHoldState == ShopHoldState.Shown)
            {
                m_nearestShop.SetNetworkSpin(transform.rotation.eulerAngles.y);
            }

            // Leaving MoveToLaunch for Rotate while shown plays the fire effect and closes the
            // door straight away.
            if (m_networkShopAction == KinematicState.MoveToLaunch && targetShopState == KinematicState.Rotate && m_shopHoldState == ShopHoldState.Shown)
            {
                Game.Instance.TryPooledInstantiateSelfReturn(m_propEffects.m_shopFireEffect, null, transform.position, m_propEffects.m_shopFireEffect.rotation);
                if (m_nearestShop != null)
                {
                    m_nearestShop.CloseSideDoor();//shouldn't wait as long as the local version...
                }
            }

            m_networkShopAction = targetShopState;

            // This is the fraction of the head packet's duration played so far. It is capped at 1
            // so the car holds at the target while catch-up time keeps counting. Example: 0.05 s
            // into a 0.1 s packet gives 0.5.
            var networkLerp = Mathf.Min(1f,m_networkCurrentLerpTime / curData.m_visualTime);

            transform.position = Vector3.Lerp(m_currentInterpolatorStart.m_position, curData.m_position, networkLerp);

            //update ROI visual state position
            Game.Instance.UINearbyPlayers.RefreshCarPosition(this, transform.position);

            if(m_networkShopAction == KinematicState.Launching && m_nearestShop != null && m_shopHoldState == ShopHoldState.Shown)
            {
                m_nearestShop.SetNetworkHeight(transform.position);
            }

            // The nearest shop is dropped when the car leaves every shop state. It is looked up
            // only once, on the first frame in any shop state, and kept after that.
            if (m_networkShopAction == KinematicState.None)
                m_nearestShop = null;
            else if (m_nearestShop == null)
                m_nearestShop = Game.Instance.FindNearestShop(transform.position);

            switch(m_networkShopAction)
            {
                case KinematicState.None:
                    SetScale(Vector3.one);
                    break;
                case KinematicState.Rotate:
                    goto case KinematicState.MoveToLaunch;
                case KinematicState.MoveToLaunch:
                    // On the first frame of MoveToLaunch or Rotate, the car is Hidden if the local
                    // player is in a shop or the shop's LastNetworkLaunch is non-zero. Otherwise
                    // it is Shown, and setting LastNetworkLaunch to 3 makes other cars launching
                    // from that shop hidden.
                    switch(m_shopHoldState)
                    {
                        case ShopHoldState.None:
                            if(LocalPlayerCar.InShop || m_nearestShop.LastNetworkLaunch != 0f)
                            {
                                m_shopHoldState = ShopHoldState.Hidden;
                            } else
                            {
                                m_shopHoldState = ShopHoldState.Shown;
                                m_nearestShop.LastNetworkLaunch = 3f; //Can't let you disappear mid game
                            }
                            break;
                    }
                    
                    switch(m_shopHoldState)
                    {
                        case ShopHoldState.Hidden:
                            SetScale(Vector3.zero);
                            break;
                        default:
                            SetScale(Vector3.one);
                            break;
                    }
                    break;
                // Launching keeps whatever Shown or Hidden decision was made during MoveToLaunch
                // or Rotate.
                case KinematicState.Launching:
                    switch (m_shopHoldState)
                    {
                        case ShopHoldState.Hidden:
                            SetScale(Vector3.zero);
                            break;
                        default:
                            SetScale(Vector3.one);
                            break;
                    }
                    break;
                // Moving and Waiting both hide the car by scaling it to zero.
                case KinematicState.Moving: goto case KinematicState.Waiting;
                case KinematicState.Waiting:
                    SetScale(Vector3.zero);
                    break;
                case KinematicState.Falling:
                    // Falling scales by a curve of height over m_fireUpDistance. Example: y 20
                    // with a distance of 40 evaluates the curve at 0.5.
                    SetScale(Vector3.one * m_propVisual.m_heightToShadowCurve.Evaluate(transform.position.y / m_propVisual.m_fireUpDistance));
                    break;
            }
            
            if (!curData.m_wasPacketLoss)
            {
                transform.rotation = Quaternion.Slerp(m_currentInterpolatorStart.m_rotation, curData.m_rotation, networkLerp);
            }
            else
            {
                // During packet-loss recovery, rotation turns at most m_packetLossTurnSpeed
                // degrees per second toward the target, starting from the rotation held when the
                // loss was detected.
                m_packetLossStartRotation = Quaternion.RotateTowards(m_packetLossStartRotation, curData.m_rotation, m_propNetworking.m_packetLossTurnSpeed * Time.deltaTime);
                transform.rotation = m_packetLossStartRotation;
            }
            
            m_currentTurnRate = Mathf.Lerp(m_currentInterpolatorStart.m_turnRate, curData.m_turnRate, networkLerp);

            ChangeVelocity(Mathf.Lerp(m_currentInterpolatorStart.m_velocity, curData.m_velocity, networkLerp));
            
            m_networkCurrentLerpTime += Time.deltaTime;

            // m_networkBehind is how many seconds the displayed moment trails the server clock.
            // m_networkTimeAheadWeHave is how much sender time is buffered beyond what is shown.
            // Example: last received 12.0 while showing 11.7 gives 0.3.
            m_networkBehind = (PhotonNetwork.ServerTimestamp/1000f) - Mathf.Lerp(m_currentInterpolatorStart.m_time, curData.m_time, networkLerp);
            m_networkTimeAheadWeHave = m_lastTransformReceivedTime - Mathf.Lerp(m_currentInterpolatorStart.m_baseTime, curData.m_baseTime, networkLerp);
            
            if(curData.m_honking)
            {
                StartHonk();
            } else
            {
                EndHonk();
            }
            #region catchup speed
            // With more buffered than m_catchupBuffer while behind the server, lerp time runs
            // faster. Example: m_catchupSpeed 0.5 advances it by 1.5 times deltaTime.
            if (m_networkTimeAheadWeHave > m_propNetworking.m_catchupBuffer && m_networkBehind > 0f)
            {
                m_networkCurrentLerpTime += (Time.deltaTime * m_propNetworking.m_catchupSpeed);
            }
            #endregion

            // When the packet's duration has elapsed, the surplus carries into the next packet
            // instead of being discarded. Example: lerp time 0.115 against a 0.1 duration starts
            // the next packet at 0.015.
            if (m_networkCurrentLerpTime >= curData.m_visualTime)
            {
                if (m_playShopLandEffect)
                {
                    Game.Instance.TryPooledInstantiateSelfReturn(m_propEffects.m_shopLandEffect, null, transform.position, m_propEffects.m_shopLandEffect.rotation);
                    m_playShopLandEffect = false;
                }

                m_networkCurrentLerpTime -= curData.m_visualTime;

                m_currentInterpolatorStart = m_networkPacketQueue.Dequeue();

                // Once playback reaches a packet at or before the pending hide time and nothing
                // else is queued, the deferred ROI hide from DeregisterForROI takes effect.
                if(m_currentInterpolatorStart.m_baseTime <= m_unregisterVisualTime && m_networkPacketQueue.Count == 0)
                {
                    VisualDeactivateROI(); //is this where we have finished disabling everything?
                }

                if(m_currentInterpolatorStart.m_skids)
                {
                    AddSkidReason(SkidReason.Network, CarWheel.IndexFlags.Back);
                } else
                {
                    RemoveSkidReason(SkidReason.Network);
                }
            }
            
        }
        else
        {
            // Starved time feeds both the ROI poll above and the packet-loss handling in
            // ReceiveTransform.
            m_timeWithoutInterpolation += Time.deltaTime;
        }
        // A frame with zero deltaTime divides by one sixtieth of a second instead, so no division
        // by zero occurs.
        if (Time.deltaTime == 0)
            m_changeInVelocity = (m_velocity - lastVel) / 0.016666666666666666f;
        else
            m_changeInVelocity = (m_velocity - lastVel) / Time.deltaTime;

        UpdateAngularVelocity();
    }

    public void SendTransform()
    {
        var data = new NetworkSyncPacket();

        // On a Drive mission the local player's progress grows by distance times 0.97 over 200 per
        // send. Example: 10 units adds 0.0485. The first send is skipped because
        // m_lastSentPosition has not been set yet.
        if(this == LocalPlayerCar && !m_firstForDistance && Bootstrap.Instance.MissionManager.CurrentMission != null && Bootstrap.Instance.MissionManager.CurrentMission.Key == "Drive")
        {
            Bootstrap.Instance.MissionManager.AssumedExtraProgress += (Vector3.Distance(transform.position,m_lastSentPosition) * 0.97f) /200f;    
        }
        m_lastSentPosition = transform.position;
        m_firstForDistance = false;

        data.m_position.x = transform.position.x;
        data.m_position.y = transform.position.y;
        data.m_position.z = transform.position.z;
        data.m_rotation.x = transform.rotation.x;
        data.m_rotation.y = transform.rotation.y;
        data.m_rotation.z = transform.rotation.z;
        data.m_rotation.w = transform.rotation.w;
        // Receivers only compare and subtract these sender-local times, so only differences on the
        // sender's own clock matter. m_time converts the server timestamp from milliseconds to
        // seconds.
        data.m_visualTime = Time.realtimeSinceStartup;
        data.m_time = PhotonNetwork.ServerTimestamp / 1000f;
        data.m_skids = IsSkidding;
        // Velocity and turn rate are sent as fractions of their maxima, and ReceiveTransform
        // multiplies them back.
        data.m_velocity = m_velocity / PropSpeed.m_maxVelocity;
        data.m_turnRate = m_currentTurnRate / PropSteering.m_maxTurn;
        data.m_honking = IsHonking;
        data.m_shopLaunchState = (byte)m_networkShopAction;
        RaiseEventOptions ops = new RaiseEventOptions();
        // Car sets are sequenced on channel 1, apart from other events. The send below is
        // unreliable, and older packets are discarded by the receiver's time check.
        ops.SequenceChannel = 1; //use the socond channel for car sets

        if(m_isAI)
        {
            // AI cars add their view ID so the packet can be matched to the AI car.
            data.m_AI_ID = (uint)m_networkViewID;
        }

        PhotonNetwork.RaiseEvent((byte)PhotonEventID.SetPosition, data, false, ops);
        if (m_debugNetworkInfo)
        {
            EnsureNetworkTR();
            m_networkDebugTR.WriteLine(String.Format("*{0},{1},{2},{3},{4},{5},{6}",
                transform.position.x.ToString("F4"),
                transform.position.y.ToString("F4"),
                transform.position.z.ToString("F4"),
                transform.rotation.eulerAngles.x.ToString("F4"),
                transform.rotation.eulerAngles.y.ToString("F4"),
                transform.rotation.eulerAngles.z.ToString("F4"),
                ((float)PhotonNetwork.ServerTimestamp).ToString("F4")
                ));
            m_networkDebugTR.Flush();
        }
    }

    public bool IsNetworked
    {
        get
        {
            return m_isNetworked;
        }
    }

    /// <summary>
    /// The upgrade count is stored and the spawn stage is marked queued, so the upgrades can be
    /// created once the networked car is built.
    /// </summary>
    public void QueueUpgrades(int val) //when we do show damage the upgades arent there cause network car isnt built, so lets save them
    {
        m_upgradesToCreate = val;
        m_upgradeWaitInstatiateNetwork = (int)SpawnStage.QueuedInstantiate;
    }

    public int NetworkHealth
    {
        get
        {
            return this.m_networkCurrentHealth;
        }
    }

    /// <summary>
    /// Clears only the synced car definitions. Cars and nicknames stay registered.
    /// </summary>
    public static void ClearActorSync() //clear network sync
    {
        m_networkActorDefinitions.Clear();
    }

    /// <summary>
    /// Clears the local, actor and view car maps but does not destroy any car objects.
    /// </summary>
    public static void ClearAllCars()
    {
        m_localCars.Clear();
        m_networkActorCars.Clear();
        m_networkViewCars.Clear();
    }

    /// <summary>
    /// Dictionary.Add throws ArgumentException if the actor or view ID is already registered, so
    /// each car must be registered once. removeCollision makes the rigidbody kinematic, and
    /// registerActor false adds the car by view ID only.
    /// </summary>
    public void RegisterAsNetworkCar(int actorNr, int viewID, bool removeCollision, bool registerActor)
    {
        if(removeCollision) //turn off the rigidbody
        {
            GetComponent<Rigidbody>().isKinematic = true;
        }

        if (registerActor)
        {
            m_networkActorCars.Add(actorNr, this);
        }
        m_networkViewCars.Add(viewID, this);
        m_isNetworked = true;
        m_networkActorID = actorNr;
        m_networkViewID = viewID;
    }

    /// <summary>
    /// Inserts or replaces the nickname. If a car for this actor already exists, its label and
    /// leaderboard entry are refreshed.
    /// </summary>
    public static void AddNickname(int actorID, string nickname)
    {
        if (m_registeredNicknames.ContainsKey(actorID))
        {
            m_registeredNicknames[actorID] = nickname;
        }
        else
        {
            m_registeredNicknames.Add(actorID, nickname);
        }

        if (GetByActorNr(actorID) != null)
        {
            Game.Instance.UICarLabels.UpdateNickname(GetByActorNr(actorID), nickname);//update the old caches
            Game.Instance.UILeaderboardManager.UpdateCar(GetByActorNr(actorID));
        }
    }

    /// <summary>
    /// Property updates without a MakeModel key are ignored. Otherwise the actor's definition is
    /// replaced, the leaderboard is refreshed when Live is present, and a car whose body is loaded
    /// gets the new look applied at once.
    /// </summary>
    public static void ReceivePropsSync(int actorID,Hashtable hashTable)
    {
        if(!hashTable.ContainsKey("MakeModel"))
        {
            return;
        }

        if(!m_networkActorDefinitions.ContainsKey(actorID))
        {
            m_networkActorDefinitions.Add(actorID, new CarInstanceDefinition(hashTable));
        } else
        {
            m_networkActorDefinitions[actorID] = new CarInstanceDefinition(hashTable);
        }
        var carObj = GetByActorNr(actorID);
        if (hashTable.ContainsKey("Live") && Game.Instance != null && Game.Instance.UILeaderboardManager != null && carObj != null)
        {
            Game.Instance.UILeaderboardManager.UpdateCar(carObj);
        }

        if (carObj != null && carObj.m_bodyLoaded)
        {
            carObj.UpdateFromGarageInfo(m_networkActorDefinitions[actorID]);
            carObj.ApplyPaintAndDecal();
        }
    }

    public static bool HaveDefinitionSync(int actorID)
    {
        return m_networkActorDefinitions.ContainsKey(actorID);
    }

    /// <summary>
    /// Returns null when the actor has no synced definition.
    /// </summary>
    public static CarInstanceDefinition GetDefinitionSync(int actorID)
    {
        if(!m_networkActorDefinitions.ContainsKey(actorID))
        {
            return null;
        }
        return m_networkActorDefinitions[actorID];
    }

    /// <summary>
    /// The damage visual updates only when the desired health is above the current health.
    /// </summary>
    public void SetDesiredHealth(byte health)
    {
        m_networkDesiredHealth = health;

        if (m_networkCurrentHealth < m_networkDesiredHealth) //if our health is lower then it currently is
        {
            UpdateDamageVisual();
        }
    }

    /// <summary>
    /// A dead car still sends one more round: m_dead forces an ROI pulse, then m_sentDead stops any
    /// further sends.
    /// </summary>
    public void TrySendNetwork()
    {
        if(!m_isNetworked || !gameObject.activeSelf || !m_meshesLoaded || (m_dead && m_sentDead))
        {
            return;
        }

        // After a send, the sync interval is added until the timer is no longer negative. Example:
        // -0.25 with a 0.1 interval becomes 0.05, so a long frame does not cause a burst of sends.
        if(MathExtensions.TimerTowardsZeroLazyRepeat(ref m_nextSyncSend))
        {
            SendTransform();
            while(m_nextSyncSend < 0)
            {
                m_nextSyncSend += m_propNetworking.m_syncFrequency;
            }
        }

        //i don't think the X and Y are correct but appearantly the important thing is they are consistent with each other
        int X = Mathf.Clamp((int)((transform.position.x - Game.Instance.m_ROIOffset.x) / Game.Instance.m_ROISize), 0, (int)(Game.Instance.m_ROICount.x - 1));
        // Each axis is clamped to the ROI grid and packed into a short, with X in the high byte
        // and Y in the low byte. Only 8 bits of each are kept. Example: X 3, Y 5 gives 0x0305.
        int Y = Mathf.Clamp((int)((transform.position.z - Game.Instance.m_ROIOffset.z) / Game.Instance.m_ROISize), 0, (int)(Game.Instance.m_ROICount.y - 1));
        short currentROI = (short)(((X & 0xff) << 8) | (Y & 0xff));

        // The pulse is sent reliably when the cell changes, when the pulse timer fires, or while
        // dead. It carries the view ID, the cell, the indices of smashables hit since the last
        // pulse, and ROI tracking data, and then the smashed list is emptied.
        if(currentROI != m_lastSentROI || MathExtensions.TimerTowardsZeroLazyRepeat(ref m_nextROIPulseSend) || m_dead) //inform of ROI, and smashed Smashables
        {
            PhotonNetwork.RaiseEvent((byte)PhotonEventID.ROIPulse, new object[] {m_networkViewID, currentROI, m_smashablesSmashed.ToArray(),GetAndSaveROIPulseTracking() }, true, RaiseEventOptions.Default);
            m_lastSentROI = currentROI;
            m_smashablesSmashed.Clear();
            m_nextROIPulseSend = m_propNetworking.m_ROIPulseSendFrequency;
        }

        if(m_dead)
        {
            m_sentDead = true;
        }
    }

    /// <summary>
    /// The nickname is chosen in order: the object name when there is no Bootstrap, the player's
    /// own nickname for the local car, a registered nickname for non-AI actors, and otherwise
    /// m_nickname.
    /// </summary>
    public string Nickname
    {
        get
        {
            if(Bootstrap.Instance == null)
            {
                return this.name;
            }

            if(this == LocalPlayerCar)
            {
                return Bootstrap.Instance.PlayfabManager.Nickname;
            }

            if (!m_isAI && m_registeredNicknames.ContainsKey(m_networkActorID))
            {
                return m_registeredNicknames[m_networkActorID];
            }
            
            if(m_nickname != string.Empty)
            {
                //for non-networked games from the nickname registry
                return m_nickname;
            }

            return this.m_nickname;
        }
    }

    public static int NetworkCarCount
    {
        get
        {
            return m_networkViewCars.Count;
        }
    }

    public Vector2 GetROISquare()
    {
        return Game.Instance.PositionToROI(this.transform.position);
    }

    /// <summary>
    /// A serverTime of -1 means the time is unknown. With an empty queue the car hides now;
    /// otherwise it hides once playback reaches the newest received packet.
    /// </summary>
    public void DeregisterForROI(float serverTime)
    {
        m_timeTillROIPoll = 0f;
        if (serverTime == -1) //not sure, just do there and now if nothing in queue
        {
            if(m_networkPacketQueue.Count == 0)
            {
                VisualDeactivateROI();
            } else
            {
                m_unregisterVisualTime = m_lastTransformReceivedTime;
            }
        }
        else
        {
            //if there's no update since we recieved that time, or we have already had an update impending that was after this we can ignore
            if (m_lastTransformReceivedTime > serverTime || m_unregisterVisualTime > serverTime)
            {   
                return;
            }

            //No queued packets, just hide at the earlier time,
            if(m_networkPacketQueue.Count == 0)
            {
                VisualDeactivateROI();
            }

            //very few packets queueud, the packet queue will catch up.
            //We don't set the score to ifinity to prevent future spurious updates
            m_unregisterVisualTime = serverTime;
        }
    }

    public bool IsDisabledForROI
    {
        get
        {
            return m_disabledForROI;
        }
    }

    /// <summary>
    /// Hides the visuals and UI entries and sets m_disabledForROI. ReceiveTransform checks that
    /// flag to restore the chassis and bullbar when packets resume.
    /// </summary>
    public void VisualDeactivateROI()
    {
        if (m_chassisNode != null)
            m_chassisNode.gameObject.SetActive(false);
        DestroyShield();
        m_bullbar.gameObject.SetActive(false);
        TargetRing.Hide();
        Game.Instance.UICarLabels.RemoveLabel(this);
        m_disabledForROI = true;
        Game.Instance.UINearbyPlayers.RemoveCar(this);
        if(IsBoosting)
        {
            StopBoosting();
        }
    }

    /// <summary>
    /// Returns the first non-local car in the view map's enumeration order, which Dictionary does
    /// not define, or null if there is none.
    /// </summary>
    public static Car FirstOtherNetworkCar
    {
        get
        {
            foreach (var pair in m_networkViewCars)
            {
                if(pair.Value == m_localPlayerCar)
                {
                    continue;
                } else
                {
                    return pair.Value;
                }
            }
            return null;
        }
    }

    public static Car GetByActorNr(int actorNr)
    {
        if (!m_networkActorCars.ContainsKey(actorNr))
        {
            return null;
        }
        return m_networkActorCars[actorNr];
    }

    public static Car GetByViewID(int viewID)
    {
        Car car = null;
        m_networkViewCars.TryGetValue(viewID, out car);
        return car;
    }

    /// <summary>
    /// Removes the player by actor and view ID. AI cars owned by the actor are collected first and
    /// destroyed after the loop, because removing items during a Dictionary enumeration throws.
    /// Those AI cars are not removed from m_networkViewCars here.
    /// </summary>
    public static void RemoveNetworkPlayer(int actorNr, bool destroyObject = true)
    {
        Car car = null;
        if(!m_networkActorCars.TryGetValue(actorNr, out car))
        {
            return;
        }
        m_networkActorCars.Remove(actorNr);

        if (m_networkViewCars.ContainsKey(car.NetworkViewID))
        {
            m_networkViewCars.Remove(car.NetworkViewID);
        }

        //remove AIs that were in the game under this game too
        List<Car> carsToRemove = new List<Car>();
        foreach(var aCar in m_networkViewCars)
        {
            if(aCar.Value.IsAI && aCar.Value.NetworkActorID == actorNr)
            {
                carsToRemove.Add(aCar.Value);
            }
            if(aCar.Value.NetworkActorID == actorNr && m_carViewToActorMapping.ContainsKey(aCar.Value.NetworkViewID))
            {
                m_carViewToActorMapping.Remove(aCar.Value.NetworkViewID);
            }
        }
        foreach(var aCarToRemove in carsToRemove)
        {
            GameObject.Destroy(aCarToRemove.gameObject);
        }

        if (destroyObject)
        {
            GameObject.Destroy(car.gameObject);
        }
    }

    public int NetworkActorID
    {
        get
        {
            return m_networkActorID;
        }
    }

    public int NetworkViewID
    {
        get
        {
            return m_networkViewID;
        }
        set
        {
            m_networkViewID = value;
        }
    }

    public void SmashedSmashableNetwork(short index)
    {
        m_smashablesSmashed.Add(index);
    }

    /// <summary>
    /// The debug file is created lazily on the desktop, named "My" for the local car or "Other" for
    /// a remote one, with a timestamp.
    /// </summary>
    private void EnsureNetworkTR()
    {
        if (m_networkDebugTR == null)
        {
            string desc = "My";
            if(!m_isLocal)
            {
                desc = "Other";
            }
            string path = Environment.GetFolderPath(System.Environment.SpecialFolder.Desktop) + "/" + desc + "NetworkDump-" + System.DateTime.Now.ToString("yy-MM-dd-HH-mm-ss") + ".txt";
            m_networkDebugTR = File.CreateText(path);
        }
    }

    public void FlashWhite(float time)
    {
        if(!m_bodyLoaded)
        {
            return;
        }
        // While the override timer is still running, a new flash is ignored.
        if(m_returnToDefaultMaterialTimer > 0) //dont overide ourselves while we are dead and using the death material 
        {
            return;
        }
        SetOverrideMaterial(m_whiteMaterial);
        m_returnToDefaultMaterialTimer = time;
    }

    public void FlashRed(float time)
    {
        if (!m_bodyLoaded)
        {
            return;
        }
        if (m_returnToDefaultMaterialTimer > 0) //dont overide ourselves while we are dead and using the death material 
        {
            return;
        }
        SetOverrideMaterial(m_redMaterial);
        m_returnToDefaultMaterialTimer = time;
    }

    public void UpdateMaterials()
    {
        // When the flash timer runs out, the backed-up body materials are restored.
        if (MathExtensions.TimerTowardsZeroLazy(ref m_returnToDefaultMaterialTimer))
        {
            SetOverrideMaterial(null);
        }
    }

    public void SetOverrideMaterial(Material material)
    {
        Material allOtherMeshMaterial = m_carTexturesMaterial;
        if (m_backupMaterials == null)
        {
            // The body's original materials are captured on the first call, before any override,
            // and are what null later restores.
            m_backupMaterials = GetBodyMeshMeshObject().GetComponent<MeshRenderer>().sharedMaterials;//fast init to get that length
        }
        
        if (material != null)
        {
            // The override is copied into one slot per original body material, so every submesh
            // uses it. Axles and wheels get the override, or m_carTexturesMaterial when restoring.
            allOtherMeshMaterial = material;

            Material[] overrideMaterials = new Material[m_backupMaterials.Length];
            for (int i = 0; i < overrideMaterials.Length; i++)
            {
                overrideMaterials[i] = material;
            }

            GetBodyMeshMeshObject().GetComponent<MeshRenderer>().sharedMaterials = overrideMaterials; //also set body to a copy of the override material
        }
        else
        {
            GetBodyMeshMeshObject().GetComponent<MeshRenderer>().sharedMaterials = m_backupMaterials;
        } 

        m_axles[0].GetComponent<MeshRenderer>().sharedMaterial = allOtherMeshMaterial;
        m_axles[1].GetComponent<MeshRenderer>().sharedMaterial = allOtherMeshMaterial;
        for (CarWheel.Index i = CarWheel.Index.First; i < CarWheel.Index.Max; ++i)
        {
            GetWheel(i).Node.transform.GetComponent<MeshRenderer>().sharedMaterial = allOtherMeshMaterial;
        }
    }

    /// <summary>
    /// Marks the paint as applied after the decal and BRDF colour are set. HasAppliedPaint reports
    /// this flag.
    /// </summary>
    public void ApplyPaintAndDecal()
    {
        SetDecal(m_carDefinition.m_decal);
        ApplyBRDF();

        m_appliedPaint = true;
    }

    public Color GetTopLBColor()
    {
        // If the car has no definition of its own, the one synced for its actor is used. A colour
        // of -1 means unpainted.
        CarInstanceDefinition appliedDefinition = m_carDefinition;
        if(appliedDefinition == null)
        {
            appliedDefinition = GetDefinitionSync(NetworkActorID);
        }

        // Gradient paints use their second backing colour for the top. Other paints, and the
        // unpainted case, use the bottom colour.
        if (appliedDefinition.m_color != -1 && m_propVisual.m_paintInfo[appliedDefinition.m_color].m_useGradient)
        {
            return m_propVisual.m_paintInfo[appliedDefinition.m_color].m_backingColor2;
        } else
        {
            return this.GetBottomBRDFColor();
        }
    }

    /// <summary>
    /// These overloads take a colour index directly, with -1 giving gray for the bottom colour or
    /// white for text.
    /// </summary>
    public Color GetBottomBRDFColor(int color)
    {
        if(color == -1)
        {
            return Color.gray;
        }
        return m_propVisual.m_paintInfo[color].m_backingColor;
    }

    public Color GetTextColor(int color)
    {
        if(color == -1)
        {
            return Color.white;
        }
        return m_propVisual.m_paintInfo[color].m_textColor;
    }

    public Color GetBottomBRDFColor()
    {
        CarInstanceDefinition appliedDefinition = m_carDefinition;
        if (appliedDefinition == null)
        {
            appliedDefinition = GetDefinitionSync(NetworkActorID);
        }

        if (appliedDefinition.m_color == -1)
        {
            return Color.gray;
        }
        return m_propVisual.m_paintInfo[appliedDefinition.m_color].m_backingColor;
    }

    public Color GetTextColor()
    {
        CarInstanceDefinition appliedDefinition = m_carDefinition;
        if (appliedDefinition == null)
        {
            appliedDefinition = GetDefinitionSync(NetworkActorID);
        }

        if (appliedDefinition.m_color == -1)
        {
            return Color.white;
        }
        return m_propVisual.m_paintInfo[appliedDefinition.m_color].m_textColor;
    }

    public bool HasAppliedPaint
    {
        get
        {
            return m_appliedPaint;
        }
    }

    #region Apply BRDF
    /// <summary>
    /// Every vertex colour is set to the bottom paint colour. UploadMeshData(false) keeps the mesh
    /// readable on the CPU.
    /// </summary>
    private void ColoriseMesh(Mesh mesh)
    {
        Color32[] newOverrideColour = new Color32[mesh.vertexCount];

        Color32 newColour = GetBottomBRDFColor();
        for (int i = 0; i < mesh.vertexCount; i++)
        {
            newOverrideColour[i] = newColour;
        }
        mesh.colors32 = newOverrideColour;
        mesh.UploadMeshData(false);
    }

    private void ApplyMaskingToMaterial(Material material)
    {
        // Materials are changed only for cars drawn in a masked UI list.
        if (ForMaskedUIList)
        {
            material.SetFloat("_Offset", -50000f);
            material.SetFloat("_Comp", 4f);
        }
    }

    #endregion
}
