using UnityEngine;

/// <summary>
/// The well the main-menu car stands in; the landscape and portrait layouts give it different
/// sizes.
/// </summary>
public class CarWellController : MonoBehaviour
{
    [SerializeField] private Vector3 m_landscapeScale = Vector3.one;
    [SerializeField] private Vector3 m_portraitScale = Vector3.one;

    public void SetSize(bool isLandscape)
    {
        transform.localScale = isLandscape ? m_landscapeScale : m_portraitScale;
    }
}
