using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Shows pop-ups one at a time over an input blocker. A message asked for while another is up
/// waits in line and appears when the one before it is dismissed. The same message already up or
/// waiting is not added twice.
/// </summary>
public class UIBlockingMessageManager : MonoBehaviour
{
    private class Message
    {
        public UIMenuGenericMessagePopUp m_popup;
        public string m_style;
        public bool m_fill;
        public string m_title;
        public string m_body;
        public string m_button;
        public string m_button2;
        public Texture m_texture;
        public bool m_refresh;

        public bool SameAs(Message other)
        {
            return other.m_popup == m_popup && other.m_style == m_style && other.m_fill == m_fill
                && other.m_title == m_title && other.m_body == m_body && other.m_button == m_button
                && other.m_button2 == m_button2 && other.m_texture == m_texture;
        }
    }

    [Header("Templates")]
    public UIMenuGenericMessagePopUp m_updateRequired;
    public UIMenuGenericMessagePopUp m_foundReward;
    public UIMenuGenericMessagePopUp m_loadingSwirlMessageTemplate;
    public UIMenuGenericMessagePopUp m_levelUp;
    public UIMenuGenericMessagePopUp m_levelUpTutorial;
    public UIMenuGenericMessagePopUp m_newContent;
    public UIMenuGenericMessagePopUp m_news;
    public UIMenuGenericMessagePopUp m_genericError;
    public UIMenuGenericMessagePopUp m_notEnoughGems;
    public UIMenuGenericMessagePopUp m_notEnoughCoins;
    /// <summary>
    /// The window the six-argument CreateGenericMessage fills.
    /// </summary>
    [SerializeField] private UIMenuGenericMessagePopUp m_genericMessage;
    [SerializeField] private GameObject m_inputBlocker;

    /// <summary>
    /// Set by the caller before it shows a not-enough pop-up, which displays it.
    /// </summary>
    [HideInInspector] public int m_purchaseShortfall;

    private Message m_current;
    private List<Message> m_waiting = new List<Message>();

    /// <summary>
    /// The style of the message on screen, or an empty string when none is.
    /// </summary>
    public string CurrMsgStyle
    {
        get { return m_current != null ? m_current.m_style : string.Empty; }
    }

    /// <summary>
    /// Shows the pop-up with the texts it already holds.
    /// </summary>
    public void CreatePrefilledMessage(UIMenuGenericMessagePopUp popup)
    {
        Add(new Message { m_popup = popup, m_style = popup.m_style });
    }

    /// <summary>
    /// For pop-ups whose own components build their content when enabled (the event pop-ups): if
    /// the pop-up is already up it is switched off and on, so the content is built again.
    /// </summary>
    public void CreatePrefilledMessageAndModify(UIMenuGenericMessagePopUp popup)
    {
        Add(new Message { m_popup = popup, m_style = popup.m_style, m_refresh = true });
    }

    /// <summary>
    /// Shows the pop-up as it stands, with any texts the caller has just set on it.
    /// </summary>
    public void CreateGenericMessage(UIMenuGenericMessagePopUp popup)
    {
        CreatePrefilledMessage(popup);
    }

    /// <summary>
    /// Fills the generic window with the given localisation terms. A null or empty button term
    /// hides that button.
    /// </summary>
    public void CreateGenericMessage(string style, string title, string body, string button, string button2, Texture texture)
    {
        Add(new Message { m_popup = m_genericMessage, m_style = style, m_fill = true, m_title = title, m_body = body, m_button = button, m_button2 = button2, m_texture = texture });
    }

    public void CreateMessage(UIMenuGenericMessagePopUp popup, string title, string body, string button, string button2, Texture texture)
    {
        Add(new Message { m_popup = popup, m_style = popup.m_style, m_fill = true, m_title = title, m_body = body, m_button = button, m_button2 = button2, m_texture = texture });
    }

    /// <summary>
    /// Closes the message on screen and shows the next waiting one. With dismissAll the waiting
    /// messages are dropped as well.
    /// </summary>
    public void DismissMessage(bool dismissAll)
    {
        if (dismissAll)
        {
            m_waiting.Clear();
        }

        if (m_current != null)
        {
            m_current.m_popup.Hide();
            m_current = null;
        }

        ShowNext();
    }

    /// <summary>
    /// Drops every error message, waiting or on screen. An error message has the style or the
    /// title "Error".
    /// </summary>
    public void ClearErrorMessages()
    {
        m_waiting.RemoveAll(IsError);
        if (m_current != null && IsError(m_current))
        {
            DismissMessage(false);
        }
    }

    private static bool IsError(Message message)
    {
        return message.m_style == "Error" || message.m_title == "Error";
    }

    private void Add(Message message)
    {
        if (m_current != null && m_current.SameAs(message))
        {
            if (message.m_refresh)
            {
                m_current.m_popup.gameObject.SetActive(false);
                m_current.m_popup.gameObject.SetActive(true);
            }
            return;
        }

        if (m_waiting.Exists(message.SameAs))
        {
            return;
        }

        m_waiting.Add(message);
        ShowNext();
    }

    private void ShowNext()
    {
        if (m_current == null && m_waiting.Count > 0)
        {
            m_current = m_waiting[0];
            m_waiting.RemoveAt(0);
            if (m_current.m_fill)
            {
                m_current.m_popup.Fill(m_current.m_title, m_current.m_body, m_current.m_button, m_current.m_button2, m_current.m_texture);
            }
            m_current.m_popup.Show(this);
        }

        if (m_inputBlocker != null)
        {
            m_inputBlocker.SetActive(m_current != null);
        }
    }
}
