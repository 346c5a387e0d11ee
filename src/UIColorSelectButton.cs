using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A paint button of the garage: paints the current car with colour m_colourIndex.
/// </summary>
public class UIColorSelectButton : MonoBehaviour
{
    public int m_colourIndex;
    public Image m_colorImage;

    /// <summary>
    /// The car on show is repainted at once and the change is sent to the server.
    /// </summary>
    public void SelectColour()
    {
        CarInstanceDefinition car = Bootstrap.Instance.InventoryManager.CurrentCar;
        car.m_color = m_colourIndex;
        if (Car.LocalPlayerCar != null)
        {
            Car.LocalPlayerCar.UpdateFromGarageInfo(car);
        }
        car.UploadCustomToPlayfab();
    }
}
