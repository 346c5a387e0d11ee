using UnityEngine;

/// <summary>
/// The showroom holds the full-screen menus shown away from the wall of screens (results, name
/// entry, end of tutorial, car views). Going to one switches the others off and slides the main
/// menu into its showroom position; leaving slides it back.
/// </summary>
public class UIShowroomController : MonoBehaviour
{
    [SerializeField] private MenuController m_menuController;
    [SerializeField] private GameObject[] m_showrooms;
    [SerializeField] private GameObject m_setUsername;
    [SerializeField] private GameObject m_resultsScreen;
    [SerializeField] private GameObject m_endOfTutorial;
    [SerializeField] private GameObject m_blankShowroom;

    public GameObject m_userNameBackButton;

    /// <summary>
    /// Handed over by the results screen each time it is enabled.
    /// </summary>
    [HideInInspector] public GameObject m_jazz;

    private GameObject m_currentShowroom;

    /// <summary>
    /// The showroom need not be one of m_showrooms; it is switched off with them all the same.
    /// </summary>
    public void GoToShowroom(GameObject showroom)
    {
        DisableMenus();
        m_currentShowroom = showroom;
        showroom.SetActive(true);
        m_menuController.EnterShowroom();
    }

    /// <summary>
    /// The back button shows by default; the first name entry hides it after this call.
    /// </summary>
    public void GoToSetUsername()
    {
        m_userNameBackButton.SetActive(true);
        GoToShowroom(m_setUsername);
    }

    public void GoToResultsScreen()
    {
        GoToShowroom(m_resultsScreen);
    }

    public void GoToEndOfTutorial()
    {
        GoToShowroom(m_endOfTutorial);
    }

    /// <summary>
    /// An empty showroom, kept behind the level-up pop-up.
    /// </summary>
    public void GoToBlankShowroom()
    {
        GoToShowroom(m_blankShowroom);
    }

    public void ExitShowroom()
    {
        m_menuController.ExitShowroom();
    }

    public void ExitShowroom(bool suppressPlayerDataUpdate)
    {
        m_menuController.ExitShowroom(suppressPlayerDataUpdate);
    }

    /// <summary>
    /// MenuController calls this on every frame spent outside the showroom.
    /// </summary>
    public void DisableMenus()
    {
        foreach (GameObject showroom in m_showrooms)
        {
            showroom.SetActive(false);
        }

        if (m_currentShowroom != null)
        {
            m_currentShowroom.SetActive(false);
            m_currentShowroom = null;
        }
    }

    /// <summary>
    /// Takes the results screen's decoration out of view as the menu leaves the showroom.
    /// </summary>
    public void MoveJazzy()
    {
        if (m_jazz != null)
        {
            m_jazz.SetActive(false);
            m_jazz = null;
        }
    }
}
