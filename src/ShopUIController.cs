using UnityEngine;

/// <summary>
/// The in-match shop, bought from with the tokens the car has collected. The shop the car waits
/// in opens it, and leaving closes it and has that shop fire the car out.
/// </summary>
public class ShopUIController : MonoBehaviour
{
    private ShopLaunchSequencer m_shop;

    public void Open(ShopLaunchSequencer shop)
    {
        m_shop = shop;
        gameObject.SetActive(true);
    }

    public void Leave()
    {
        gameObject.SetActive(false);
        m_shop.LaunchCar();
    }

    public void BuyAThing(int cost)
    {
        Car.LocalPlayerCar.UseTokens(cost);
    }
}
