/*
 * Prepares and shares a screenshot of the player's current car. On enable, the placeholder car is
 * replaced with a fresh prefab instance built from the inventory's current car, posed with the
 * wheels turned and made kinematic. The rarity colour and label, brand logo, generated name and
 * mileage and wreck stats are filled in. Share captures a centred square of the screen with listed
 * UI hidden and quality raised for that frame, hands it to the native share sheet, and separately
 * asks the Playfab manager for the sharing coin reward.
 */
using EasyMobile;
using I2.Loc;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class UIShareCar : MonoBehaviour
{
    [SerializeField] private Car m_car;
    [SerializeField] private Car m_prefab;
    [SerializeField] private Image[] m_rarityImages;
    [SerializeField] private Text[] m_rarityText;
    [SerializeField] private Image m_logo;
    [SerializeField] private Text m_name;
    [SerializeField] private Text m_mileageStat;
    [SerializeField] private Text m_wreckedStat;

    [SerializeField] private GameObject m_gameLogo;

    [SerializeField] private GameObject[] m_removeUI;

    private void OnEnable()
    {
        // Skipped when there is no Bootstrap instance, so the scene placeholder stays as placed.
        if (m_car != null && Bootstrap.Instance != null)
        {
            // Unity's Destroy takes effect at the end of the frame, so the old car's parent can
            // still be read on the next line to place the replacement.
            Destroy(m_car.gameObject);
            m_car = Instantiate(m_prefab, m_car.transform.parent, false);
            m_car.transform.localPosition = new Vector3(0f, -0.189f, 0f);
            m_car.InputEnabled = false;
            m_car.UpdateFromGarageInfo(Bootstrap.Instance.InventoryManager.CurrentCar);
            m_car.m_steerOverride = -35f;

            foreach (Image image in m_rarityImages)
            {
                image.color = Bootstrap.Instance.InventoryManager.CurrentCar.Value.m_rarityProperties.m_color;
            }

            foreach (Text text in m_rarityText)
            {
                text.text = ScriptLocalization.Get(Bootstrap.Instance.InventoryManager.CurrentCar.Value.m_rarityProperties.m_name);
            }
            m_car.SetLocalPlayer();
            m_car.ForUI = true;
            // Kinematic so physics does not move the posed display car.
            m_car.GetComponent<Rigidbody>().isKinematic = true;

            CarInstanceDefinition cid = Bootstrap.Instance.InventoryManager.CurrentCar;

            m_logo.sprite = cid.m_carMakeAndModel.m_brandLogo;
            string pre = cid.m_carMakeAndModel.m_localisationName + " Pre";
            string post = cid.m_carMakeAndModel.m_localisationName + " Post";

            pre = I2.Loc.ScriptLocalization.Get("Car Name Builder/" + pre);
            post = I2.Loc.ScriptLocalization.Get("Car Name Builder/" + post);

            string[] preParts = pre.Split(',');
            string[] postParts = post.Split(',');

            // Same name-building scheme as the car pick screen: each index wraps into its list
            // with a modulo.
            m_name.text = preParts[cid.m_namePart1 % preParts.Length] + postParts[cid.m_namePart2 % postParts.Length];


            // Distance is divided by 200 and shown with two decimals, so a Distance statistic of
            // 1234 reads as "6.17 mi.".
            m_mileageStat.text = string.Format(ScriptLocalization.Get("Share Stat 1"), string.Format("{0:n0}",(cid.GetStatistic(PlayfabManager.Statistics.Distance)/200f).ToString("F2")) + " mi.");
            m_wreckedStat.text = string.Format(ScriptLocalization.Get("Share Stat 2"), cid.GetStatistic(PlayfabManager.Statistics.Kills));
        }
    }

    public void Share()
    {
        StartCoroutine(InternalShare());

        // The coin request is made as soon as Share is called, alongside the screenshot coroutine
        // rather than after it.
        Bootstrap.Instance.PlayfabManager.ShareForCoins(AddedCoins);
    }

    private void AddedCoins(bool b)
    {

    }

    IEnumerator InternalShare()
    {
        for (int i = 0; i < m_removeUI.Length; i++)
        {
            m_removeUI[i].SetActive(false);
        }

        // Quality settings are saved here and restored after the capture, so the rest of the game
        // keeps its normal settings.
        int savedAntiAliasing = QualitySettings.antiAliasing;
        QualitySettings.antiAliasing = 8;

        ShadowResolution savedShadowResolution = QualitySettings.shadowResolution;
        QualitySettings.shadowResolution = ShadowResolution.VeryHigh;

        // Wait till the last possible moment before screen rendering to hide the UI
        yield return new WaitForEndOfFrame();

        // Takes the largest centred square. On a 1920x1080 screen, size is 1080, the x offset is
        // (1920-1080)/2 = 420 and the y offset is 0.
        int size = Mathf.Min(Screen.height, Screen.width);

        string shareMessage = ScriptLocalization.Get("Car Share Message");
        var path = MobileNativeShare.ShareScreenshot((Screen.width - size)/2, (Screen.height - size) / 2, size, size, "ss", shareMessage);
        Debug.LogFormat("Screenshot saved at {0}", path);

        QualitySettings.antiAliasing = savedAntiAliasing;
        QualitySettings.shadowResolution = savedShadowResolution;

        for (int i = 0; i < m_removeUI.Length; i++)
        {
            m_removeUI[i].SetActive(true);
        }

    }
}
