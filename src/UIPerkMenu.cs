/*
 * Holds the serialized references for a perk menu: a button template, a heading, per-category
 * heading and info strings, a progress text, and a list for button instances.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using UnityEngine.Serialization;

public class UIPerkMenu : MonoBehaviour
{
    [SerializeField]
    UIPerkButton m_perkButton;

    [SerializeField]
    Text m_heading;

    [SerializeField]
    string m_attackHeading;

    [SerializeField]
    string m_bonusHeading;

    [SerializeField]
    string m_generalHeading;

    [SerializeField]
    string m_styleHeading;

    [Header("Info")]

    [SerializeField]
    Text m_infoHeading;

    [SerializeField]
    string m_attackInfo;

    [SerializeField]
    string m_bonusInfo;

    [SerializeField]
    string m_generalInfo;

    [SerializeField]
    string m_styleInfo;

    [SerializeField]
    Text m_progressText;

    /// <summary>
    /// Button instances kept separate from the m_perkButton template.
    /// </summary>
    List<UIPerkButton> m_perkButtons = new List<UIPerkButton>();

    void OnEnable()
    {
    }

    public void SetUpScreen(string category)
    {
    }
}
