/*
 * Only holds a Text reference, public and serialized, for other code to write to.
 */
using UnityEngine.UI;
using UnityEngine;

public class UIBonusTab : MonoBehaviour
{
    [SerializeField]
    public Text m_text;

}
