using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One pop-up window: a title, a body, up to two buttons and an optional picture. It is shown and
/// filled by a UIBlockingMessageManager; its buttons call Dismiss.
/// </summary>
public class UIMenuGenericMessagePopUp : MonoBehaviour
{
    /// <summary>
    /// Read back through UIBlockingMessageManager.CurrMsgStyle while this pop-up is up, e.g.
    /// "Version" on the update-required pop-up. "Error" marks it for ClearErrorMessages.
    /// </summary>
    public string m_style = string.Empty;

    [SerializeField] private Text m_title;
    [SerializeField] private Text m_body;
    [SerializeField] private GameObject m_button;
    [SerializeField] private Text m_buttonText;
    [SerializeField] private GameObject m_button2;
    [SerializeField] private Text m_button2Text;
    [SerializeField] private RawImage m_image;
    /// <summary>
    /// Only on the not-enough pop-ups: shows the manager's m_purchaseShortfall.
    /// </summary>
    [SerializeField] private Text m_shortfallText;

    private UIBlockingMessageManager m_manager;

    public void SetButtonText(string text)
    {
        if (m_buttonText != null)
        {
            m_buttonText.text = text;
        }
    }

    public void SetButton2Text(string text)
    {
        if (m_button2Text != null)
        {
            m_button2Text.text = text;
        }
    }

    /// <summary>
    /// The strings are localisation terms. A button whose term is null or empty is hidden, so a
    /// pop-up with no first button cannot be closed by the player.
    /// </summary>
    public void Fill(string title, string body, string button, string button2, Texture texture)
    {
        if (m_title != null)
        {
            m_title.text = I2.Loc.ScriptLocalization.Get(title);
        }
        if (m_body != null)
        {
            m_body.text = I2.Loc.ScriptLocalization.Get(body);
        }
        FillButton(m_button, m_buttonText, button);
        FillButton(m_button2, m_button2Text, button2);
        if (m_image != null)
        {
            m_image.texture = texture;
            m_image.gameObject.SetActive(texture != null);
        }
    }

    private void FillButton(GameObject button, Text label, string term)
    {
        bool show = !string.IsNullOrEmpty(term);
        if (button != null)
        {
            button.SetActive(show);
        }
        if (label != null && show)
        {
            label.text = I2.Loc.ScriptLocalization.Get(term);
        }
    }

    public void Show(UIBlockingMessageManager manager)
    {
        m_manager = manager;
        if (m_shortfallText != null)
        {
            m_shortfallText.text = string.Format("{0:n0}", manager.m_purchaseShortfall);
        }
        gameObject.SetActive(true);
    }

    public void Hide()
    {
        m_manager = null;
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Shown by a manager, the manager closes it and brings up the next waiting message;
    /// otherwise the window just closes.
    /// </summary>
    public void Dismiss()
    {
        if (m_manager != null)
        {
            m_manager.DismissMessage(false);
        }
        else
        {
            gameObject.SetActive(false);
        }
    }
}
