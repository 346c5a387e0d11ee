/*
 * Shows the live player count, always counting the local player even when their car is not live,
 * and rewrites the text only when the count changes.
 */
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

public class UIShowNumberOfPlayers : MonoBehaviour
{
    [SerializeField] private Text m_text;

    private int m_cachedValue = -1;

    // Update is called once per frame
    void Update ()
    {
        int num = 0;
        bool containsLocal = false;
		for (int i = 0; i < Car.m_allCarsList.Count; i++)
        {
            Car c = Car.m_allCarsList[i];
            if (c.IsLive)
            {
                num++;
                if (c == Car.LocalPlayerCar)
                {
                    containsLocal = true;
                }
            }
        }

        // For example, three live cars that do not include the local car display as 4.
        if (!containsLocal)
        {
            num++;
        }


        if (num != m_cachedValue)
        {
            m_cachedValue = num;
            m_text.text = string.Format(ScriptLocalization.Get("Number Of Players"), num);
        }
	}
}
