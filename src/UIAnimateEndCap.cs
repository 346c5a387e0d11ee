/*
 * Plays a banner intro: two panels slide from their first to their second stored position along a
 * shared curve, the bottom one after a delay, while two text strips drift 200 units in opposite
 * directions. SetKiller fills the banner with a localized leaderboard position, the killer's
 * nickname and both teams' backing colours, reading the position from the static field.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

public class UIAnimateEndCap : MonoBehaviour
{
    #region Inspector Members

    [SerializeField]
    private RectTransform m_topTransform, m_bottomTransform;
    [SerializeField]
    private Vector3[] m_topPositions, m_bottomPositions;

    [SerializeField]
    private AnimationCurve m_moveOnCurve;

    [SerializeField]
    private float m_delay;
    [SerializeField]
    private float m_time;

    [Header("Text")]
    [SerializeField]
    private RectTransform m_bottomText, m_topText;

    [SerializeField]
    private Vector3 m_topTextPosition, m_bottomTextPosition;

    [SerializeField]
    private Text m_killedPosition;

    [SerializeField]
    private Text m_killedBannerName;
    #endregion

    /// <summary>
    /// Static, so the value is shared by all instances and kept between enables; SetKiller turns it
    /// into a "Positions/" localization key.
    /// </summary>
    public static int m_lastValidLeaderboard;

    [SerializeField]
    private Image m_topImage;

    [SerializeField]
    private Image m_bottomImage;

    private void OnEnable()
    {
        // Each position array needs at least two entries: index 0 is the start and index 1 the
        // end.
        StartCoroutine(EndCapAnimation(m_topTransform, 0, m_topPositions [0], m_topPositions [1]   ));
        StartCoroutine(EndCapAnimation(m_bottomTransform, m_delay, m_bottomPositions [0], m_bottomPositions [1]));

        StartCoroutine(TextAnimations(m_topText, m_topTextPosition, 200));
        StartCoroutine(TextAnimations(m_bottomText, m_bottomTextPosition, -200));
    }

    public void SetKiller(Car killer)
    {
        m_killedPosition.text = ScriptLocalization.Get("Positions/" + m_lastValidLeaderboard);
        m_killedBannerName.text = killer.Nickname;

        // The top panel takes the local player's team colour and the bottom panel the killer's,
        // both looked up by team index in the inventory's team list.
        m_topImage.color = Bootstrap.Instance.InventoryManager.m_teams[Car.LocalPlayerCar.Team].m_teamBackingColor;
        m_bottomImage.color = Bootstrap.Instance.InventoryManager.m_teams[killer.Team].m_teamBackingColor;
    }

    private IEnumerator EndCapAnimation(RectTransform rectTran, float delay, Vector3 startPos, Vector3 endPos)
    {
        rectTran.anchoredPosition = startPos;

        yield return new WaitForSeconds(delay);

        float timer = 0;

        // Curve output goes through LerpUnclamped, so curve values above 1 or below 0 overshoot
        // past the end or start position.
        while (timer < m_time)
        {                       
            rectTran.anchoredPosition = Vector3.LerpUnclamped(startPos, endPos, m_moveOnCurve.Evaluate(timer / m_time));

            timer += Time.deltaTime;

            yield return null;
        }

        // The loop stops before the curve is sampled at exactly 1, so the panel is snapped to its
        // end; with m_time of zero or less it jumps there at once.
        rectTran.anchoredPosition = endPos;
    }

    private IEnumerator TextAnimations(RectTransform rectTran, Vector3 startPos, float xOffset)
    {
        rectTran.anchoredPosition = startPos;

        Vector3 endPos = startPos;
        // Linear drift over 3 seconds; e.g. a start x of 50 with an offset of 200 ends at x 250
        // and is at 150 after 1.5 seconds.
        endPos.x += xOffset;

        float time = 3;

        float timer = 0;

        while (timer < time)
        {                       
            rectTran.anchoredPosition = Vector3.LerpUnclamped(startPos, endPos, timer / time);

            timer += Time.deltaTime;

            yield return null;
        }

        rectTran.anchoredPosition = endPos;
    }

}
