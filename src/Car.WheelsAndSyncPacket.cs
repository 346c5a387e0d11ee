/*
 * Drives a car's visual presentation and packs its per-frame network state. Leading the
 * leaderboard switches the car into a monster look. The monster state also switches
 * SuspensionSettings to a separate profile, so it changes every suspension spring that
 * UpdateSuspension runs. That method turns acceleration, turning, spin, gutter contact and hit
 * effects into roll, pitch and bob spring targets, then poses the body node from the four corner
 * points those springs produce. The wheel helpers share m_wheelNodes, which EnsureWheelNodes fills
 * lazily, and m_wheelIndex, which SetWheels stores and SetWheelsMonster reuses. NetworkSyncPacket
 * writes and reads a fixed byte layout that both sides must keep in the same order.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;

using Random = UnityEngine.Random;

public partial class Car : MonoBehaviour {
    /// <summary>
    /// Spawns an equip effect parented to the part that changed, so the effect follows that part as
    /// it moves. Wheels get one instance on each of the four wheel nodes. Item groups other than
    /// the three listed spawn nothing. With no body node loaded, nothing is spawned at all.
    /// </summary>
    public void PlayEquipParticles(Transform prefab, InventoryManager.ItemGroup itemGroup) {
        if (m_bodyNode == null) {
            return;
        }

        switch (itemGroup) {
        case InventoryManager.ItemGroup.Aerials:
            Instantiate(prefab, m_aerialTopper.transform.position, prefab.rotation, m_aerialTopper.transform);
            break;
        case InventoryManager.ItemGroup.Decals:
            Instantiate(prefab, m_bodyNode.transform.position, prefab.rotation, m_bodyNode.transform);
            break;
        case InventoryManager.ItemGroup.Wheels:
            Instantiate(prefab, GetWheel(CarWheel.Index.First).Node.position, prefab.rotation, GetWheel(CarWheel.Index.First).Node);
            Instantiate(prefab, GetWheel(CarWheel.Index.FrontRight).Node.position, prefab.rotation, GetWheel(CarWheel.Index.FrontRight).Node);
            Instantiate(prefab, GetWheel(CarWheel.Index.BackLeft).Node.position, prefab.rotation, GetWheel(CarWheel.Index.BackLeft).Node);
            Instantiate(prefab, GetWheel(CarWheel.Index.BackRight).Node.position, prefab.rotation, GetWheel(CarWheel.Index.BackRight).Node);
            break;
        }
    }

    /// <summary>
    /// The car is a monster while it holds leaderboard position 1, or while the debug leader flag
    /// is set. The transition work runs only when the desired factor differs from the current one,
    /// so the scale change, bob kick, particles and the local player's message each fire once per
    /// change, not once per frame. A car put in monster mode by ForceMonster is never re-evaluated
    /// here.
    /// </summary>
    public void UpdateMonsterStatus() {
        if (m_forcedMonster) {
            return;
        }

        float desiredMonsterFactor = 0.0f;
        bool isPlayerStunRay = false;
        if (LeaderboardPosition == 1 || m_debugIsLeaderVisual) {
            if (!isPlayerStunRay) {
                desiredMonsterFactor = 1.0f;
            }
        }

        if (m_currentMonsterFactor != desiredMonsterFactor) {
            if (desiredMonsterFactor == 1.0f) {
                // Visual
                SetWheelsMonster(true);
                // m_chassisNode is scaled here, while SetWheelsMonster moves m_chassisNode up and
                // resizes the wheel nodes. Undoing the monster look therefore needs both steps, as
                // the else branch does.
                m_chassisNode.transform.localScale = m_propVisual.m_monsterScale;

                // Bob
                m_bobSpring.OverrideOnce(0.0f, PropVisual.m_monsterChangeSpringVelOn);

                // Visual
                GameObject upParticles = Game.Instance.TryPooledInstantiateSelfReturn(PropVisual.m_monsterUpParticles, transform, transform.position + PropVisual.m_monsterUpParticles.transform.localPosition, PropVisual.m_monsterUpParticles.rotation).gameObject;
                // The pooled particle is told its owning car and registered as a hit effect on
                // this car.
                upParticles.GetComponent<SelfReturnToPool>().m_car = this;
                RegisterHitEffect(upParticles.transform);

                if (this == LocalPlayerCar) {
                    Game.Instance.UIMessageManager.CreateMessage(UIMessageManager.MessageSprite.OLDTIMEY, PropVisual.m_monsterMessageColor, "You Are In The Lead", 0.0f, null);
                }
            } else {
                SetWheelsMonster(false);

                // Bob
                m_bobSpring.OverrideOnce(0.0f, PropVisual.m_monsterChangeSpringVelOff);

                m_chassisNode.transform.localScale = Vector3.one;

                // Visual
                GameObject downParticles = Game.Instance.TryPooledInstantiateSelfReturn(PropVisual.m_monsterDownParticles, transform, transform.position + PropVisual.m_monsterUpParticles.transform.localPosition, PropVisual.m_monsterUpParticles.rotation).gameObject;
                downParticles.GetComponent<SelfReturnToPool>().m_car = this;
                RegisterHitEffect(downParticles.transform);

                if (this == LocalPlayerCar) {
                    Game.Instance.UIMessageManager.CreateMessage(UIMessageManager.MessageSprite.OLDTIMEY, PropVisual.m_monsterMessageColor, "You Lost The Lead", 0.0f, null);
                }
            }

            // Stored only after the visuals are switched, so the inequality check above stays true
            // until the whole transition has run.
            m_currentMonsterFactor = desiredMonsterFactor;
        }
    }

    /// <summary>
    /// Exact comparison is reliable here because m_currentMonsterFactor is only ever assigned 0 or
    /// 1.
    /// </summary>
    public bool IsMonster {
        get {
            return m_currentMonsterFactor == 1.0f;
        }
    }

    /// <summary>
    /// Applies the monster look at once and sets m_forcedMonster, which makes UpdateMonsterStatus
    /// return early from then on. Unlike the leader transition, it plays no particles, bob kick or
    /// message.
    /// </summary>
    public void ForceMonster() {
        m_forcedMonster = true;
        m_currentMonsterFactor = 1.0f;
        SetWheelsMonster(true);
        m_chassisNode.transform.localScale = m_propVisual.m_monsterScale;
    }

    /// <summary>
    /// UIRoll and UIPitch are added straight into the roll and pitch targets in UpdateSuspension,
    /// so callers can tilt the body on top of the physics-driven pose.
    /// </summary>
    public float UIRoll { get { return m_UIRoll; } set { m_UIRoll = value; } }
    public float UIPitch { get { return m_UIPitch; } set { m_UIPitch = value; } }

    public enum AIBehaviour {
        DriveAndShoot,
        Drive,
        Stop,
    }

    /// <summary>
    /// The monster profile overrides the chosen suspension height whenever the monster factor is 1.
    /// Otherwise the height picks one of three profiles, and an unlisted height returns null, which
    /// every caller below would dereference.
    /// </summary>
    public PropCarSuspension SuspensionSettings {
        get {
            if (m_currentMonsterFactor == 1.0f) {
                return m_propSuspensionMonster;
            } else {
                switch (m_suspensionHeight) {
                case PropCarSuspension.SuspensionHeight.Normal:
                    return m_propSuspensionNormal;
                case PropCarSuspension.SuspensionHeight.Lowered:
                    return m_propSuspensionLowered;
                case PropCarSuspension.SuspensionHeight.Raised:
                    return m_propSuspensionRaised;
                default:
                    return null;
                }
            }
        }
    }

    /// <summary>
    /// Runs once per update. Each spring gets a clamped target in [-1, 1], then steps with
    /// stiffness and damping scaled by hit-effect and in-air multipliers. The results are mapped to
    /// four corner points whose average and slopes give the body's local offset and rotation.
    /// </summary>
    public void UpdateSuspension() {
        // When TimerTowardsZeroLazy returns true, every hit-effect offset returns to neutral and
        // both multipliers return to 1, which ends the effect's influence on all three springs.
        if (MathExtensions.TimerTowardsZeroLazy(ref m_hitEffectTimer)) {
            m_hitEffectPitch = 0.0f;
            m_hitEffectRoll = 0.0f;
            m_hitEffectBob = 0.0f;
            m_hitEffectStiffnessMultiplier = 1.0f;
            m_hitEffectDampingMultiplier = 1.0f;
        }

        // Only a local car with physics off uses the in-air damping and stiffness factors. Remote
        // cars, and local cars with physics on, keep a factor of 1.
        float hitDamping = m_physicsOn || !m_isLocal ? 1.0f : SuspensionSettings.m_inAirDampeningFactor;
        float hitStiffness = m_physicsOn || !m_isLocal ? 1.0f : SuspensionSettings.m_inAirStiffnessFactor;

        // Pitch
        float desPitch = 0.0f;
        float desRoll = 0.0f;

        // Velocity
        if (m_changeInVelocity >= 0.0f && m_changeInVelocity < SuspensionSettings.m_minAcceleration || (m_tractionBroken || m_supressAccelSuspension)) {
            desPitch = 0.0f;
        } else if (m_changeInVelocity > 0.0f) {
            desPitch = m_changeInVelocity / SuspensionSettings.m_maxAcceleration;
        } else if (m_changeInVelocity < 0.0f) {
            desPitch = m_changeInVelocity / SuspensionSettings.m_maxDeceleration;
        }

        // Suppression of acceleration pitch lasts only until the velocity equals MaxVelocity
        // exactly.
        if (m_velocity == MaxVelocity) {
            m_supressAccelSuspension = false;
        }

        // Roll
        desRoll = -(m_currentTurnRate / PropSteering.m_turnRate * SuspensionSettings.m_enhanceRoll);

        float rotationRoll = 0.0f;
        rotationRoll = -m_angularVelocity.z * SuspensionSettings.m_rotationRollFactor;

        // Gutter values come from UpdateWheelGutters at the end of the previous call, so gutter
        // tilt lags one update behind wheel contact.
        desRoll += (m_gutterRoll + m_UIRoll + m_damageRoll + m_hitEffectRoll + rotationRoll);
        desRoll = Mathf.Clamp(desRoll, -1.0f, 1.0f);
        // With m_debugSuspension set, the roll and pitch springs keep their previous target but
        // still step, while the bob target is always updated.
        if (!m_debugSuspension) {
            m_rollSpring.SetDesired(desRoll);
        }
        m_rollSpring.Update(SuspensionSettings.m_rollStiffness * m_hitEffectStiffnessMultiplier * hitStiffness,
                            SuspensionSettings.m_rollDamping * m_hitEffectDampingMultiplier * hitDamping,
                            SuspensionSettings.m_rollMass);

        desPitch += (m_gutterPitch + m_hitEffectPitch + m_UIPitch + m_damagePitch);

        // Pitch from angular velocity is skipped for UI cars, while roll from angular velocity is
        // applied in both cases.
        if (!ForUI){
            desPitch += -m_angularVelocity.x * SuspensionSettings.m_rotationPitchFactor;
        }
        desPitch = Mathf.Clamp(desPitch, -1.0f, 1.0f);
        if (!m_debugSuspension) {
            m_pitchSpring.SetDesired(desPitch);
        }
        m_pitchSpring.Update(SuspensionSettings.m_pitchStiffness * m_hitEffectStiffnessMultiplier * hitStiffness,
                             SuspensionSettings.m_pitchDamping * m_hitEffectDampingMultiplier * hitDamping,
                             SuspensionSettings.m_pitchMass);

        // The opposite side or end receives the negated spring value, so one corner lifts while
        // the other crunches. The resulting tilt is what the Atan2 calls below measure.
        Vector3 left = GetSuspensionLeft(m_rollSpring.CurrentValue);
        Vector3 right = GetSuspensionRight(-m_rollSpring.CurrentValue);
        Vector3 front = GetSuspensionFront(m_pitchSpring.CurrentValue);
        Vector3 back = GetSuspensionBack(-m_pitchSpring.CurrentValue);

        // Bob
        float desBob = m_gutterBob + m_hitEffectBob + -m_yChangeVelocity * SuspensionSettings.m_bobYChangeFactor;
        desBob = Mathf.Clamp(desBob, -1.0f, 1.0f);
        m_bobSpring.SetDesired(desBob);
        m_bobSpring.Update(SuspensionSettings.m_gutterBobStiffness * m_hitEffectStiffnessMultiplier * hitStiffness,
                           SuspensionSettings.m_gutterBobDamping * m_hitEffectDampingMultiplier * hitDamping,
                           SuspensionSettings.m_gutterBobMass);

        // The mean of the four corner points is the body's extra displacement. When all four are
        // at rest, it is the mean of the rest positions.
        Vector3 offset = (left + right + front + back) / 4.0f;

        if (m_bodyNode != null) {
            m_bodyNode.localPosition = m_initialBodyOffset + new Vector3(0.0f, SuspensionSettings.m_bodyOffset + m_bobSpring.CurrentValue * SuspensionSettings.m_bobAmount, 0.0f) + offset;
        }

        // Roll angle comes from the left-to-right slope in the x-y plane, and pitch from the
        // back-to-front slope in the z-y plane. They are applied about the forward and right axes
        // in that order.
        float yRot = (Mathf.Atan2(right.y - left.y, right.x - left.x)) * Mathf.Rad2Deg;
        float xRot = (-Mathf.Atan2(front.y - back.y, front.z - back.z)) * Mathf.Rad2Deg;

        Quaternion addRot = Quaternion.AngleAxis(yRot, Vector3.forward);
        addRot *= Quaternion.AngleAxis(xRot, Vector3.right);
        if (m_bodyNode != null) {
            m_bodyNode.localRotation = addRot;
        }

        // Runs last, so the gutter offsets it computes feed the next call's targets.
        UpdateWheelGutters();
    }

    /// <summary>
    /// Turns the set of wheels riding up on a gutter into pitch, roll and bob offsets. Front wheels
    /// count as positive pitch and left wheels as positive roll. Two or fewer raised wheels tilt
    /// toward the raised corners, each scaled by gutterFactor.
    /// </summary>
    void UpdateWheelGutters() {
        int wheelsOnGutter = 0;
        for (CarWheel.Index wheelIndex = CarWheel.Index.First; wheelIndex < CarWheel.Index.Max; ++wheelIndex) {
            if (GetWheel(wheelIndex).IsUpOnGutter) {
                wheelsOnGutter++;
            }
        }

        m_gutterPitch = 0.0f;
        m_gutterRoll = 0.0f;
        float gutterFactor = 0.5f;
        // One or three raised wheels use the profile's m_gutter13WheelFactor; two or four use 0.5.
        if (wheelsOnGutter == 1 || wheelsOnGutter == 3) {
            gutterFactor = SuspensionSettings.m_gutter13WheelFactor;
        }

        // For example, with both left wheels raised, the pitch contributions cancel to 0 and the
        // roll becomes 2 × m_gutterRoll × 0.5 = m_gutterRoll. A single raised front-right wheel
        // gives pitch +m_gutterPitch×f and roll -m_gutterRoll×f.
        if (wheelsOnGutter <= 2) {
            m_gutterBob = 0.0f;

            if (GetWheel(CarWheel.Index.First).IsUpOnGutter) {
                m_gutterPitch += SuspensionSettings.m_gutterPitch * gutterFactor;
                m_gutterRoll += SuspensionSettings.m_gutterRoll * gutterFactor;
            }
            if (GetWheel(CarWheel.Index.FrontRight).IsUpOnGutter) {
                m_gutterPitch += SuspensionSettings.m_gutterPitch * gutterFactor;
                m_gutterRoll += -SuspensionSettings.m_gutterRoll * gutterFactor;
            }
            if (GetWheel(CarWheel.Index.BackLeft).IsUpOnGutter) {
                m_gutterPitch += -SuspensionSettings.m_gutterPitch * gutterFactor;
                m_gutterRoll += SuspensionSettings.m_gutterRoll * gutterFactor;
            }
            if (GetWheel(CarWheel.Index.BackRight).IsUpOnGutter) {
                m_gutterPitch += -SuspensionSettings.m_gutterPitch * gutterFactor;
                m_gutterRoll += -SuspensionSettings.m_gutterRoll * gutterFactor;
            }
        } else if (wheelsOnGutter >= 3) {
            // Divided by m_bobAmount because UpdateSuspension multiplies the bob spring by
            // m_bobAmount, so the body lifts by m_gutterBobAmount when the spring settles.
            m_gutterBob = SuspensionSettings.m_gutterBobAmount / SuspensionSettings.m_bobAmount;

            if (!GetWheel(CarWheel.Index.First).IsUpOnGutter) {
                m_gutterPitch -= SuspensionSettings.m_gutterPitch * gutterFactor;
                m_gutterRoll -= SuspensionSettings.m_gutterRoll * gutterFactor;
            }
            if (!GetWheel(CarWheel.Index.FrontRight).IsUpOnGutter) {
                m_gutterPitch -= SuspensionSettings.m_gutterPitch * gutterFactor;
                m_gutterRoll -= -SuspensionSettings.m_gutterRoll * gutterFactor;
            }
            if (!GetWheel(CarWheel.Index.BackLeft).IsUpOnGutter) {
                m_gutterPitch -= -SuspensionSettings.m_gutterPitch * gutterFactor;
                m_gutterRoll -= SuspensionSettings.m_gutterRoll * gutterFactor;
            }
            if (!GetWheel(CarWheel.Index.BackRight).IsUpOnGutter) {
                m_gutterPitch -= -SuspensionSettings.m_gutterPitch * gutterFactor;
                m_gutterRoll -= -SuspensionSettings.m_gutterRoll * gutterFactor;
            }
        }
    }
    /// <summary>
    /// Shapes the spring value with the roll curve, evaluated on its magnitude and then re-signed.
    /// Negative values scale by the crunch amount and positive by the lift amount, offset from the
    /// stored rest point. For example, val -0.5 with curve(0.5) = 0.3 gives rest + up × (-0.3 ×
    /// m_crunchRoll). A zero value returns the rest point unchanged. The next three methods follow
    /// the same pattern, with the pitch curve for front and back.
    /// </summary>
    Vector3 GetSuspensionLeft(float val) {
        float curveVal = SuspensionSettings.m_rollCurve.Evaluate(Mathf.Abs(val));
        curveVal = Mathf.Sign(val) * curveVal;

        if (val < 0.0f) {
            return SuspensionSettings.m_crunchRoll * curveVal * Vector3.up + m_suspensionLeft;
        } else if (val > 0.0f) {
            return SuspensionSettings.m_liftRoll * curveVal * Vector3.up + m_suspensionLeft;
        } else {
            return m_suspensionLeft;
        }
    }

    Vector3 GetSuspensionRight(float val) {
        float curveVal = SuspensionSettings.m_rollCurve.Evaluate(Mathf.Abs(val));
        curveVal = Mathf.Sign(val) * curveVal;

        if (val < 0.0f) {
            return SuspensionSettings.m_crunchRoll * curveVal * Vector3.up + m_suspensionRight;
        } else if (val > 0.0f) {
            return SuspensionSettings.m_liftRoll * curveVal * Vector3.up + m_suspensionRight;
        } else {
            return m_suspensionRight;
        }
    }

    Vector3 GetSuspensionFront(float val) {
        float curveVal = SuspensionSettings.m_pitchCurve.Evaluate(Mathf.Abs(val));
        curveVal = Mathf.Sign(val) * curveVal;

        if (val < 0.0f) {
            return SuspensionSettings.m_crunchFront * curveVal * Vector3.up + m_suspensionFront;
        } else if (val > 0.0f) {
            return SuspensionSettings.m_liftFront * curveVal * Vector3.up + m_suspensionFront;
        } else {
            return m_suspensionFront;
        }
    }

    Vector3 GetSuspensionBack(float val) {
        float curveVal = SuspensionSettings.m_pitchCurve.Evaluate(Mathf.Abs(val));
        curveVal = Mathf.Sign(val) * curveVal;

        if (val < 0.0f) {
            return SuspensionSettings.m_crunchBack * curveVal * Vector3.up + m_suspensionBack;
        } else if (val > 0.0f) {
            return SuspensionSettings.m_liftBack * curveVal * Vector3.up + m_suspensionBack;
        } else {
            return m_suspensionBack;
        }
    }

    private static bool IsLetterB(char f) {
        return f == 'B';
    }

    private static bool IsLetterA(char f) {
        return f == 'A';
    }

    private static bool IsLetterG(char f) {
        return f == 'G';
    }

    private static bool IsLetterS(char f) {
        return f == 'S';
    }

    private class ROIPulseTrack {
        public int m_scoreFromSmashables;
        public int m_scoreFromPulse;
        public int m_ROIID;
    }

    private class POIItem {
        public int viewID;
        public float timeLastShot;
    }

    public class PerkSlot {
        public PerkDefinition.Category m_category;
        public PerkDefinition m_perk;
    }

    /// <summary>
    /// Compares slots by enum equality and hashes them by their underlying integer value, so
    /// distinct slot values give distinct hash codes.
    /// </summary>
    public struct UpgradeSlotComparer : IEqualityComparer<Upgrade.UpgradeFunction.Slot> {
        public bool Equals(Upgrade.UpgradeFunction.Slot x, Upgrade.UpgradeFunction.Slot y) {
            return (x == y);
        }

        public int GetHashCode(Upgrade.UpgradeFunction.Slot obj) {
            return (int)obj;
        }
    }

    /// <summary>
    /// Holds an active timed upgrade. The constructor starts the upgrade's looping sound on
    /// transform t and starts the timer at the upgrade's m_time.
    /// </summary>
    private class UpgradeTimeout {
        public Upgrade m_upgrade;
        public float m_timer;
        public MasterAudioLoopLink m_audio;
        public UpgradeTimeout(Upgrade upgrade, Transform t) {
            m_upgrade = upgrade;
            m_timer = upgrade.m_time;
            m_audio = new MasterAudioLoopLink();
            m_upgrade.m_loopAudioLink.PlayLoop(t, ref m_audio);
        }

        /// <summary>
        /// Returns the opposite of what TimerTowardsZero reports. m_timer is passed by reference,
        /// so each call updates the stored timer.
        /// </summary>
        public bool Update() {
            return !MathExtensions.TimerTowardsZero(ref m_timer);
        }
    }

    /// <summary>
    /// Looks up the four wheel nodes once. SetWheelsScale casts array positions straight to
    /// CarWheel.Index, so this order (front left, front right, back left, back right) must match
    /// that enum. The original front and back scales are stored before any rescale, so later scale
    /// factors are always relative to them.
    /// </summary>
    private void EnsureWheelNodes() {
        if (m_wheelNodes == null) {
            m_wheelNodes = new Transform[4];
            m_wheelNodes[0] = FindNodeInChassis("WheelFrontL");
            m_wheelNodes[1] = FindNodeInChassis("WheelFrontR");
            m_wheelNodes[2] = FindNodeInChassis("WheelBackL");
            m_wheelNodes[3] = FindNodeInChassis("WheelBackR");
            m_wheelNodeScaleFront = m_wheelNodes[0].localScale;
            m_wheelNodeScaleBack = m_wheelNodes[2].localScale;
            SetWheelsScale(1.0f);
        }
    }

    /// <summary>
    /// An out-of-range index is logged and replaced by 0. The index is always stored, even when the
    /// chassis has not loaded yet; in that case the meshes and particles are not applied.
    /// SetWheelsMonster reuses the stored index for both the normal and the monster wheel tables.
    /// </summary>
    private void SetWheels(int index) {
        if (m_chassisLoaded) {
            EnsureWheelNodes();

            if (index < 0 || index >= m_wheelParts.Length) {
                Debug.LogError("Wheel is out of index: " + index);
                index = 0;
            }
            for (int i = 0; i < 4; ++i) {
                AddWheelMesh(m_wheelNodes[i], m_wheelParts[index]);
            }

            // Particles
            if (Bootstrap.Instance != null) {
                // Only the two back wheels get the special wheel particle.
                GetWheel(CarWheel.Index.BackLeft).SetSpecialParticle(Bootstrap.Instance.InventoryManager.GetWheelParticles(index));
                GetWheel(CarWheel.Index.BackRight).SetSpecialParticle(Bootstrap.Instance.InventoryManager.GetWheelParticles(index));
            }
        }

        m_wheelIndex = index;
    }

    /// <summary>
    /// Nodes 0 and 1 use the front base scale and nodes 2 and 3 use the back one. Each wheel's
    /// shadow is sized to match its node.
    /// </summary>
    private void SetWheelsScale(float scale) {
        for (int i = 0; i < 2; ++i) {
            m_wheelNodes[i].localScale = m_wheelNodeScaleFront * scale;
            GetWheel((CarWheel.Index)i).SetShadowScale(m_wheelNodeScaleFront * scale);
        }

        for (int i = 2; i < 4; ++i) {
            m_wheelNodes[i].localScale = m_wheelNodeScaleBack * scale;
            GetWheel((CarWheel.Index)i).SetShadowScale(m_wheelNodeScaleBack * scale);
        }
    }

    private void SetWheelsMonster(bool monster) {
        EnsureWheelNodes();

        if (monster) {
            // Only the x component of the monster wheel scale is used, as a uniform factor.
            SetWheelsScale(PropVisual.m_monsterWheelScale.x);
            m_chassisNode.transform.localPosition = new Vector3(0.0f, PropVisual.m_monsterChassisLift, 0.0f);
            for (int i = 0; i < 4; ++i) {
                AddWheelMesh(m_wheelNodes[i], m_monsterWheelParts[m_wheelIndex]);
            }
        } else {
            SetWheelsScale(1.0f);
            m_chassisNode.transform.localPosition = Vector3.zero;
            for (int i = 0; i < 4; ++i) {
                AddWheelMesh(m_wheelNodes[i], m_wheelParts[m_wheelIndex]);
            }
        }
    }

    /// <summary>
    /// Maps the wobble signs to a corner: roll -1 is the right side and pitch -1 is the back. Any
    /// other combination, including zero signs, falls through to the First wheel.
    /// </summary>
    private CarWheel.Index GetCurrentWheelSparksNode() {
        if (m_wobbleRollSign == -1.0f && m_wobblePitchSign == -1.0f) {
            return CarWheel.Index.BackRight;
        } else if (m_wobbleRollSign == -1.0f && m_wobblePitchSign == 1.0f) {
            return CarWheel.Index.FrontRight;
        } else if (m_wobbleRollSign == 1.0f && m_wobblePitchSign == -1.0f) {
            return CarWheel.Index.BackLeft;
        } else {
            return CarWheel.Index.First;
        }
    }

    /// <summary>
    /// Adds a mesh filter and renderer to the wheel node if missing, then shows the given visual's
    /// mesh on it. The first call clones the node as a child named "Ghost"; later calls find that
    /// clone as child 0, so the node must have no other first child.
    /// </summary>
    private void AddWheelMesh(Transform baseNode, Transform visual) {
        if (baseNode.GetComponent<MeshFilter>() == null) {
            baseNode.gameObject.AddComponent<MeshFilter>();
        }
        if (baseNode.GetComponent<MeshRenderer>() == null) {
            baseNode.gameObject.AddComponent<MeshRenderer>();
        }

        GameObject ghostObj = null;
        if (baseNode.transform.childCount == 0) {
            // The clone is made while the node has no children, so the ghost copies only the node
            // and its mesh components.
            ghostObj = Instantiate(baseNode.gameObject);
            ghostObj.name = "Ghost";

            ghostObj.transform.SetParent(baseNode.transform, false);
            ghostObj.transform.localPosition = Vector3.zero;
            ghostObj.transform.localRotation = Quaternion.identity;

            if (ForMaskedUIList) {
                ghostObj.gameObject.SetActive(false);
            }
        } else {
            ghostObj = baseNode.GetChild(0).gameObject;
        }

        // sharedMesh and sharedMaterial reference the visual's assets. The masked UI case then
        // replaces the material with m_carTexturesMaskedMaterial.
        baseNode.GetComponent<MeshFilter>().sharedMesh = visual.GetComponent<MeshFilter>().sharedMesh;
        baseNode.GetComponent<MeshRenderer>().sharedMaterial = visual.GetComponent<MeshRenderer>().sharedMaterial;
        if (ForMaskedUIList) {
            baseNode.GetComponent<MeshRenderer>().sharedMaterial = m_carTexturesMaskedMaterial;
        }
        baseNode.GetComponent<MeshRenderer>().shadowCastingMode = ShadowCastingMode.Off;

        ghostObj.GetComponent<MeshFilter>().sharedMesh = visual.GetComponent<MeshFilter>().sharedMesh;
        ghostObj.GetComponent<MeshRenderer>().sharedMaterial = m_ghostMaterial;
        ghostObj.GetComponent<MeshRenderer>().shadowCastingMode = ShadowCastingMode.Off;
        ghostObj.GetComponent<MeshRenderer>().receiveShadows = false;

        // Reading MeshFilter.mesh gives the ghost its own mesh instance, so colorising it leaves
        // the shared wheel mesh untouched.
        ColoriseMesh(ghostObj.GetComponent<MeshFilter>().mesh);
    }

    /// <summary>
    /// Stretches each axle between its pair of wheels and points each suspension strut from its
    /// wheel toward its anchor. Stops early when there are no axles, when the car's scale is zero,
    /// or when either back wheel is missing.
    /// </summary>
    private void UpdateAxles() {
        if (m_axles == null || transform.localScale == Vector3.zero) {
            return;
        }

        if (GetWheel(CarWheel.Index.BackLeft) == null || GetWheel(CarWheel.Index.BackRight) == null) {
            return;
        }

        Vector3 pos;
        Quaternion rotation;

        // Multiplies the parents' x scales to turn world distances into local z scale. For
        // example, wheels 1.0 apart under a parent chain scaled 0.5 get a z scale of 2.0.
        float localScaleParent = 1.0f;
        Transform curParent = m_axles[0].parent;
        while (curParent != null) {
            localScaleParent *= curParent.localScale.x;
            curParent = curParent.parent;
        }

        MathExtensions.GetOrientationBetweenTwoPoints(GetWheel(CarWheel.Index.BackLeft).NodePosition, GetWheel(CarWheel.Index.BackRight).NodePosition,
                                                     out pos, out rotation);
        m_axles[0].position = pos;
        m_axles[0].rotation = rotation;
        m_axles[0].localScale = new Vector3(1.0f, 1.0f, Vector3.Distance(GetWheel(CarWheel.Index.BackLeft).NodePosition, GetWheel(CarWheel.Index.BackRight).NodePosition) / localScaleParent);

        MathExtensions.GetOrientationBetweenTwoPoints(GetWheel(CarWheel.Index.First).NodePosition, GetWheel(CarWheel.Index.FrontRight).NodePosition,
                                                     out pos, out rotation);
        m_axles[1].position = pos;
        m_axles[1].rotation = rotation;
        m_axles[1].localScale = new Vector3(1.0f, 1.0f, Vector3.Distance(GetWheel(CarWheel.Index.First).NodePosition, GetWheel(CarWheel.Index.FrontRight).NodePosition) / localScaleParent);

        for (CarWheel.Index wheelIndex = CarWheel.Index.First; wheelIndex < CarWheel.Index.Max; ++wheelIndex) {
            float offset = m_propVisual.m_suspensionSpringOffset;
            // Each strut starts m_suspensionSpringOffset along the wheel's right vector and is
            // scaled to 80% of the distance to its anchor.
            Vector3 suspstart = GetWheel(wheelIndex).NodePosition + GetWheel(wheelIndex).NodeRight * offset;
            MathExtensions.GetOrientationBetweenTwoPoints(suspstart, m_suspensionVisual[(int)wheelIndex].position,
                                                          out pos, out rotation);
            m_suspension[(int)wheelIndex].position = pos;
            m_suspension[(int)wheelIndex].rotation = rotation;

            Vector3 scale = m_suspension[(int)wheelIndex].localScale;
            scale.z = Vector3.Distance(m_suspensionVisual[(int)wheelIndex].position, suspstart) * 0.8f / localScaleParent;
            m_suspension[(int)wheelIndex].localScale = scale;
        }
    }

    /// <summary>
    /// Front wheels yaw by the steer override plus m_wheelSteerTurn times the turn-rate fraction;
    /// for example, half the turn rate with 30 degrees gives 15. Left wheels get an extra
    /// 180-degree yaw and a negated spin angle.
    /// </summary>
    private void UpdateWheelTurning() {
        Quaternion rot = Quaternion.AngleAxis(m_steerOverride + PropSteering.m_wheelSteerTurn * (m_currentTurnRate / PropSteering.m_turnRate) + 180.0f, Vector3.up);
        Quaternion wheelRoll = Quaternion.AngleAxis(-m_wheelRotationFront, Vector3.right);
        rot *= wheelRoll;
        GetWheel(CarWheel.Index.First).SetRotation(rot);

        rot = Quaternion.AngleAxis(m_steerOverride + PropSteering.m_wheelSteerTurn * (m_currentTurnRate / PropSteering.m_turnRate), Vector3.up);
        wheelRoll = Quaternion.AngleAxis(m_wheelRotationFront, Vector3.right);
        rot *= wheelRoll;
        GetWheel(CarWheel.Index.FrontRight).SetRotation(rot);

        rot = Quaternion.AngleAxis(m_wheelRotationBack, Vector3.right);
        GetWheel(CarWheel.Index.BackRight).SetRotation(rot);

        rot = Quaternion.AngleAxis(180.0f, Vector3.up);
        rot *= Quaternion.AngleAxis(-m_wheelRotationBack, Vector3.right);
        GetWheel(CarWheel.Index.BackLeft).SetRotation(rot);
    }

    public enum KinematicState {
        None,
        Waiting,
        MoveToLaunch,
        Rotate,
        Launching,
        Moving,
        Falling,
    }

    /// <summary>
    /// Holds one car's state for one network update. Fields listed here but not written by
    /// Serialize, such as m_baseTime and m_wasPacketLoss, stay at their defaults after Deserialize.
    /// </summary>
    public class NetworkSyncPacket {
        public Vector3 m_position;
        public Quaternion m_rotation;
        public float m_time;
        public float m_visualTime;
        public float m_baseTime;
        public bool m_skids;
        public bool m_healing;
        public bool m_boosting;
        public bool m_shield;
        public byte m_health;
        public float m_turnRate;
        public float m_velocity;
        public byte m_shopLaunchState;
        public bool m_wasPacketLoss;
        public bool m_honking;
        public uint m_AI_ID;
        public byte m_lbPosition;

        /// <summary>
        /// Uses a 16-bit fixed point format: the top bit is the sign, the next 9 bits the whole
        /// part and the low 6 bits the fraction in 1/64 steps. This covers magnitudes below 512.
        /// For example, -3.5 gives 3×64 + 0.5/0.015625 = 224, then 0x8000 | 224 = 0x80E0.
        /// </summary>
        private static UInt16 CompressFloat(float f) {
            UInt16 result = (UInt16)(((int)Mathf.Abs(f)) * 64);
            result += (UInt16)((Mathf.Abs(f) % 1) / 0.015625f);
            if (f < 0.0f) {
                result |= 0x8000;
            }
            return result;
        }

        /// <summary>
        /// Reverses CompressFloat. Integer division by 64 recovers the whole part and the low 6
        /// bits give the fraction. For example, 0x80E0 decodes to 224/64 = 3 plus 32 × 0.015625 =
        /// 0.5, so -3.5.
        /// </summary>
        private static float DecompressFloat(UInt16 s) {
            bool isNeg = ((s & 0x8000) != 0);
            s &= 0x7FFF;
            float result = (s / 64);
            result += (Mathf.Abs(s) & 63) * 0.015625f;
            return isNeg ? -result : result;
        }

        /// <summary>
        /// Deserialize reads fields in exactly this order, so any change to one method must be
        /// mirrored in the other. The sequence is position (three 16-bit values), rotation with the
        /// bools byte, velocity byte, two floats, turn byte, flags byte, optional AI id, and
        /// leaderboard byte.
        /// </summary>
        public static byte[] Serialize(System.Object o) {
            NetworkSyncPacket packet = o as NetworkSyncPacket;

            using (MemoryStream ms = new MemoryStream()) {
                using (BinaryWriter w = new BinaryWriter(ms)) {
                    w.Write(CompressFloat(packet.m_position.x));
                    w.Write(CompressFloat(packet.m_position.y));
                    w.Write(CompressFloat(packet.m_position.z));

                    byte bools = 0;
                    if (packet.m_skids) {
                        bools |= 1;
                    }
                    // Skids takes bit 0 and health is shifted into the remaining bits. Only health
                    // values up to 127 fit after the byte cast.
                    bools |= (byte)(packet.m_health << 1);
                    MathExtensions.WriteCompressedRotation(w, packet.m_rotation, bools);

                    // Maps velocities from 0 to 1 onto 0 to 255 in steps of 1/255, truncating. For
                    // example, 0.5 is sent as 127 and read back as about 0.498.
                    w.Write((byte)(packet.m_velocity / 0.003921569f));

                    w.Write(packet.m_time);
                    w.Write(packet.m_visualTime);

                    // Sends the turn-rate magnitude in 1/127 steps, clamped to 127 if bit 7 ends
                    // up set, with the sign stored in bit 7. For example, -0.5 gives 63 | 0x80 =
                    // 191.
                    byte s = (byte)(Mathf.Abs(packet.m_turnRate) / 0.007874016f);
                    if (((uint)s & (uint)0x80) != 0) {
                        s = 127;
                    }
                    if (packet.m_turnRate < 0.0f) {
                        s |= (byte)0x80;
                    }

                    w.Write(s);

                    // Bits 0-2 carry the launch state (0..7), bit 4 is healing, bit 5 says a
                    // 4-byte AI id follows, and bits 6 and 7 are boosting and shield.
                    byte b = (byte)(packet.m_shopLaunchState & 0x7);
                    if (packet.m_healing) {
                        b |= 1 << 4;
                    }
                    if (packet.m_boosting) {
                        b |= 1 << 6;
                    }
                    if (packet.m_shield) {
                        b |= 1 << 7;
                    }
                    if (packet.m_AI_ID != 0) {
                        b |= 1 << 5;
                    }
                    w.Write(b);

                    // Written only when the flag bit 5 is set, so human cars (AI id 0) save four
                    // bytes.
                    if (packet.m_AI_ID != 0) {
                        w.Write(packet.m_AI_ID);
                    }

                    // Leaderboard position uses the low 7 bits (0 to 127) and honking uses bit 7.
                    byte lb = (packet.m_lbPosition);
                    if (packet.m_honking) {
                        lb |= (1 << 7);
                    }
                    w.Write(lb);

                    return ms.ToArray();
                }
            }
        }

        public static System.Object Deserialize(byte[] bytes) {
            NetworkSyncPacket result = new NetworkSyncPacket();

            using (MemoryStream ms = new MemoryStream(bytes)) {
                using (BinaryReader r = new BinaryReader(ms)) {
                    UInt16 x = r.ReadUInt16();
                    result.m_position.x = DecompressFloat(x);
                    UInt16 y = r.ReadUInt16();
                    result.m_position.y = DecompressFloat(y);
                    UInt16 z = r.ReadUInt16();
                    result.m_position.z = DecompressFloat(z);

                    byte bools;
                    // The bools byte returned with the rotation is split back into the skids bit
                    // and health, exactly as Serialize packed them.
                    result.m_rotation = MathExtensions.ReadCompressedRotation(r, out bools);
                    result.m_skids = ((bools & 1) != 0);
                    result.m_health = (byte)(bools >> 1);

                    byte velocity = r.ReadByte();
                    result.m_velocity = velocity * 0.003921569f;

                    result.m_time = r.ReadSingle();
                    result.m_visualTime = r.ReadSingle();

                    byte ctr = r.ReadByte();
                    float turnRate = (ctr & 0x7F) * 0.007874016f;
                    if ((ctr & 0x80) != 0) {
                        turnRate = -turnRate;
                    }

                    result.m_turnRate = turnRate;

                    byte b = r.ReadByte();
                    result.m_shopLaunchState = (byte)(b & 0x7);
                    result.m_healing = ((b & (1 << 4)) != 0);
                    // The AI id is read only when bit 5 says it was written. This keeps the
                    // following leaderboard byte aligned.
                    if ((b & (1 << 5)) != 0) {
                        result.m_AI_ID = r.ReadUInt32();
                    }
                    if ((b & (1 << 6)) != 0) {
                        result.m_boosting = true;
                    }
                    if ((b & (1 << 7)) != 0) {
                        result.m_shield = true;
                    }

                    byte lb = r.ReadByte();
                    result.m_lbPosition = ((byte)(lb & 0x7F));
                    result.m_honking = (lb >> 7) != 0;
                }
            }

            return result;
        }
    }

    public enum ScoreSource {
        Other,
        Smashable,
        PulsePerk,
    }

    private class ComponentWrapper {
        public int m_index = -1;

        public Transform m_resource;
        public Transform m_node;
        public ResourceRequest m_request;
        public string m_name;
    }
}
