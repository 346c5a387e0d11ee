/*
 * Drives the club-choice popup. SetUpScreen marks one club as the bonus club and moves it to the
 * front, and it can lock a full club at the back. It also clones a reward tab for each nonzero
 * token, weapon or upgrade grant. SelectClub records the pick, restyles and reveals the join
 * button, and shows the bonus marker for the bonus club. JoinClub broadcasts the team over Photon,
 * applies it to the local car and uploads it. In tutorial mode it also starts the car and spawns
 * AI for the other teams, and finally it starts the in-game music and dismisses the popup.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using I2.Loc;

public class UISelectClubBonus : MonoBehaviour
{
    /// <summary>
    /// Indexed by team number; SetUpScreen, SelectClub and JoinClub all treat an index here as a
    /// team id.
    /// </summary>
    [SerializeField] private UIClubSelectButton[] m_clubs;

    [SerializeField] private UIMenuGenericMessagePopUp m_menuPopUp;

    /// <summary>
    /// Template for reward tabs; clones are placed beside it under the same parent.
    /// </summary>
    [SerializeField] private UIBonusTab m_bonusTab;
    /// <summary>
    /// Clones created by SetUpScreen, kept so the next OnEnable can destroy them.
    /// </summary>
    private List<UIBonusTab> m_tabList = new List<UIBonusTab>();

    [SerializeField, Header("UI Stuff")] private Text m_heading;
    [SerializeField] private Image m_bannerBacking;
    [SerializeField] private Image m_startWithBacking;

    [SerializeField, Header("Button Stuff")] private Image m_buttonFront;
    [SerializeField] private Text m_buttonText;
    [SerializeField] private GameObject m_button;
    [SerializeField] private Button3D m_button3D;

    [SerializeField] private GameObject m_bonus;

    [SerializeField, Header("Tutorial")] private Upgrade m_upgrade;
    [SerializeField] private bool m_isTutorial;

    /// <summary>
    /// -1 means no club picked yet; JoinClub falls back to team 0 in that case.
    /// </summary>
    private int teamSelected = -1;

    private void OnEnable()
    {
        print("renabled i guess?");
        if (!m_isTutorial)
        {
            // Outside the tutorial the tab template itself is hidden so that only its clones show.
            m_bonusTab.gameObject.SetActive(false);
        }

        foreach (UIBonusTab bt in m_tabList)
        {
            Destroy(bt.gameObject);
        }
        m_tabList.Clear();

        // The join button stays hidden until SelectClub is called.
        m_button.SetActive(false);
    }

    public void SelectClub(int i)
    {
        teamSelected = i;

        m_buttonFront.color = m_clubs[i].m_teamProps.m_largeButtonColor;

        string clubName = ScriptLocalization.Get(m_clubs[i].m_teamProps.m_teamName);
        string format = ScriptLocalization.Get("Join Club");

        m_buttonText.text = string.Format(format, clubName);

        m_button3D.ResetColour(m_clubs[i].m_teamProps.m_largeButtonColor);

        // Turning the button off and on again re-runs its enable logic even when it is already
        // visible.
        m_button.SetActive(false);
        m_button.SetActive(true);
        print("team selected: " + i + "  bonus team:   >>" + gameObject.transform.GetInstanceID());
        // The bonus marker shows only when the picked club matches the bonus team stored by
        // SetUpScreen.
        if (i == Game.Instance.m_bonusTeam)
        {
            m_bonus.SetActive(true);
        }
        else
        {
            m_bonus.SetActive(false);
        }
    }

    public void JoinClub()
    {
        if (teamSelected == -1)
        {
            teamSelected = 0;
        }

        PhotonNetwork.RaiseEvent((byte)59, teamSelected, true, RaiseEventOptions.Default);
        // The team is written into the car definition before the refresh and upload so both use
        // the new value.
        Car.LocalPlayerCar.m_carDefinition.m_team = teamSelected;
        Car.LocalPlayerCar.UpdateFromGarageInfo(Car.LocalPlayerCar.m_carDefinition);

        Car.LocalPlayerCar.m_carDefinition.UploadCustomToPlayfab();

        // In tutorial mode only team 0 receives m_upgrade.
        if (teamSelected == 0 && m_isTutorial)
        {
            Car.LocalPlayerCar.AddUpgrade(m_upgrade, false, true);
        }

        if (m_isTutorial)
        {
            Car.LocalPlayerCar.InputEnabled = true;
            Car.LocalPlayerCar.StartAccelerating();

            // Teams are numbered 0 to 2, so this spawns one tutorial AI for each of the two teams
            // the player did not join, at that team's tutorial spawner.
            for (int i = 0; i < 3; i++)
            {
                if (i != teamSelected)
                {
                    Game.Instance.AIManager.CreateTutorialAI(i, Game.Instance.m_AISpawnersTutorial[i].transform);
                }
            }

        }

        Bootstrap.Instance.MasterPlaylist.Play("InGame", true, true);

        m_menuPopUp.Dismiss();
    }


    /// <summary>
    /// A lockedTeam of -1 or below means no club is locked. Each reward argument adds one tab only
    /// when it is above zero.
    /// </summary>
    public void SetUpScreen(int lockedTeam, int bonusTeam, int tokensToGive, uint weaponTogive, uint upgradeToGive)
    {
        // Stored globally so SelectClub can later compare against it.
        Game.Instance.m_bonusTeam = bonusTeam;
        print("set bonus team:    >>" + gameObject.transform.GetInstanceID());
        // Clears state left from a previous call before applying this one.
        foreach (UIClubSelectButton ucsb in m_clubs)
        {
            ucsb.m_button.isDisabled = false;
            ucsb.m_bonusTag.SetActive(false);
            ucsb.m_fullTag.SetActive(false);
        }

        // Becoming the first sibling puts the bonus club first in the layout order, and the locked
        // club below is pushed last.
        m_clubs[bonusTeam].transform.SetAsFirstSibling();
        m_clubs[bonusTeam].m_bonusTag.SetActive(true);

        string clubName = ScriptLocalization.Get(m_clubs[bonusTeam].m_teamProps.m_teamName);
        string format = ScriptLocalization.Get("Start Bonus Heading");

        m_heading.text = string.Format(format, clubName);
        m_startWithBacking.color = m_clubs[bonusTeam].m_teamProps.m_largeButtonColor;
        m_bannerBacking.color = m_clubs[bonusTeam].m_teamProps.m_largeButtonColor;

        if (lockedTeam > -1)
        {
            m_clubs[lockedTeam].transform.SetAsLastSibling();
            m_clubs[lockedTeam].m_button.isDisabled = true;
            m_clubs[lockedTeam].m_fullTag.SetActive(true);
        }

        if (tokensToGive > 0)
        {
            // Cloned under the template's parent with local values kept, so it lays out like the
            // template.
            UIBonusTab tokenPrint = Instantiate(m_bonusTab, m_bonusTab.transform.parent, false);
            print("BONUS TAB: " + tokenPrint);
            tokenPrint.m_text.text = string.Format(ScriptLocalization.Get("Tokens Formatted"), tokensToGive);

            m_tabList.Add(tokenPrint);

            tokenPrint.gameObject.SetActive(true);
        }

        if (weaponTogive > 0)
        {
            string weaponString = ScriptLocalization.Get(Game.Instance.GetWeapon(weaponTogive).m_bottomGetString);

            UIBonusTab weaponPrint = Instantiate(m_bonusTab, m_bonusTab.transform.parent, false);
            weaponPrint.m_text.text = weaponString;

            m_tabList.Add(weaponPrint);

            weaponPrint.gameObject.SetActive(true);
        }

        if (upgradeToGive > 0)
        {
            string upgradeString = ScriptLocalization.Get(Game.Instance.GetUpgrade(upgradeToGive).m_nameString);

            UIBonusTab upgradePrint = Instantiate(m_bonusTab, m_bonusTab.transform.parent, false);
            upgradePrint.m_text.text = upgradeString;

            m_tabList.Add(upgradePrint);

            upgradePrint.gameObject.SetActive(true);
        }
    }
}
