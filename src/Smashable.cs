/*
 * Implements a breakable prop that a car smashes and that later regrows. ThrowObjects hides the
 * intact mesh and collider, launches the debris rigidbodies (each shrunk and reset by
 * ScaleDebris), and awards combos, score, a gem and a token. ResetObject starts
 * ResetObjectInternal, which waits until the prop is off camera, regrows it along a scale curve
 * and turns collision back on. The SmashedState field tracks this cycle, and ResetObject only
 * proceeds from SMASHED, so repeated calls cannot start a second regrow. ResetForUI restores the
 * prop at once, with no camera check and no animation.
 */
using UnityEngine;
using System.Collections;
using DarkTonic.MasterAudio;

public class Smashable : MonoBehaviour
{
    #region Fields
    /// <summary>
    /// The cycle is ALIVE, then SMASHED (set by ThrowObjects), then RECOVERING (set by
    /// ResetObject), then APPEARING (once the prop is off screen), then ALIVE again.
    /// </summary>
    public enum SmashedState
    {
        ALIVE,
        SMASHED,
        RECOVERING,
        APPEARING
    }

    //Inspector
    [SerializeField, Header("Hookups")] private Rigidbody[] m_physicsObjects = null;
    [SerializeField] private BoxCollider m_smashableCollider;
    [SerializeField] private MeshRenderer m_smashableMesh = null;
    [SerializeField] private GameObject m_smashParticle;
    [SerializeField] private Transform m_smashParticleLocation;
    [SerializeField] private Vector3 m_explosiveForceLocationVector;
    [MasterAudioBusGroup("Smashable")] [SerializeField]
    private MasterAudioLink m_audioLink = new MasterAudioLink();

    [SerializeField, Header("Smashable Properties")] public string m_typeId;
    [SerializeField] private SmashableProperties m_smashProps;
    [SerializeField] public MinMax m_collectibles;
    [SerializeField] private float m_collisionImpact;
    [SerializeField] private TokenCollectibleMode m_tokenCollectibleMode;
    [SerializeField] public int m_points;

    /// <summary>
    /// Defaults to ALIVE, the first enum value, so ResetObject does nothing until the prop has been
    /// smashed.
    /// </summary>
    private SmashedState m_smashed;
    private bool m_gemSpawner;
    private MeshRenderer m_renderer = null;
    /// <summary>
    /// Captured from the intact mesh in ThrowObjects and then applied to every debris piece once
    /// its white flash ends.
    /// </summary>
    private Material m_originalMaterial;

    [HideInInspector] public System.Action<Car> SmashCallback;
    [HideInInspector] public System.Action RespawnCallback;

    public enum TokenCollectibleMode
    {
        Random,
        AlwaysCollectibles,
        AlwaysTokens
    }
    [HideInInspector] public GameObject m_gemBeacon;

    /// <summary>
    /// Sent to the network as a short when smashed and stored on spawned gems, so it must fit in 16
    /// bits to arrive unchanged.
    /// </summary>
    private int m_guid;

    public SmashedState GetSmashedState { get { return m_smashed; } }
    public bool AllowsRewards { get { return m_smashProps.m_allowRewards; } }
    public int PointsToAward { get { return m_points; } }

    #endregion

    void Start()
    {
        // Start runs after the component is enabled, so a SetGemSpawner(true) call made before
        // Start is overwritten here.
        m_gemSpawner = false;
    }

    public void SetUniqueID(int guid)
    {
        m_guid = guid;
    }

    public int GetUniqueID()
    {
        return m_guid;
    }

    public void SetGemSpawner(bool b)
    {
        m_gemSpawner = b;
    }

    IEnumerator RespawnTutorial()
    {
        yield return new WaitForSeconds(10f);
        // Passing false keeps the on-screen wait, so the tutorial prop may come back later than 10
        // seconds after the smash.
        ResetObject(false);
    }

    public void ThrowObjects(Vector3 forceDirection, float forceAmount, Car collidingCar)
    {
        // The state is set before the null guard, so even an early return leaves the prop eligible
        // for ResetObject.
        m_smashed = SmashedState.SMASHED;

        StopCoroutine("ResetObjectInternal");

        //HACK: The smashable can be destroyed between the checks. Cause of Nullrefs down the line in ThrowObjects.
        if (collidingCar == null || Car.LocalPlayerCar == null)
            return;

        if (SceneManagerHelper.ActiveSceneName == "tutorial")
            StartCoroutine(RespawnTutorial());

        //Award combos
        if (collidingCar.IsLocal)
        {
            if (m_smashProps.m_allowRewards)
                collidingCar.SmashedSmashableNetwork((short)m_guid);

            if (collidingCar == Car.LocalPlayerCar)
            {
                //Smashable combos
                Bootstrap.Instance.ComboManager.AddCombo("smashable", gameObject.GetInstanceID(), 1);
                if (!string.IsNullOrEmpty(m_typeId))
                    Bootstrap.Instance.ComboManager.AddCombo(m_typeId, gameObject.GetInstanceID(), 1);
            }
        }

        //Set smashable object state
        m_originalMaterial = m_smashableMesh.sharedMaterial;
        m_smashableCollider.enabled = false;

        //Instantiate Particles
        if (Car.LocalPlayerCar.ForUI)
        {
            // The UI preview parents a plain instance to the particle point (worldPositionStays
            // false); gameplay instead takes a pooled copy placed at that point's world position
            // with no parent.
            Instantiate(m_smashParticle.gameObject, m_smashParticleLocation, false);
        }
        else
        {
            Game.Instance.TryPooledInstantiateSelfReturn(m_smashParticle.transform, null, m_smashParticleLocation.position, Quaternion.identity);
        }

        if (collidingCar == Car.LocalPlayerCar)
        {
            // Scales the hit feedback by the prop's impact factor, e.g. forceAmount 10 and
            // m_collisionImpact 0.5 give 5.
            m_smashProps.m_hitForceEffect.Apply(collidingCar, forceAmount * m_collisionImpact);
        }

        //Break apart the object, activate the physics objects and apply force
        foreach (Rigidbody r in m_physicsObjects)
        {
            r.gameObject.SetActive(true);

            // Per piece: push = forceAmount × random multiplier along forceDirection plus per-axis
            // jitter. E.g. direction (0,0,1), jitter (0.1,-0.2,0.05), forceAmount 10 and
            // multiplier 1.5 give 15 × (0.1,-0.2,1.05) = (1.5,-3,15.75).
            float forceModifier = forceAmount * m_smashProps.m_debrisDirectionForceMultiplier.Random();

            Vector3 thrust = new Vector3(m_smashProps.m_debrisDirectionJitter.Random(),
                m_smashProps.m_debrisDirectionJitter.Random(), m_smashProps.m_debrisDirectionJitter.Random());
            thrust += forceDirection;

            //Apply random attributes
            r.AddTorque(m_smashProps.m_rotationJitter.Random(), m_smashProps.m_rotationJitter.Random(), m_smashProps.m_rotationJitter.Random());
            r.AddForce(forceModifier * thrust);

            //Apply exploding force
            r.AddExplosionForce(m_smashProps.m_explosiveForce.Random(), m_explosiveForceLocationVector + transform.position,
                m_smashProps.m_explosiveForceRadius);
            // Runs after m_originalMaterial is captured above, because ScaleDebris restores that
            // material once the flash ends.
            StartCoroutine(ScaleDebris(r));
        }

        //Disable big chunk
        m_smashableMesh.enabled = false;

        //Disable all shards within the big chunk
        foreach (Transform t in m_smashableMesh.transform)
        {
            t.gameObject.SetActive(false);
        }

        m_audioLink.Play(transform);

        if (SmashCallback != null)
            SmashCallback(collidingCar);

        // Preview cars and reward-less props stop here, so they also never reach the line below
        // that hides the gem beacon.
        if (Car.LocalPlayerCar.ForUI || !m_smashProps.m_allowRewards)
            return;

        //Collectible bonuses
        bool showToken = false;

        // Only the local player's car below its token cap can get a token naturally; the mode
        // checks below override this result either way.
        if (collidingCar == Car.LocalPlayerCar && collidingCar.Tokens < collidingCar.PropCurrency.m_maxTokens)
        {
            showToken = collidingCar.NextTokenReady;
        }

        if (m_tokenCollectibleMode == TokenCollectibleMode.AlwaysCollectibles)
        {
            showToken = false;
        }
        else if (m_tokenCollectibleMode == TokenCollectibleMode.AlwaysTokens)
        {
            // AlwaysTokens ignores the token cap and NextTokenReady, and applies to non-local cars
            // too.
            showToken = true;
        }

        //Score Bonuses
        if (collidingCar.IsLocal)
        {
            // Base points pass through the score upgrade and then through smashable perks keyed by
            // m_typeId; nothing is awarded if the result is 0 or less.
            int points = (int) collidingCar.GetUpgradeMultiplied(m_points, Upgrade.UpgradeFunction.Slot.Score);
            points = collidingCar.GetPerkIntValue(points, PerkDefinition.PerkItem.ApplyTo.Smashables, "Points", m_typeId);
            if (points > 0)
            {
                if (collidingCar.LeaderboardPosition == 1)
                {
                    // For a first-placed car, points are multiplied by the FirstPlace perk value
                    // computed from a base of 2.
                    points *= collidingCar.GetPerkIntValue(2, PerkDefinition.PerkItem.ApplyTo.Score, "FirstPlace");
                }

                collidingCar.AddScore(points, Car.ScoreSource.Smashable);
                if (collidingCar == Car.LocalPlayerCar)
                {
                    Game.Instance.m_hitMessage.CreateMessage(points, WeaponInstance.HitType.Hit, Car.LocalPlayerCar.transform, Vector3.zero, false);

                    Bootstrap.Instance.ComboManager.AddCombo("smashPoints", gameObject.GetInstanceID(), points);
                    Bootstrap.Instance.MissionManager.Smash(m_typeId);
                }
            }
            if (collidingCar == Car.LocalPlayerCar && m_gemSpawner)
            {
                // Cleared before spawning, so a second smash before the flag is set again spawns
                // no second gem.
                m_gemSpawner = false;

                SmashableMaster.Instance.ClearGemMarker(this);
                var gem = Game.Instance.PooledInstantiate(m_smashProps.m_gemProps.m_collectiblePrefab.gameObject, m_smashParticleLocation, m_smashParticleLocation.position, m_smashParticleLocation.rotation).GetComponent<Collectible>();
                gem.SetUpCollectible(collidingCar, forceDirection, m_smashProps.m_gemProps, false, m_smashProps.m_gemProps.m_collectiblePrefab.gameObject);
                // Uses the inverse of the parent's scale, e.g. parent scale (2,2,2) gives
                // (0.5,0.5,0.5). This needs the smashable to have a parent.
                gem.transform.localScale = new Vector3(1f / transform.parent.localScale.x, 1f / transform.parent.localScale.y, 1f / transform.parent.localScale.z);

                gem.m_isForToken = false;
                gem.m_smashableIndex = m_guid;

                if (m_smashProps.m_gemEffect != null)
                {
                    Game.Instance.TryPooledInstantiateSelfReturn(m_smashProps.m_gemEffect, null, transform.position, m_smashProps.m_gemEffect.rotation);
                }
            }
        }

        if (m_gemBeacon != null)
            m_gemBeacon.SetActive(false);

        if (showToken)
        {
            var token = Game.Instance.PooledInstantiate(m_smashProps.m_tokenProps.m_collectiblePrefab.gameObject, m_smashParticleLocation, m_smashParticleLocation.position, m_smashParticleLocation.rotation).GetComponent<Collectible>();
            token.SetUpCollectible(collidingCar, forceDirection, m_smashProps.m_tokenProps, false, m_smashProps.m_tokenProps.m_collectiblePrefab.gameObject);
            token.transform.localScale = new Vector3(1f / transform.parent.localScale.x, 1f / transform.parent.localScale.y, 1f / transform.parent.localScale.z);

            token.m_isForToken = true;

            if (m_smashProps.m_tokenEffect != null)
            {
                Game.Instance.TryPooledInstantiateSelfReturn(m_smashProps.m_tokenEffect, null, transform.position, m_smashProps.m_tokenEffect.rotation);
            }

            // Consumes the pending token, so the next natural token needs NextTokenReady to be set
            // again.
            collidingCar.NextTokenReady = false;

            if (SceneManagerHelper.ActiveSceneName == "tutorial")
                Game.Instance.m_tutorialMessagesManager.RespondToToken();
        }
    }

    /// <summary>
    /// Shrinks one debris piece along the debris scale curve and then parks it, inactive, at its
    /// original local pose so the next smash can reuse it.
    /// </summary>
    IEnumerator ScaleDebris(Rigidbody r)
    {
        float timer = 0f;
        var debrisTimer = m_smashProps.m_debrisTime.Random();
        var startScale = r.transform.localScale;
        var startRotation = r.transform.localRotation;
        var startPosition = r.transform.localPosition;
        var meshRenderer = r.gameObject.GetComponent<MeshRenderer>();

        while (timer < debrisTimer)
        {
            // For the first m_whiteFlashTime seconds the piece shows the flash material; after
            // that it goes back to the captured material. The inequality checks avoid reassigning
            // every frame.
            if (timer < m_smashProps.m_whiteFlashTime && meshRenderer.sharedMaterial != m_smashProps.m_whiteFlashMaterial)
            {
                meshRenderer.sharedMaterial = m_smashProps.m_whiteFlashMaterial;
            }
            else if (timer > m_smashProps.m_whiteFlashTime && meshRenderer.sharedMaterial != m_originalMaterial)
            {
                meshRenderer.sharedMaterial = m_originalMaterial;
            }

            // The curve is sampled at normalized time, e.g. debrisTimer 2 and timer 1 evaluate it
            // at 0.5.
            r.transform.localScale = Vector3.Lerp(Vector3.zero, startScale, m_smashProps.m_debrisScale.Evaluate(timer / debrisTimer));
            timer += Time.deltaTime;
            yield return null;
        }

        r.gameObject.SetActive(false);
        r.transform.localScale = startScale;
        r.transform.localRotation = startRotation;
        r.transform.localPosition = startPosition;
        // Clearing the velocities stops stale motion when the piece is reactivated by a later
        // smash.
        r.velocity = Vector3.zero;
        r.angularVelocity = Vector3.zero;
        yield break;
    }

    public void ResetObject(bool force = false)
    {
        // Ignores props that are ALIVE or already regrowing, so overlapping calls (tutorial timer
        // and external reset) start only one regrow.
        if (m_smashed != SmashedState.SMASHED)
            return;

        m_smashed = SmashedState.RECOVERING;
        StartCoroutine(ResetObjectInternal(force));
    }

    IEnumerator ResetObjectInternal(bool force)
    {
        float timer = 0f;

        // Looked up lazily on this GameObject; its bounds decide visibility, which can differ from
        // m_smashableMesh if that renderer sits elsewhere.
        if (m_renderer == null)
            m_renderer = GetComponent<MeshRenderer>();

        if (!force)
        {
            //Check if it's on screen
            while (true)
            {
                Plane[] planes = GeometryUtility.CalculateFrustumPlanes(Game.Instance.Camera.Camera);

                // While the bounds intersect the camera frustum, the check is repeated every 4
                // seconds, so the prop never regrows in view unless force is true.
                if (GeometryUtility.TestPlanesAABB(planes, m_renderer.bounds))
                    yield return new WaitForSeconds(4f);
                else
                    break;
            }
        }

        m_smashed = SmashedState.APPEARING;

        if (RespawnCallback != null)
            RespawnCallback();

        //Reset smashable object
        var startScale = this.transform.localScale;
        m_smashableMesh.enabled = true;
        foreach (Transform t in m_smashableMesh.transform)
        {
            t.gameObject.SetActive(true);
        }

        while (timer < m_smashProps.m_respawnAnimationTime)
        {
            // LerpUnclamped lets curve values above 1 overshoot, e.g. 1.2 gives 120% of the start
            // scale before settling.
            this.transform.localScale = Vector3.LerpUnclamped(Vector3.zero, startScale, m_smashProps.m_respawnScale.Evaluate(timer / m_smashProps.m_respawnAnimationTime));
            timer += Time.deltaTime;
            yield return null;
        }

        // The loop can stop short of the curve's end value, so the exact start scale is written
        // back here.
        this.transform.localScale = startScale;
        m_smashableCollider.enabled = true;

        if (m_gemBeacon != null)
            m_gemBeacon.SetActive(m_gemSpawner);

        m_smashed = SmashedState.ALIVE;
    }

    public void ResetForUI()
    {
        // The scale is read and written back unchanged. Debris pieces and the gem beacon are left
        // as they are.
        Vector3 startScale = transform.localScale;

        m_smashableMesh.enabled = true;

        foreach (Transform t in m_smashableMesh.transform)
        {
            t.gameObject.SetActive(true);
        }

        transform.localScale = startScale;
        m_smashableCollider.enabled = true;

        m_smashed = SmashedState.ALIVE;
    }
}
