/*
 * Flies one pooled rocket from launch to impact for a projectile weapon. Setup records the
 * definition, source and target cars, aim offset and hit type, and SetDelay can hold the rocket
 * back. When that delay runs out, Update applies the per-shot force effects and calls DoFireVisual
 * to pick a route and play the launch effects. On later frames Update moves the rocket with the
 * speed curve and a sideways wobble toward the target, a waypoint or a fixed point. Either arrival
 * or OnTriggerEnter ends the flight through VisualDestroy, the single gate that lets a hit be
 * reported once per use and schedules the return to the pool.
 */
using UnityEngine;

public class WeaponRocket : MonoBehaviour {
    private Car m_target = null;
    private Car m_source = null;

    private WeaponProperties m_definition;

    [SerializeField]
    private MeshRenderer m_rocketMesh;

    [SerializeField]
    private ParticleSystem m_rocketParticles;

    [SerializeField]
    private float m_wobbleAmplitude;

    [SerializeField]
    private float m_wobbleFrequency;

    /// <summary>
    /// Chosen by the caller. A Miss rocket explodes on scenery; any other type only reports a hit
    /// through the target car's DoWeaponVisualHit.
    /// </summary>
    private WeaponInstance.HitType m_hitType;
    private int m_points;

    /// <summary>
    /// Set by Lock and never cleared in this class, not even by Reset.
    /// </summary>
    private bool m_locked = false;

    private float m_wobbleOffset;

    /// <summary>
    /// True from VisualDestroy until Reset. It stops Update and makes later VisualDestroy calls
    /// return false.
    /// </summary>
    private bool m_reachedDestination = false;

    private float m_timeLive = 0.0f;
    private float m_delay = 0.0f;

    /// <summary>
    /// Target position captured at Setup, or the origin when there is no target. Together with
    /// m_offset it gives the aim point when the target reference is null.
    /// </summary>
    private Vector3 m_hitLocation = Vector3.zero;

    /// <summary>
    /// Holds one of three things: a target-local offset while the target exists, a world offset
    /// from m_hitLocation without one, or a world waypoint while m_intermediatePosition is set.
    /// </summary>
    private Vector3 m_offset = Vector3.zero;

    private bool m_intermediatePosition = false;

    private Vector3 m_finalDestination;
    /// <summary>
    /// Stores the current offset in m_finalDestination and aims at the given world point instead;
    /// Update swaps it back on arrival. It must follow Setup, which overwrites m_offset. A second
    /// call before arrival would store the first waypoint as the final offset.
    /// </summary>
    public void SetIntermediatePosition(Vector3 position) {
        m_intermediatePosition = true;
        m_finalDestination = m_offset;
        m_offset = position;
    }

    /// <summary>
    /// Freezes the rocket: Update returns at once, and every child particle system pauses.
    /// </summary>
    public void Lock() {
        m_locked = true;
        foreach (ParticleSystem group in transform.GetComponentsInChildren<ParticleSystem>()) {
            group.Pause();
        }
    }

    //
    //	Setup:
    //  1) Store the target and Source details
    //	2) Set the a wobble offset (so rockets all wobble differently)
    //  3) Set the intended position (will be destination if no target is found)
    //
    public void Setup(WeaponProperties definition, Car target, Car source, Vector3 offset, WeaponInstance.HitType hitType, int points, Transform fireParent) {
        m_definition = definition;
        m_target = target;
        m_timeLive = 0.0f;
        m_fireParent = fireParent;

        if (target != null) {
            m_hitLocation = target.transform.position;
        }
        else {
            m_hitLocation = Vector3.zero;
        }

        m_source = source;
        // m_source must not be null, because its body position is read here.
        m_sourcePosition = m_source.BodyMeshColliderHome.transform.position;

        m_offset = offset;
        m_hitType = hitType;
        m_points = points;

        m_wobbleOffset = Random.Range(0, 360.0f);
    }

    private void OnFastInstantiate() {
        Reset();
    }

    void OnEnable() {
        Reset();
    }

    /// <summary>
    /// Clears per-flight state for reuse. m_locked, the cars and the definition stay as they were,
    /// so Setup must follow before the next flight.
    /// </summary>
    public void Reset() {
        m_reachedDestination = false;
        m_intermediatePosition = false;
        m_timeLive = 0.0f;
        m_delay = 0.0f;

        if (m_rocketMesh != null) {
            m_rocketMesh.enabled = true;
        }

        if (m_rocketParticles != null) {
            m_rocketParticles.Play();
        }
    }

    /// <summary>
    /// Seconds Update waits before launching. Only a positive delay reaches the launch step that
    /// applies force effects and calls DoFireVisual.
    /// </summary>
    public void SetDelay(float time) {
        m_delay = time;
    }

    private Transform m_fireParent;

    private Vector3 m_sourcePosition;

    /// <summary>
    /// For a hit, if the Walls layer blocks the straight line to the target, it tries yawing
    /// 10, 20 ... 50 degrees. The first clear ray gives a waypoint halfway along, at the source
    /// height. If no ray is clear, the rocket flies straight.
    /// </summary>
    public void DoFireVisual() {
        if (m_hitType != WeaponInstance.HitType.Miss) {
            if (m_target != null) {
                RaycastHit hit;
                // The ray starts at the source car's body but is checked only out to the target's
                // distance from the rocket. Any Walls collider within that range starts the detour
                // search.
                Ray ray = new Ray(m_source.BodyMeshColliderHome.transform.position, (m_target.transform.position - transform.position).normalized);
                if (Physics.Raycast(ray, out hit, Vector3.Distance(m_target.transform.position, transform.position), 1 << Layers.Walls)) {
                    // Each pass first tests the direction turned i*10 degrees. If that is clear,
                    // it steers at (i+1)*10 that way; otherwise it tests -(i+1)*10. For example,
                    // pass 0 tests 0 and then -10 degrees.
                    for (int i = 0; i < 5; i++) {
                        ray.direction = Quaternion.AngleAxis(i * 10, Vector3.up) * (m_target.BodyMeshColliderHome.position - ray.origin).normalized;
                        if (!Physics.Raycast(ray, out hit, Vector3.Distance(m_target.transform.position, transform.position), 1 << Layers.Walls)) {
                            ray.direction = Quaternion.AngleAxis((i + 1) * 10, Vector3.up) * (m_target.BodyMeshColliderHome.position - ray.origin).normalized;
                            Vector3 halfway = ray.origin + Vector3.Distance(m_target.transform.position, transform.position) * 0.5f * ray.direction;
                            SetIntermediatePosition(new Vector3(halfway.x, ray.origin.y, halfway.z));
                            break;
                        }
                        else {
                            ray.direction = Quaternion.AngleAxis((i + 1) * -10, Vector3.up) * (m_target.BodyMeshColliderHome.position - ray.origin).normalized;
                            if (!Physics.Raycast(ray, out hit, Vector3.Distance(m_target.transform.position, transform.position), 1 << Layers.Walls)) {
                                Vector3 halfway = ray.origin + Vector3.Distance(m_target.transform.position, transform.position) * 0.5f * ray.direction;
                                SetIntermediatePosition(new Vector3(halfway.x, ray.origin.y, halfway.z));
                                break;
                            }
                        }
                    }
                }
            }
        }

        // The launch flash is pooled under the m_fireParent given to Setup.
        if (m_definition.m_fireVisual != null) {
            Game.Instance.TryPooledInstantiateSelfReturn(m_definition.m_fireVisual, m_fireParent, transform.position, m_definition.m_fireVisual.rotation * transform.rotation);
        }

        m_definition.m_fireAudioLink.Play(transform);
    }

    //
    //	OnTriggerEnter: 
    //	If it is a visual then it always goes to destination
    //	If it is an actual rocket then it claims to hit a hit or miss
    //
    void OnTriggerEnter(Collider other) {
        // Scenery means a collider tagged Walls or AIWalls, or one on the Ground or HigherGround
        // layer. Only Miss rockets stop here; others fall through to the target check below.
        if(other.tag == Tags.Walls || other.tag == Tags.AIWalls || other.gameObject.layer == Layers.Ground || other.gameObject.layer == Layers.HigherGround) {
            if (m_hitType == WeaponInstance.HitType.Miss) {
                VisualDestroy();
                var effect = m_definition.m_missExplosion;

                if (other.tag == Tags.Walls || other.tag == Tags.AIWalls) {
                    effect = m_definition.m_missExplosionWall;
                }

                if (effect != null) {
                    RaycastHit hit;
                    Vector3 normal = Vector3.forward;
                    Vector3 position = transform.position;
                    // A ray cast from one unit behind the rocket along its heading finds the
                    // struck surface point and normal. If nothing is hit within 10 units, the
                    // rocket position and a forward normal are used.
                    if (Physics.Raycast(transform.position - transform.forward, transform.forward, out hit, 10f, 1 << Layers.Ground | 1 << Layers.HigherGround | 1 << Layers.Walls)) {
                        normal = hit.normal;
                        position = hit.point;
                    }
                    // The effect sits 0.1 units back along the heading, with its up axis turned
                    // onto the normal and then rotated 270 degrees about x.
                    Game.Instance.TryPooledInstantiateSelfReturn(effect, null, position - transform.forward * 0.1f, Quaternion.FromToRotation(Vector3.up, normal) * Quaternion.Euler(270, 0, 0));
                }
                PlayGlobalMissEffect();
                m_definition.m_hitTargetAudioLink.Play(transform);
                return;
            }
        }
        if (m_target != null && other.tag == Tags.Player)
        {
            // Only a collider in the target's own hierarchy counts. VisualDestroy returning true
            // makes sure the hit is reported once, even if another collider or arrival in Update
            // also fires.
            if (other.transform.root == m_target.transform.root && m_hitType != WeaponInstance.HitType.Miss)
            {
                if (VisualDestroy() && m_target != null) {
                    m_target.DoWeaponVisualHit(m_definition, m_hitType, m_points, m_source, transform.position, 0);
                }
            }
        }
    }

    /// <summary>
    /// The first call ends the flight: it clears the local player's target arrow, removes this
    /// rocket from the target's list, hides the mesh, stops particles and coroutines, and queues
    /// ReturnToPool after two seconds. Later calls do nothing and return false.
    /// </summary>
    public bool VisualDestroy() {
        if (m_reachedDestination)
            return false;

        if(m_source == Car.LocalPlayerCar && m_target != null)
            m_target.TargetRing.GetComponent<TargetRingNewAnimations>().RemoveArrowObject();

        if (m_target != null)
            m_target.RemoveRocket(this);

        m_reachedDestination = true;

        if (m_rocketMesh != null) {
            m_rocketMesh.enabled = false;
        }

        if (m_rocketParticles != null) {
            m_rocketParticles.Stop();
        }

        StopAllCoroutines();

        Invoke("ReturnToPool", 2.0f);

        return true;
    }

    void Update() {
        // Nothing moves once the rocket is spent, while frame time is zero, or while it is locked.
        if (m_reachedDestination || Time.deltaTime == 0.0f || m_locked)
            return;

        // While delayed, the rocket stays where it was spawned. The frame on which the delay
        // reaches zero runs the launch step and returns, so movement starts on the next frame.
        if (m_delay > 0.0f) {
            m_delay -= Time.deltaTime;
            if (m_delay <= 0.0f) {
                if (m_source != null) {
                    if (m_definition.m_fireForceEffectIndividual != null && m_target != null) {
                        m_source.ApplyForceEffect(m_definition.m_fireForceEffectIndividual, m_source.HitDirectionVectorFrom(m_target));
                    }

                    if (m_source == Car.LocalPlayerCar) {
                        Game.Instance.Camera.ApplyForceEffect(m_definition.m_fireForceEffectIndividual);
                    }
                }
                DoFireVisual();
            }
            return;
        }

        // Detaches on the first moving frame and keeps the world pose, so the rocket stops
        // following its spawn parent. From here on, localPosition equals world position.
        if (transform.parent != null) {
            transform.SetParent(null, true);
        }

        Vector3 hitPosition = Vector3.zero;
        if (m_intermediatePosition) {
            hitPosition = m_offset;
        }
        else if (m_target == null) {
            hitPosition = m_hitLocation + m_offset;
        }
        else {
            // TransformVector applies the target's rotation and scale but not its position, so the
            // offset turns with the car.
            hitPosition = m_target.transform.position + m_target.transform.TransformVector(m_offset);
        }


        float speed = 0.0f;
        // For example, a max speed of 20, a 0.5 s speed-up and a curve value of 0.5 at input 0.5
        // give 10 units per second at 0.25 s. Speed is sampled before m_timeLive advances.
        if (m_timeLive < m_definition.m_projectileSpeedUpTime) {
            speed = m_definition.m_projectileMaxSpeed * m_definition.m_projectileSpeedCurve.Evaluate(m_timeLive / m_definition.m_projectileSpeedUpTime);
        }
        else {
            speed = m_definition.m_projectileMaxSpeed;
        }
        m_timeLive += Time.deltaTime;

        Vector3 wobble = transform.right;
        // The sideways step is sized by speed and the sine of flight time plus the phase.
        // MoveTowards then pulls the rocket toward the aim point by speed times frame time.
        wobble *= Mathf.Sin(m_timeLive * m_wobbleFrequency + m_wobbleOffset) * m_wobbleAmplitude * speed;
        transform.localPosition += wobble;

        transform.position = Vector3.MoveTowards(transform.position, hitPosition, speed * Time.deltaTime);




        // Arrival means coming within 0.01 units. Reaching a waypoint only restores the stored
        // offset, so the next frame aims at the real destination.
        if (Vector3.Distance(transform.position, hitPosition) < 0.01f) {
            if (m_intermediatePosition) {
                m_intermediatePosition = false;
                m_offset = m_finalDestination;
            }
            else
            {
                bool destroyed = VisualDestroy();
                // With a target, the hit is reported only if this call ended the flight. Without
                // one, a Miss spawns its explosion at m_offset, and the impact sound plays for any
                // hit type.
                if (m_target != null) {
                    if (destroyed) {
                        m_target.DoWeaponVisualHit(m_definition, m_hitType, m_points, m_source, hitPosition, 0);
                    }
                }
                else {
                    if (m_hitType == WeaponInstance.HitType.Miss) {
                        if (m_definition.m_missExplosion != null) {
                            Game.Instance.TryPooledInstantiateSelfReturn(m_definition.m_missExplosion, null, m_offset, m_definition.m_missExplosion.rotation);
                        }

                        PlayGlobalMissEffect();
                    }
                    m_definition.m_hitTargetAudioLink.Play(transform);
                }
            }
        }
        else {
            // Faces the aim point only while still travelling; on the arrival frame the rotation
            // is left unchanged.
            transform.rotation = Quaternion.LookRotation((hitPosition - transform.position).normalized);
        }
    }

    /// <summary>
    /// Car.LocalPlayerCar must exist whenever a camera miss effect is set. The miss point passed in
    /// is m_offset.
    /// </summary>
    private void PlayGlobalMissEffect() {
        if (m_definition.m_cameraMissGlobalEffect != null) {
            float intensity = Car.LocalPlayerCar.GetGlobalEffectIntensity(m_offset, m_definition);
            if (intensity != 0) {
                Game.Instance.Camera.ApplyForceEffect(m_definition.m_cameraMissGlobalEffect, intensity);
            }
        }
    }

    /// <summary>
    /// Called two seconds after VisualDestroy. It skips the pool return when the definition or its
    /// prefab is missing, because the prefab is the pool key.
    /// </summary>
    private void ReturnToPool() {
        if (m_definition == null || m_definition.m_projectilePrefab == null || gameObject == null)
            return;
        Game.Instance.PooledDestroy(m_definition.m_projectilePrefab.gameObject, gameObject);
    }
}
