using UnityEngine;

/// <summary>
/// Builds the display cars the results screen shows; each is made under this object and handed
/// to the caller, which moves it where it is wanted.
/// </summary>
public class UIRewardController : MonoBehaviour
{
    /// <summary>
    /// No car definition gives no car.
    /// </summary>
    public Car GetCar(CarInstanceDefinition definition)
    {
        if (definition == null)
        {
            return null;
        }

        return definition.CreateForUI(transform);
    }
}
