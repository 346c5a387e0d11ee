/*
 * Fills a text field with a localised line repeated vertically, then clones the field sideways
 * into a horizontal layout group. The whole block scrolls, wrapping every line height and column
 * width to give a seamless tiled scroll. Clones are rebuilt on each enable and destroyed on
 * disable. Tile sizes are measured at enable and again 0.1 s later.
 */
using System.Collections.Generic;
using UnityEngine;

public class TiledTextScroller : MonoBehaviour
{
    [Header("Setup stuff")]
    [SerializeField] private UnityEngine.UI.Text m_textField;
    [SerializeField] public string m_localisedString;
    [SerializeField] private UnityEngine.UI.HorizontalLayoutGroup m_hlg;
    [Header("Animation speed")]
    [SerializeField] private float m_verticalSpeed;
    [SerializeField] private float m_horizontalSpeed;
    float m_width;
    float m_height;
    float m_xMove;
    float m_yMove;
    [SerializeField]
    int m_linesHigh = 8;
    [SerializeField]
    int m_linesWide = 4;
    List<GameObject> m_textDuplicates = new List<GameObject>();

    // Use this for initialization
    public void OnEnable()
    {

        // If the string is found then it'll replace it, otherwise use the string
        string lineString = I2.Loc.ScriptLocalization.Get(m_localisedString);
        // An empty lookup falls back to using the key text itself.
        if (lineString.Length == 0)
            lineString = m_localisedString;

        m_textField.text = lineString;
        // The total line count equals m_linesHigh, e.g. 8 gives the first line plus 7 more.
        for (int i = 0; i < m_linesHigh - 1; i++)
        {
            m_textField.text += "\n";
            m_textField.text += lineString;
        }

        foreach (var item in m_textDuplicates)
        {
            Destroy(item);
        }
        m_textDuplicates.Clear();

        for (int i = 0; i < m_linesWide - 1; i++)
        {
            // Clones copy the finished text, so with the original there are m_linesWide columns.
            m_textDuplicates.Add(Instantiate(m_textField.gameObject, transform, false));
        }


        m_height = m_textField.rectTransform.sizeDelta.y / m_linesHigh;
        m_width = m_textField.preferredWidth + m_hlg.spacing;
        // Measured again after 0.1 s, since the rect size and preferred width can change once
        // layout has run.
        Invoke("SetLateVariables", 0.1f);
    }

    void SetLateVariables()
    {
        m_height = m_textField.rectTransform.sizeDelta.y / m_linesHigh;
        m_width = m_textField.preferredWidth + m_hlg.spacing;
    }

    // Update is called once per frame
    void Update()
    {
        if (m_width > 0 && m_height > 0)
        {
            m_xMove += Time.deltaTime * m_horizontalSpeed;
            m_yMove += Time.deltaTime * m_verticalSpeed;

            // Offsets wrap, then shift back by half a tile, e.g. width 200 and xMove 450 give 50 -
            // 100 = -50. Negative speeds give negative remainders, which shift the range down.
            transform.localPosition = new Vector3(m_xMove % m_width - m_width / 2f, m_yMove % m_height - m_height / 2, 0);
        }
    }

    private void OnDisable()
    {
        foreach (var item in m_textDuplicates)
        {
            Destroy(item);
        }
        m_textDuplicates.Clear();
    }
}
