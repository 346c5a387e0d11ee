/*
 * Shows the purchase panel to players without VIP and the member panel to VIP players.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIVipHandler : MonoBehaviour
{
    public GameObject m_PurchasePanel;
    public GameObject m_MemberPanel;

    void Start()
    {
    }

    private void OnEnable()
    {
        gameObject.SetActive(false);
    }

    // Update is called once per frame
    void Update()
    {
        // Read every frame, so the panels follow a change in VIP status without any event.
        bool isVip = Bootstrap.Instance.PlayfabManager.IsVip;
        m_PurchasePanel.SetActive(!isVip);
        m_MemberPanel.SetActive(isVip);
    }
}
