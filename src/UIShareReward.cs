/*
 * Shows the coins-for-sharing label only when sharing currently pays out, and always writes the
 * coin amount with a leading plus sign when Bootstrap exists.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIShareReward : MonoBehaviour
{
    [SerializeField] private GameObject m_rewardLabel;
    [SerializeField] private Text m_rewardAmount;

    private void OnEnable()
    {
        if (Bootstrap.Instance != null)
        {
            if(Bootstrap.Instance.PlayfabManager.WillGetCoinsForSharing)
            {
                m_rewardLabel.SetActive(true);
            }
            else
            {
                m_rewardLabel.SetActive(false);
            }

            m_rewardAmount.text = "+" + Bootstrap.Instance.PlayfabManager.HowManyCoinsForShare;
        }
    }
}
