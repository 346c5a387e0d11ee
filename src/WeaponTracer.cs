/*
 * Animates one pooled hit-scan tracer whose public fields are set by the code that spawns it.
 * Update first counts down m_delay. On the frame the delay expires, it reads spawn point m_index
 * from m_weaponVisualDef, aims, and plays the shoot effect, per-shot force and fire sound. Later
 * frames advance the head by m_tracerSpeed, scale the streak on z, report the hit once, and at the
 * end stop the particles and start ReturnToPool. OnEnable clears the progress flags for reuse but
 * leaves m_locked set.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Pooled hit-scan tracer. A streak that grows from the barrel, reaches the target, then shrinks
/// into it. The hit is reported once, when the head reaches the target.
/// </summary>
public class WeaponTracer : MonoBehaviour {
    public Vector3 m_start;
    public Vector3 m_destination;

    public WeaponProperties m_definition;

    public Transform m_startNode;
    /// <summary>
    /// Must be positive for the launch step to run. With zero, m_start and the rotation stay as the
    /// spawner set them.
    /// </summary>
    public float m_delay;

    /// <summary>
    /// World-space offset added to the target's position every frame, so the tracer follows a
    /// moving car.
    /// </summary>
    public Vector3 m_offset;

    public Car m_target;
    public WeaponInstance.HitType m_hitType;

    public int m_points;

    public Car m_source;

    public WeaponVisual m_weaponVisualDef;

    /// <summary>
    /// Index into m_weaponVisualDef.m_spawnTransforms, so it must be in range there.
    /// </summary>
    public int m_index;

    /// <summary>
    /// Distance the head has travelled from m_start.
    /// </summary>
    float m_rayDistance = 0;

    bool m_finished = false;

    private bool m_playedVHit = false;

    private bool m_locked = false;

    void OnEnable() {
        m_rayDistance = 0;
        m_finished = false;
        m_playedVHit = false;
    }

    public ParticleSystem m_particleSystem;

    public void Lock() {
        m_locked = true;
        foreach (ParticleSystem group in transform.GetComponentsInChildren<ParticleSystem>()) {
            group.Pause();
        }
    }


    void Update() {
        if (m_finished || Time.deltaTime == 0.0f || m_locked)
            return;

        if (m_delay > 0.0f) {
            m_delay -= Time.deltaTime;

            if (m_delay <= 0.0f) {
                if (m_weaponVisualDef != null) {
                    if (m_target != null) {
                        m_destination = m_target.transform.position + m_offset;
                        transform.position = m_destination;
                    }

                    m_start = m_weaponVisualDef.m_spawnTransforms[m_index].position;
                    transform.rotation = Quaternion.LookRotation((m_destination - m_weaponVisualDef.m_spawnTransforms[m_index].transform.position).normalized);

                    if (m_definition.m_playShootEffectEveryTracer) {
                        Game.Instance.TryPooledInstantiateSelfReturn(m_definition.m_fireVisual, m_weaponVisualDef.m_instantiateFireVisualParent, m_weaponVisualDef.m_spawnTransforms[m_index].position, m_definition.m_fireVisual.rotation * m_weaponVisualDef.m_spawnTransforms[m_index].rotation);
                    }

                    if (m_definition.m_fireForceEffectIndividual != null && m_target != null) {
                        m_source.ApplyForceEffect(m_definition.m_fireForceEffectIndividual, m_source.HitDirectionVectorFrom(m_target));

                        if (m_source == Car.LocalPlayerCar) {
                            Game.Instance.Camera.ApplyForceEffect(m_definition.m_fireForceEffectIndividual);
                        }
                    }

                    m_definition.m_fireAudioLink.Play(m_weaponVisualDef.m_spawnTransforms[m_index]);
                }
            }
            return;
        }

        if (m_target != null) {
            m_destination = m_target.transform.position + m_offset;
            transform.position = m_destination;

            if (m_weaponVisualDef != null) {
                transform.rotation = Quaternion.LookRotation((m_destination - m_weaponVisualDef.m_spawnTransforms[m_index].transform.position).normalized);
            }
        }

        float distance = 0;
        // length is the shot's own distance, and distance is the whole run until the tail arrives.
        // It is twice length below m_maxTracerLength and otherwise length plus that maximum; for
        // example, 10 and 1.5 give 11.5.
        float length = (m_destination - m_start).magnitude;

        if (length < m_definition.m_maxTracerLength) {
            distance = length * 2;
        }
        else {
            distance = length + m_definition.m_maxTracerLength;
        }

        // The head stays at the destination while the tail catches up.
        if (m_rayDistance >= length) {
            transform.position = m_start + length * (m_destination - m_start).normalized;
        }
        else {
            transform.position = m_start + m_rayDistance * (m_destination - m_start).normalized;
        }

        float laserLength = m_rayDistance;

        // For a short shot the shrink is a fraction of the run: length 1 gives distance 2, and at
        // m_rayDistance 1.5 the ratio of 0.75 gives 0.5.
        if (length < m_definition.m_maxTracerLength && laserLength >= length) {
            float ratio = m_rayDistance / distance;

            laserLength = 1 - (ratio - 0.5f) * 2;

        }
        else if (length >= m_definition.m_maxTracerLength && laserLength >= length) {
            // For a long shot the streak is what is left of the run, so at 10.5 of 11.5 it is 1.0.
            // Before arrival the streak is the distance travelled, capped just below.
            laserLength = distance - m_rayDistance;
        }

        if (laserLength > m_definition.m_maxTracerLength) {
            laserLength = m_definition.m_maxTracerLength;
        }


        transform.localScale = new Vector3(1, 1, laserLength);

        m_rayDistance += Time.deltaTime * m_definition.m_tracerSpeed;

        // Covering the full length is when the head reaches the target, so the hit lines up with
        // the visual impact.
        if (!m_playedVHit && m_rayDistance >= length) {
            m_playedVHit = true;
            if (m_target != null) {
                m_target.DoWeaponVisualHit(m_definition, m_hitType, m_points, m_source, m_destination, 0);
            }
        }

        // Finishing sets z scale to 0 and m_finished, so Update stops and ReturnToPool starts only
        // once.
        if (m_rayDistance >= distance) {
            m_finished = true;
            transform.localScale = new Vector3(1, 1, 0);
            if (m_particleSystem != null) {
                m_particleSystem.Stop();
            }
            StartCoroutine(ReturnToPool());
        }
    }

    /// <summary>
    /// Clears the local player's target arrow at once, then waits two seconds before returning the
    /// object to the pool keyed by m_visualTracer.
    /// </summary>
    public IEnumerator ReturnToPool() {
        if(m_source == Car.LocalPlayerCar && m_target != null)
            m_target.TargetRing.GetComponent<TargetRingNewAnimations>().RemoveArrowObject();

        yield return new WaitForSeconds(2.0f);

        Game.Instance.PooledDestroy(m_definition.m_visualTracer.gameObject, gameObject);
    }
}
