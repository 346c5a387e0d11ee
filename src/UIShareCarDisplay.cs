/*
 * Shows one garage slot for a share image: m_carToLoad indexes the player's cars ordered by garage
 * index. A fresh prefab car is built for that entry with its rarity colour and name, or, when the
 * slot is past the end of the list, grey tags with an empty-slot label.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class UIShareCarDisplay : MonoBehaviour
{
    [SerializeField] private Car m_car;
    [SerializeField] private Car m_prefab;
    [SerializeField] private Image[] m_rarityImages;
    [SerializeField] private Text[] m_rarityText;

    [SerializeField] private int m_carToLoad;
    [SerializeField] private float m_wheelAngle;

    private List<CarInstanceDefinition> m_carList = new List<CarInstanceDefinition>();

    private void OnEnable()
    {
        if (m_car != null && Bootstrap.Instance != null)
        {
            Destroy(m_car.gameObject);
            // Sorting a copy gives a stable slot order by m_garageIndex without reordering the
            // inventory's own list.
            m_carList = new List<CarInstanceDefinition>(Bootstrap.Instance.InventoryManager.CarList);
            m_carList = m_carList.OrderBy(x => x.m_garageIndex).ToList();

            print(m_carList.Count);

            Transform t = m_car.transform.parent;
            m_car = Instantiate(m_prefab, t, false);
            m_car.transform.localPosition = new Vector3(0f, -0.189f, 0f);
            m_car.InputEnabled = false;

            // A slot index at or beyond the car count shows the empty state; the prefab car is
            // still spawned but not loaded with garage data.
            if (m_carToLoad < m_carList.Count)
            {
                m_car.m_steerOverride = m_wheelAngle;
                m_car.UpdateFromGarageInfo(m_carList[m_carToLoad]);

                foreach (Image i in m_rarityImages)
                {
                    i.color = m_carList[m_carToLoad].Value.m_rarityProperties.m_color;
                }

                foreach (Text t1 in m_rarityText)
                {
                    t1.text = I2.Loc.ScriptLocalization.Get(m_carList[m_carToLoad].Value.m_rarityProperties.m_name);
                }

            }
            else
            {
                foreach (Image i in m_rarityImages)
                {
                    i.color = Color.gray;
                }

                foreach (Text t1 in m_rarityText)
                {
                    t1.text = I2.Loc.ScriptLocalization.Get("Garage Share Empty");
                }
            }

            m_car.ForUI = true;
            m_car.GetComponent<Rigidbody>().isKinematic = true;
        }
    }
}
