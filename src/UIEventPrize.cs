/*
 * Fills one prize card for a tournament reward tier: the "Top N" heading, coin and gem amounts, an
 * equipable item preview and a prize car preview, each section shown only when the reward includes
 * it. SetUpPrize runs once from UIEventPrizeSetUp after cloning. SetScores runs after the event
 * leaderboard has loaded, to show the score needed for the tier and to highlight the tier the
 * player would win now. ViewPrizeCar opens the showroom on the reward car.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

public class UIEventPrize : MonoBehaviour
{
    [SerializeField]
    Text m_positionText;
    [SerializeField]
    Text m_positionScoreText;
    [SerializeField]
    Image m_positionBacking;
    [SerializeField]
    Color m_lockedPositionColor;
    [SerializeField]
    Color m_unlockedPositionColor;
    [SerializeField]
    Image m_trophyImage;

    [Header("Gem Prize")]
    [SerializeField]
    GameObject m_gemPrize;
    [SerializeField]
    Text m_gemAmount;

    [Header("Coin Prize")]
    [SerializeField]
    GameObject m_coinPrize;
    [SerializeField]
    Text m_coinAmount;

    [Header("Car Prize")]
    [SerializeField]
    GameObject m_carPrize;
    [SerializeField]
    Car m_car;
    [SerializeField]
    Car m_prefab;
    [SerializeField]
    Image m_rarityBacking;
    [SerializeField]
    Text m_rarityText;
    [SerializeField]
    UICarSequence m_carSequence;
    [SerializeField]
    UIShowroomController m_showRoom;
    [SerializeField]
    GameObject m_viewCarShowroom;

    [Header("Item Prize")]
    [SerializeField]
    GameObject m_itemPrize;

    [SerializeField]
    GameObject m_itemExcluiveScroll;

    // Add other prefabs for easy visualisation
    [SerializeField]
    MeshFilter m_antennaMesh;
    [SerializeField]
    MeshFilter m_wheelMesh;
    [SerializeField]
    UIDecalInventoryItem m_decalSetUp;
    [SerializeField]
    UIDecalInventoryItem m_hornSetUp;

    Events.Event.TournamentReward m_tournamentRewardInfo;

    /// <summary>
    /// Format string with a {0} slot for the required score, assigned by UIEventPrizeSetUp before
    /// SetUpPrize runs.
    /// </summary>
    public string m_prizeStat;

    public void SetUpPrize(Events.Event.TournamentReward tr)
    {

        m_tournamentRewardInfo = tr;
        // m_topPlaces of 1000 is formatted as "1,000" and inserted into the localized "Top {0}".
        m_positionText.text = string.Format(ScriptLocalization.Get("Top {0}"), string.Format("{0:n0}", tr.m_topPlaces));
        // Dash placeholder until SetScores has leaderboard data.
        m_positionScoreText.text = "-";


        // Reward amounts of zero or less hide their sections.
        if (tr.m_coinReward > 0)
        {
            m_coinPrize.SetActive(true);
            m_coinAmount.text = string.Format("{0:n0}", tr.m_coinReward);
        }
        else
        {
            m_coinPrize.SetActive(false);
        }

        if (tr.m_gemReward > 0)
        {
            m_gemPrize.SetActive(true);
            m_gemAmount.text = string.Format("{0:n0}", tr.m_gemReward);
        }
        else
        {
            m_gemPrize.SetActive(false);
        }

        if (tr.m_equipableReward != null)
        {
            m_itemPrize.SetActive(true);
            // All four item previews are hidden first so only the one matching the item group
            // shows; groups without a case show none.
            m_antennaMesh.gameObject.SetActive(false);
            m_wheelMesh.gameObject.SetActive(false);
            m_decalSetUp.gameObject.SetActive(false);
            m_hornSetUp.gameObject.SetActive(false);

            switch (tr.m_equipableReward.m_group)
            {
                case InventoryManager.ItemGroup.Aerials:
                    m_antennaMesh.gameObject.SetActive(true);
                    m_antennaMesh.mesh = tr.m_equipableReward.m_mesh;
                    break;
                case InventoryManager.ItemGroup.Wheels:
                    m_wheelMesh.gameObject.SetActive(true);
                    m_wheelMesh.mesh = tr.m_equipableReward.m_mesh;
                    break;
                case InventoryManager.ItemGroup.Decals:
                    // Decal and horn rewards reuse the inventory item button to show the item's
                    // texture.
                    m_decalSetUp.SetUpButton(Color.red, false, string.Empty, tr.m_equipableReward.Texture, tr.m_equipableReward);
                    m_decalSetUp.gameObject.SetActive(true);
                    break;
                case InventoryManager.ItemGroup.Horns:
                    m_hornSetUp.SetUpButton(Color.red, false, string.Empty, tr.m_equipableReward.Texture, tr.m_equipableReward);
                    m_hornSetUp.gameObject.SetActive(true);
                    break;
                default:
                    break;
            }
            // The exclusive scroll is only ever switched off here; for exclusive items it keeps
            // the state it had in the template.
            if(!tr.m_equipableReward.m_isExclusive)
            {
                m_itemExcluiveScroll.SetActive(false);
            }
        }
        else
        {
            m_itemPrize.SetActive(false);
        }

        if (tr.m_car != null)
        {
            m_carPrize.SetActive(true);
            // The preview car is made inert: input off, UI flags on, and its rigidbody kinematic
            // so physics does not move it.
            m_car.InputEnabled = false;
            m_car.UpdateFromGarageInfo(tr.m_car);
            m_car.ForMaskedUIList = true;
            m_car.ForUI = true;
            m_car.GetComponent<Rigidbody>().isKinematic = true;

            // Cars in the Disallow shop category show "Exclusive" and keep the existing backing
            // color; others take the color and localized name of their rarity.
            if (tr.m_car.m_carMakeAndModel.m_shopCategory == CarMakeAndModel.ShopCategory.Disallow)
            {
                m_rarityText.text = ScriptLocalization.Get("Exclusive");
            }
            else
            {
                m_rarityBacking.color = tr.m_car.Value.m_rarityProperties.m_color;
                m_rarityText.text = ScriptLocalization.Get(tr.m_car.Value.m_rarityProperties.m_name);
            }
        }
        else
        {
            m_carPrize.SetActive(false);
        }
    }

    public void SetScores()
    {
        // Skipped until the leaderboard has loaded, so the "-" from SetUpPrize stays meanwhile.
        if (Bootstrap.Instance.TimedEventsManager.CurrentEvent == null || !Bootstrap.Instance.TimedEventsManager.CurrentEvent.IsLeaderboardLoaded)
        {
            return;
        }
        // Formatting conversion
        if (Bootstrap.Instance.TimedEventsManager.CurrentEvent.StatisticForUI == Events.Event.Statistic.Distance)
        {
            // Distance is divided by 200 and shown to two decimals, e.g. 2500 becomes "12.50",
            // which is placed into m_prizeStat.
            m_positionScoreText.text = string.Format(m_prizeStat, string.Format("{0:n0}", (string.Format("{0:n0}", (m_tournamentRewardInfo.m_currentScoreForPosition / 200f).ToString("F2")))));
        }
        else
        {
            m_positionScoreText.text = string.Format(m_prizeStat, string.Format("{0:n0}", m_tournamentRewardInfo.m_currentScoreForPosition));
        }

        // Reference comparison: only the card holding the very reward the event would give if it
        // ended now gets the unlocked color and a white trophy.
        if ((object)m_tournamentRewardInfo == (object)Bootstrap.Instance.TimedEventsManager.CurrentEvent.RewardIfEndedNow)
        {
            m_positionBacking.color = m_unlockedPositionColor;
            m_trophyImage.color = Color.white;
        }

    }

    public void ViewPrizeCar()
    {
        // The showroom is opened before the car sequence is pointed at the reward car.
        m_showRoom.GoToShowroom(m_viewCarShowroom);
        m_carSequence.ViewPrizeCar(m_tournamentRewardInfo.m_car);
        print("number of perks in reward car: " + m_tournamentRewardInfo.m_car.m_perks.Count);
    }
}
