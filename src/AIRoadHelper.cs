/*
 * Inspector-set road data with no behaviour of its own: optional custom direction values and four
 * compass flags that default to true.
 */
using UnityEngine;

public class AIRoadHelper : MonoBehaviour {

    [SerializeField]
    public float[] m_customDirections = null;

    [SerializeField]
    public bool m_north = true;
    [SerializeField]
    public bool m_south = true;
    [SerializeField]
    public bool m_east = true;
    [SerializeField]
    public bool m_west = true;
}
