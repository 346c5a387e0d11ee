/*
 * Defines steering and suspension tuning assets, a damped spring for body motion, and per-wheel
 * state for a car. CarSpring moves its current value toward a desired value on each Update call
 * and clamps the result. CarWheel keeps the wheel, skid and shadow transforms given to SetNodes.
 * It raycasts down to find ground, gutters and surface type, lifts its nodes while on a gutter,
 * and owns at most one live skid effect at a time. Wheels read tuning through the parent car's
 * suspension settings and visual properties.
 */
using UnityEngine;
using System;
using System.Linq;

/// <summary>
/// Steering tuning only, grouped by inspector headers into input, physics, visual wheel turn and
/// road correction values.
/// </summary>
public class PropCarSteering : ScriptableObject
{
    [Header("Input")]
    public float m_steerVMoveRate = 0.5f;
    public float m_letGoFollowFactor = 1;
    public float m_buttonTurnScale = 0.3f;
    public AnimationCurve m_turnVsSpeedFactor;
    [SerializeField]
    public float m_inAirFactor = 0.3f;
    [Header("Physics")]
    public float m_turnRate = 500f;
    public float m_maxTurn = 50f;
    public AnimationCurve m_breakTraction;
    public float m_breakTractionVelFactor= 0.5f;
    public float m_breakTractionSteerFix = 5f;
    public float m_breakTractionRecover = 3f;
    [Header("Visual")]
    public float m_wheelSteerTurn = 30;
    [Header("Road correction")]
    public float m_correctionMaxDistance = 4;
    public float m_correctionMaxAngle = 10;
    public float m_correctionRate = 1;
}
/// <summary>
/// Suspension tuning covering several groups. It holds visual lift and crunch amounts, and
/// stiffness, damping and mass for roll, pitch and gutter bob springs. It also holds acceleration
/// limits, gutter response, reaction to the rigidbody, and in-air spring factors.
/// </summary>
public class PropCarSuspension : ScriptableObject
{
    public enum SuspensionHeight
    {
        Normal,
        Lowered,
        Raised,
    }
    [Header("Visual")]
    public float m_bodyOffset;
    public AnimationCurve m_pitchCurve;
    public AnimationCurve m_rollCurve;

    public float m_liftFront = 0.1f;
    public float m_crunchBack = 0.01f;
    public float m_liftBack = 0.1f;
    public float m_crunchFront = 0.01f;
    public float m_liftRoll = 0.1f;
    public float m_crunchRoll = 0.01f;
    public float m_bobAmount = 1;
    [Header("Spring physics - roll")]
    public float m_rollStiffness = 1;
    public float m_rollDamping = 0.8f;
    public float m_rollMass = 20;
    [Header("Spring physics - pitch")]
    public float m_pitchStiffness = 1;
    public float m_pitchDamping = 0.8f;
    public float m_pitchMass = 20;
    [Header("Spring physics - gutter bob")]
    public float m_gutterBobStiffness = 1;
    public float m_gutterBobDamping = 0.8f;
    public float m_gutterBobMass = 20;

    [Header("Physics")]
    public float m_minAcceleration = 0.1f;
    public float m_maxAcceleration = 10;
    public float m_maxDeceleration = 25;
    public float m_enhanceRoll = 3;
    [Header("Gutters")]
    public float m_gutterHeight = 0.1f;
    public float m_gutterBobAmount = 0.1f;
    public float m_gutterRoll = 1;
    public float m_gutterPitch = 1;
    public float m_gutter13WheelFactor = 0.7f;
    [Header("Reaction to car rigidbody")]
    public float m_rotationPitchFactor = 1;
    public float m_rotationRollFactor = 0.5f;
    public float m_bobYChangeFactor = 1;
    [Header("In air spring changes")]
    public float m_inAirDampeningFactor = 3;
    public float m_inAirStiffnessFactor = 1;
}

/// <summary>
/// A one-dimensional damped spring. The Range attributes only limit inspector sliders to -1..1,
/// while Update lets the current value reach ±1.5.
/// </summary>
[Serializable]
public class CarSpring
{
    /// <summary>
    /// Not serialized, so it starts at zero whenever the object is created or deserialized.
    /// </summary>
    private float m_velocity;

    [SerializeField]
    [Range(-1, 1)]
    private float m_currentValue;
    [SerializeField]
    [Range(-1, 1)]
    public float m_desiredValue;

    public void Reset()
    {
        m_velocity = 0;
        m_currentValue = 0;
        m_desiredValue = 0;
    }
    /// <summary>
    /// Becomes true once either value leaves -1..1. Update can leave the current value up to ±1.5,
    /// so this can be true during normal running.
    /// </summary>
    public bool IsOutOfRange()
    {
        return m_currentValue < -1 || m_currentValue > 1 || m_desiredValue < -1 || m_desiredValue > 1;
    }
    /// <summary>
    /// A wider check at ±5. Update alone never pushes the current value past ±1.5, so only values
    /// set from outside Update can make this true.
    /// </summary>
    public bool IsCompletelyOutOfRange()
    {
        return m_currentValue < -5 || m_currentValue > 5 || m_desiredValue < -5 || m_desiredValue > 5;
    }
    public float CurrentValue { get { return m_currentValue; } }
    /// <summary>
    /// Sets position and velocity directly, to be used by the next Update. The desired value is
    /// left unchanged.
    /// </summary>
    public void OverrideOnce(float currentValue, float velocity)
    {
        m_currentValue = currentValue;
        m_velocity = velocity;
    }

    public void SetDesired(float val)
    {
        m_desiredValue = val;
    }
    /// <summary>
    /// Semi-implicit Euler step: velocity changes by force over mass on each call, not scaled by
    /// frame time, and position then moves by the new velocity times Time.deltaTime. Example: with
    /// stiffness 1, damping 0.8, mass 20, current 0, desired 1 and velocity 0, force is 1 and
    /// velocity becomes 0.05. At a deltaTime of 0.02, current becomes 0.001.
    /// </summary>
    public void Update(float stiffness, float damping, float mass)
    {
        float force = -stiffness * (m_currentValue - m_desiredValue);
        float dampening = -m_velocity * damping;

        m_velocity += (force + dampening) / mass;

        // Small velocities snap to zero so the spring comes to rest instead of creeping. The 0.05
        // from the example above is kept.
        if (Mathf.Abs(m_velocity) < 0.003f)
            m_velocity = 0;

        m_currentValue += m_velocity * Time.deltaTime;

        // Keeps the output bounded even with a large desired value or override.
        m_currentValue = Mathf.Clamp(m_currentValue, -1.5f, 1.5f);

    }

}

/// <summary>
/// Per-wheel state owned by a Car. Construct it with its index and parent, then call SetNodes
/// before any member that touches the transforms.
/// </summary>
public class CarWheel
{
    /// <summary>
    /// First and FrontLeft both equal 0, so the four wheels are 0 to 3 and Max is 4, usable as a
    /// count or loop bound.
    /// </summary>
    public enum Index
    {
        First,
        FrontLeft = 0,
        FrontRight,
        BackLeft,
        BackRight,
        Max
    };
    /// <summary>
    /// One bit per wheel: FrontLeft 1, FrontRight 2, BackLeft 4, BackRight 8. Front is 3, Back is
    /// 12 and All is 15.
    /// </summary>
    [Flags]
    public enum IndexFlags
    {
        None = 0,

        FrontLeft = 1,
        FrontRight = FrontLeft << 1,
        Front = FrontLeft | FrontRight,

        BackLeft = 1 << 2,
        BackRight = BackLeft << 1,
        Back = BackLeft | BackRight,

        All = 1 + 2 + 4 + 8,
    };

    /// <summary>
    /// Height above the skid point that the visual ray starts from while the wheel is already on a
    /// gutter.
    /// </summary>
    const float gutterRayHeight = 0.05f;

    private CarWheel.Index m_index;
    private Car m_parent;
    private Transform m_node;
    private Transform m_skidNode;
    private Transform m_shadowNode;
    /// <summary>
    /// Rest local positions captured in SetNodes. UpdateCollisionVisual restores them, or offsets
    /// their y by the gutter height.
    /// </summary>
    Vector3 m_nodeStartPosition;
    Vector3 m_skidNodeStartPosition;
    private bool m_isUpOnGutter = false;
    private bool m_isOnGround = false;
    string m_groundType = Tags.Ground;
    private Transform m_currentSkidEffect = null;
    private Transform m_specialParticleNode = null;
    /// <summary>
    /// Reusable two-slot buffer for RaycastNonAlloc, so no array is allocated per call and at most
    /// two hits are examined.
    /// </summary>
    private RaycastHit[] m_groundHits = { new RaycastHit(), new RaycastHit() };

    public CarWheel(CarWheel.Index index, Car parent)
    {
        m_index = index;
        m_parent = parent;
    }
    public void SetNodes(Transform node, Transform skid, Transform shadow)
    {
        m_node = node;
        m_skidNode = skid;
        m_shadowNode = shadow;
        // A wheel shown in a masked UI list hides its shadow.
        if(m_parent.ForMaskedUIList)
        {
            m_shadowNode.gameObject.SetActive(false);
        }
        m_nodeStartPosition = m_node.localPosition;
        m_skidNodeStartPosition = m_skidNode.localPosition;
    }
    public bool IsUpOnGutter { get { return m_isUpOnGutter; } }
    public bool IsOnGround { get { return m_isOnGround; } }
    public Transform Node { get { return m_node; } }
    public string OnGroundType { get { return m_groundType; } }
    /// <summary>
    /// The ray starts one gutter height above the skid point and reaches three gutter heights down.
    /// With 0.1, it tests from 0.1 above to 0.2 below the skid point, against the Ground and
    /// HigherGround layers.
    /// </summary>
    public void UpdateCollision(float gutterHeight)
    {
        Ray ray = new Ray(SkidNodePosition + new Vector3(0, m_parent.SuspensionSettings.m_gutterHeight), Vector3.down);

        m_isOnGround = Physics.Raycast(ray, m_parent.SuspensionSettings.m_gutterHeight * 3, (1 << Layers.Ground) | (1 << Layers.HigherGround));
    }

    /// <summary>
    /// Replaces any existing special particle, and passing null only removes it. The new instance
    /// is placed at the wheel node with the prefab's position and rotation added as offsets. It is
    /// parented to the node so it follows the wheel.
    /// </summary>
    public void SetSpecialParticle(Transform particle)
    {
        if (m_specialParticleNode != null)
        {
            GameObject.Destroy(m_specialParticleNode.gameObject);
            m_specialParticleNode = null;
        }
        if (particle != null)
        {
            m_specialParticleNode = GameObject.Instantiate(particle, m_node.transform.position + particle.transform.position, m_node.rotation * particle.rotation, m_node);
        }
    }

    /// <summary>
    /// The ray origin is gutterRayHeight above the skid point while on a gutter, or gutterHeight
    /// plus that when off it. The gutter flag and ground type are reset before the hits rebuild
    /// them.
    /// </summary>
    public void UpdateCollisionVisual(float gutterHeight)
    {
        Ray ray = new Ray(SkidNodePosition + (IsUpOnGutter ? new Vector3(0, gutterRayHeight) : new Vector3(0, gutterHeight + gutterRayHeight)), Vector3.down);

        m_isUpOnGutter = false;
        m_groundType = Tags.Ground;
        int hits = Physics.RaycastNonAlloc(ray, m_groundHits, float.MaxValue, (1 << Layers.HigherGround) | (1 << Layers.SkidCollision));
        // A HigherGround hit marks the wheel as on a gutter, and a SkidCollision hit sets the
        // ground type to that collider's tag. Without a SkidCollision hit, the type stays
        // Tags.Ground.
        for (int k = 0; k < hits; k++)
        {
            if (m_groundHits[k].collider.gameObject.layer == Layers.HigherGround)
                m_isUpOnGutter = true;
            else if (m_groundHits[k].collider.gameObject.layer == Layers.SkidCollision)
                m_groundType = m_groundHits[k].collider.tag;
        }

        // Example: with gutterHeight 0.1 and a rest local y of 0.3, both the wheel and skid nodes
        // move to y 0.4. Off the gutter they return to their full rest positions.
        if (m_isUpOnGutter)
        {
            m_node.localPosition = new Vector3(m_node.localPosition.x, m_nodeStartPosition.y + gutterHeight, m_node.localPosition.z);
            m_skidNode.localPosition = new Vector3(m_skidNode.localPosition.x, m_skidNodeStartPosition.y + gutterHeight, m_skidNode.localPosition.z);
        }
        else
        {
            m_node.localPosition = m_nodeStartPosition;
            m_skidNode.localPosition = m_skidNodeStartPosition;
        }
        // The shadow copies the wheel node's local y, so it rises and falls with gutter lifts.
        m_shadowNode.localPosition = new Vector3(m_shadowNode.localPosition.x, m_node.localPosition.y, m_shadowNode.localPosition.z);

        // A live skid effect has its key switched to the current surface type.
        if (m_currentSkidEffect != null)
        {
            m_currentSkidEffect.GetComponent<ParticleSwapKey>().SetKey(m_groundType);
        }
    }

    public void SetRotation(Quaternion rotation)
    {
        m_node.localRotation = rotation;
    }
    public void SetShadowScale(Vector3 scale)
    {
        m_shadowNode.localScale = scale;
    }

    public Transform SkidNode { get { return m_skidNode; } }
    /// <summary>
    /// For monster trucks the point is lowered by PropVisual.m_monsterChassisLift, which is 0.4 by
    /// default, so ground rays start that much lower.
    /// </summary>
    public Vector3 SkidNodePosition
    {
        get
        {
            if (m_parent.IsMonster)
            {
                return m_skidNode.position - new Vector3(0, m_parent.PropVisual.m_monsterChassisLift, 0);
            }
            else
                return m_skidNode.position;
        }
    }
    public Vector3 NodePosition { get { return m_node.position; } }
    /// <summary>
    /// Unit vector from this wheel toward the other wheel on the same axle. Index.First has the
    /// same value as FrontLeft, so that case handles the front left wheel. Any other index returns
    /// zero.
    /// </summary>
    public Vector3 NodeRight
    {
        get
        {
            switch (m_index)
            {
                case Index.First:
                    return (m_parent.GetWheel(Index.FrontRight).NodePosition - NodePosition).normalized;
                case Index.FrontRight:
                    return (m_parent.GetWheel(Index.First).NodePosition - NodePosition).normalized;
                case Index.BackLeft:
                    return (m_parent.GetWheel(Index.BackRight).NodePosition - NodePosition).normalized;
                case Index.BackRight:
                    return (m_parent.GetWheel(Index.BackLeft).NodePosition - NodePosition).normalized;
                default:
                    return Vector3.zero;
            }
        }

    }

    public bool IsSkidding
    {
        get { return m_currentSkidEffect != null; }
    }
    /// <summary>
    /// Creates a skid effect only when none is active and parents it to the skid node in local
    /// space. It removes its SelfDestroy component so the effect persists while attached.
    /// </summary>
    public void EnsureSkid(Transform effect)
    {
        if (m_currentSkidEffect == null)
        {
            m_currentSkidEffect = GameObject.Instantiate(effect);
            m_currentSkidEffect.name = "Skid";
            m_currentSkidEffect.SetParent(m_skidNode, false);
            GameObject.Destroy(m_currentSkidEffect.GetComponent<SelfDestroy>());
        }
    }

    /// <summary>
    /// Stops the active skid and moves it under another parent, keeping its world pose. It then
    /// clears the reference so the next EnsureSkid makes a fresh one. It needs an active skid,
    /// since the reference is used without a check.
    /// </summary>
    public void ReparentSkid(Transform parent)
    {
        m_currentSkidEffect.GetComponent<ParticleSwapKey>().Stop();
        m_currentSkidEffect.SetParent(parent, true);
        m_currentSkidEffect = null;
    }
}
