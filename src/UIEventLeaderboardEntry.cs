/*
 * Holds the text fields and backing image of one leaderboard row, which UIEventLeaderboard fills
 * in after cloning.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIEventLeaderboardEntry : MonoBehaviour
{
    [SerializeField]
    public Text m_position;
    [SerializeField]
    public Text m_name;
    [SerializeField]
    public Text m_score;
    [SerializeField]
    public Image m_backingImage;
}
