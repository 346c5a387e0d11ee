using UnityEngine;

/// <summary>
/// The match HUD's purchase prompt; Game holds it as m_startPurchase. Nothing drives it from code:
/// what it shows is set up on the object.
/// </summary>
public class UIStartPurchase : MonoBehaviour
{
}
