using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A stamp that slams onto the screen with the reward won: one of its reward pictures and the
/// amount.
/// </summary>
public class UIRewardStamp : MonoBehaviour
{
    /// <summary>
    /// One picture per reward type, by the index ShowStamp is given: 1 coins, 2 gems.
    /// </summary>
    [SerializeField] private GameObject[] m_rewardTypes;
    [SerializeField] private Text m_amountText;
    [SerializeField] private float m_stampTime = 0.3f;
    /// <summary>
    /// The stamp's scale over the stamp time; it should end at 1.
    /// </summary>
    [SerializeField] private AnimationCurve m_stampCurve;

    public void ShowStamp(int rewardType, int amount)
    {
        for (int i = 0; i < m_rewardTypes.Length; i++)
        {
            m_rewardTypes[i].SetActive(i == rewardType);
        }
        m_amountText.text = string.Format("{0:n0}", amount);
        StartCoroutine(Stamp());
    }

    private IEnumerator Stamp()
    {
        float timer = 0f;
        while (timer < m_stampTime)
        {
            transform.localScale = Vector3.one * m_stampCurve.Evaluate(timer / m_stampTime);
            timer += Time.deltaTime;
            yield return null;
        }
        transform.localScale = Vector3.one;
    }
}
