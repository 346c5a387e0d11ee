/*
 * Spawns floating hit numbers on a canvas and animates each one in its own coroutine.
 * CreateMessage clones the hidden template, fills in the damage text or a localised miss label,
 * then starts ShowDamage. ShowDamage takes timing, scale, motion, alpha and colour from the
 * regular, critical or miss settings, places the number at the target's viewport position scaled
 * to the canvas, and each frame pushes it away from its nearest close neighbour. All live numbers
 * share m_hitPositions, which is how they find each other; each one removes itself and is
 * destroyed when its time runs out.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UIHitDamageMessages : MonoBehaviour
{
    [Header("Template Set Up")]
    [SerializeField] private UIHitNumber m_template = null;
    [SerializeField] private RectTransform m_canvas = null;
    [SerializeField] private bool m_isKilledMessage = false;

    [Header("Spread Settings")]
    [SerializeField] private float m_startPositionJitter;
    [SerializeField] private float m_minDistForSpread;
    [SerializeField] private float m_moveAwayFactor;
    [SerializeField] private float m_moveAwayFriction;
	[SerializeField] private float m_minDistanceFromEdge;
	[SerializeField] private GameObject m_crownHitObject;
	[SerializeField] private UIClampHitOverlap m_uiElementsToAvoid;
	[SerializeField] [Header("Debug Transforms")] private Transform[] _debugTransforms;

	[Header("Common")]
    [SerializeField] private AnimationCurve m_damageToScaleCurve = null;

	[Header("Regular Hit")]
	[SerializeField] private float m_regularScale;
	[SerializeField] private AnimationCurve m_regularCurve = null;
    [SerializeField] private Vector3 m_regularMoveDistance;
    [SerializeField] private AnimationCurve m_regularMoveCurve = null;
    [SerializeField] private AnimationCurve m_regularAlpha = null;
    [SerializeField] private MinMax m_regularTime;

    [Header("Critical Hit")]
    [SerializeField] private float m_critScale;
    [SerializeField] private AnimationCurve m_critCurve = null;
    [SerializeField] private Vector3 m_critMoveDistance;
    [SerializeField] private AnimationCurve m_critMoveCurve = null;
    [SerializeField] private AnimationCurve m_critAlpha = null;
    [SerializeField] private MinMax m_critTime;
    [SerializeField] private Color m_critColour;

	[Header("Miss")]
	[SerializeField] private float m_missScale;
	[SerializeField] private AnimationCurve m_missCurve = null;
	[SerializeField] private Vector3 m_missMoveDistance;
	[SerializeField] private AnimationCurve m_missMoveCurve = null;
	[SerializeField] private AnimationCurve m_missAlpha = null;
	[SerializeField] private MinMax m_missTime;
	[SerializeField] private Color m_missColour;
	[SerializeField] private string m_missLocalisation = null;

	/// <summary>
	/// Numbers now on screen; ShowDamage adds each at start and removes it at the end, and the
	/// spread step compares against every entry.
	/// </summary>
	private List<UIHitNumber> m_hitPositions = new List<UIHitNumber>();

	void OnEnable()
    {
        // The template stays hidden; its clones are shown only once ShowDamage has set them up.
        m_template.gameObject.SetActive(false);
    }

    public void CreateMessage(int damage, WeaponInstance.HitType hitType)
    {
        // Cloned under this object with its world transform kept; the clone stays inactive until
        // ShowDamage turns it on.
        UIHitNumber hitNumber = Instantiate(m_template, transform, true);

        hitNumber.m_damage.text = damage.ToString();

        if (hitType == WeaponInstance.HitType.Miss)
        {
            hitNumber.m_damage.text = I2.Loc.ScriptLocalization.Get(m_missLocalisation);
        }

        // This overload has no target, so it tracks the first debug transform and is never treated
        // as a weapon hit.
        StartCoroutine(ShowDamage(hitNumber, hitType, _debugTransforms[0], Vector3.zero, damage, false));
    }

    public void CreateMessage(int damage, WeaponInstance.HitType hitType, Transform target, Vector3 targetPosition, bool isWeaponHit = true)
    {
        UIHitNumber hitNumber = Instantiate(m_template, transform, true);     

        // Kill messages are shown as gains with a leading plus, e.g. 25 becomes "+25"; a miss
        // overwrites either form with the label.
        if (!m_isKilledMessage)
        {
            hitNumber.m_damage.text = damage.ToString();
        }
        else
        {
			hitNumber.m_damage.text = "+" + damage.ToString();
		}

		if (hitType == WeaponInstance.HitType.Miss)
		{
			hitNumber.m_damage.text = I2.Loc.ScriptLocalization.Get(m_missLocalisation);
		}

        StartCoroutine(ShowDamage(hitNumber, hitType, target, targetPosition, damage, isWeaponHit));
    }

    IEnumerator ShowDamage(UIHitNumber hitNumber, WeaponInstance.HitType hitType, Transform transformToTrack, Vector3 targetPosition, int damage, bool isWeaponHit)
    {        
        float messageTimer = 0.0f;
        float messageTime = m_regularTime.Random();
        float scale = m_regularScale;
        AnimationCurve scaleCurve = m_regularCurve;
        AnimationCurve moveCurve = m_regularMoveCurve;
        AnimationCurve alphaCurve = m_regularAlpha;
        Vector3 movement = m_regularMoveDistance;
        Color col = Color.white;
		
        // The regular settings are the defaults; a critical or a miss replaces all of them, colour
        // included.
        if (hitType == WeaponInstance.HitType.Critical)
        {
            scale = m_critScale;
            messageTime = m_critTime.Random();
            scaleCurve = m_critCurve;
            moveCurve = m_critMoveCurve;
            alphaCurve = m_critAlpha;
            movement = m_critMoveDistance;
            col = m_critColour;
        }
        else if (hitType == WeaponInstance.HitType.Miss)
        {
            scale = m_missScale;
            messageTime = m_missTime.Random();
            scaleCurve = m_missCurve;
            moveCurve = m_missMoveCurve;
            alphaCurve = m_missAlpha;
            movement = m_missMoveDistance;
            col = m_missColour;
        }

        // Weapon hits take the critical timing, scale and motion but keep the colour chosen above,
        // so a regular weapon hit stays white and a missed one keeps the miss colour.
        if (isWeaponHit)
        {
            // render like it's a crit
            scale = m_critScale;
            messageTime = m_critTime.Random();
            scaleCurve = m_critCurve;
            moveCurve = m_critMoveCurve;
            alphaCurve = m_critAlpha;
            movement = m_critMoveDistance;
        }
        else if (Car.LocalPlayerCar.LeaderboardPosition == 1)
        {
			col = new Color(1.0f, 1.0f, 0.45f, 1.0f);
			m_crownHitObject.SetActive(true);
        }

        // A tracked transform wins; the fixed position is used only when the target is null.
        Vector3 position = transformToTrack != null ? transformToTrack.position : targetPosition;

        hitNumber.gameObject.SetActive(true);
        // Viewport coordinates run from 0 to 1, so multiplying by the canvas size gives canvas
        // units, e.g. viewport (0.5, 0.25) on an 800 by 600 canvas gives (400, 150).
        hitNumber.m_desiredPos = new Vector3(Camera.main.WorldToViewportPoint(position).x * m_canvas.rect.width, Camera.main.WorldToViewportPoint(position).y * m_canvas.rect.height);
        hitNumber.m_offset.x += UnityEngine.Random.Range(-m_startPositionJitter, m_startPositionJitter);
        hitNumber.m_offset.y += UnityEngine.Random.Range(-m_startPositionJitter, m_startPositionJitter);

        if (transformToTrack == Car.LocalPlayerCar.transform)
        {
            // Numbers on the local player's own car start 80 units higher.
            hitNumber.m_offset.y += 80.0f;
        }

        m_hitPositions.Add(hitNumber);
        hitNumber.m_transformPos = transformToTrack;
        hitNumber.m_finalPosition = hitNumber.MyDesiredClampedPosition();

        Vector2 spreadVel = Vector2.zero;

        while (messageTimer < messageTime)
        {
            float t = messageTimer / messageTime;

            // The damage curve's result is capped at 5, so even very large hits grow to at most
            // five times the base scale times the time curve.
            hitNumber.gameObject.transform.localScale = Vector3.one * scaleCurve.Evaluate(t) * scale * Mathf.Min(m_damageToScaleCurve.Evaluate((float)damage), 5.0f);
            col.a = alphaCurve.Evaluate(t);
            hitNumber.m_damage.color = col;
            // This is the rise from the chosen motion vector; UIHitNumber adds it on top of the
            // base position and offset each frame.
            hitNumber.m_movePos = movement * moveCurve.Evaluate(t);

            UIHitNumber closestHit = hitNumber;
            // Starting the search at m_minDistForSpread means only neighbours closer than that
            // count, and the nearest of them is kept.
            float closestDist = m_minDistForSpread;
            bool isTooClose = false;

            for (int i = 0; i < m_hitPositions.Count; ++i)
            {
                if (Vector2.Distance(m_hitPositions[i].MyDesiredClampedPosition(), hitNumber.MyDesiredClampedPosition()) < closestDist && (m_hitPositions[i] != hitNumber))
                {
                    closestDist = Vector2.Distance(m_hitPositions[i].MyDesiredClampedPosition(), hitNumber.MyDesiredClampedPosition());
                    closestHit = m_hitPositions[i];
                    isTooClose = true;
                }
            }
            
            if (isTooClose)
            {    
                Vector2 diff = hitNumber.MyDesiredClampedPosition() - closestHit.MyDesiredClampedPosition();

                // The push grows as the gap shrinks below 1.1 times the spread distance, e.g. with
                // a spread distance of 50 and a gap of 30 the push is 25 times m_moveAwayFactor,
                // directed away from the neighbour, and it is added again every frame the two stay
                // too close.
                spreadVel.x += diff.normalized.x * m_moveAwayFactor * (m_minDistForSpread * 1.1f - diff.magnitude);
                spreadVel.y += diff.normalized.y * m_moveAwayFactor * (m_minDistForSpread * 1.1f - diff.magnitude);
            }
            else
            {
                // With no close neighbour the velocity is scaled by the friction each frame, so a
                // value below 1 lets the number settle.
                spreadVel *= m_moveAwayFriction;
            }

            // The velocity builds up in the offset, so the number keeps drifting while the
            // velocity is nonzero; the overlap check against the UI to avoid runs after the move.
            hitNumber.m_offset += spreadVel;
			m_uiElementsToAvoid.CheckForOverlap(hitNumber);

			messageTimer += Time.deltaTime;
            yield return null;
        }

        // Removing it from the list before destroying it keeps other numbers from measuring
        // against a destroyed object.
        m_hitPositions.Remove(hitNumber);
		Destroy(hitNumber.gameObject);
    }
}
