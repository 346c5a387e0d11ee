/*
 * Shows the discount tag on enable only for VIP players; if Bootstrap or its PlayfabManager is
 * missing, the tag keeps its current state.
 */
using UnityEngine;

public class UIVIPDiscountTag : MonoBehaviour
{
    [SerializeField] private GameObject m_tag;

    private void OnEnable()
    {
        if(Bootstrap.Instance == null)
        {
            return;
        }

        if(Bootstrap.Instance.PlayfabManager == null)
        {
            return;
        }

        if (Bootstrap.Instance.PlayfabManager.IsVip)
        {
            m_tag.SetActive(true);
        }
        else
        {
            m_tag.SetActive(false);
        }
    }

}
