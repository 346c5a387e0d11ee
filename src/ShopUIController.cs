using UnityEngine;

/// <summary>
/// The in-match shop, bought from with the tokens the car has collected.
/// </summary>
public class ShopUIController : MonoBehaviour
{
    public void BuyAThing(int cost)
    {
        Car.LocalPlayerCar.UseTokens(cost);
    }
}
