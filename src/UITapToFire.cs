using UnityEngine;

/// <summary>
/// The match HUD's tap-to-activate prompt; Game holds it as UITapToActivate. Nothing drives it
/// from code: what it shows is set up on the object.
/// </summary>
public class UITapToFire : MonoBehaviour
{
}
