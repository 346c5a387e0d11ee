/*
 * Unity UI button handlers that forward each click to a debug customisation call on the local
 * player's car, or to the inventory and PlayFab managers held by the bootstrap singleton. Each
 * handler acts right away and keeps no state of its own. Two handlers depend on order: the current
 * car is dealt with by the inventory manager before it is replaced or rebuilt.
 */
using UnityEngine;

public class UIDebugPersonalize : MonoBehaviour
{

    public void NextHeadlight()
    {
        Car.LocalPlayerCar.DebugNextHeadlight();

    }

    public void NextSpoiler()
    {
        Car.LocalPlayerCar.DebugNextSpoiler();

    }

    public void NextDecal()
    {
        Car.LocalPlayerCar.DebugNextDecal();
    }

    public void NextCar()
    {
        // Only logs an error; the car is not changed.
        Debug.LogError("This isn't done yet...");
    }

    public void NextBody()
    {
        Car.LocalPlayerCar.DebugNextBody();
    }

    public void NextWheel()
    {
        Car.LocalPlayerCar.DebugNextWheel();

    }

    public void NextSuspension()
    {
        Car.LocalPlayerCar.DebugNextSuspension();
    }

    public void NextBodyKit()
    {
        Car.LocalPlayerCar.DebugNextBodyKit();
    }

    public void NextExhaust()
    {
        Car.LocalPlayerCar.DebugNextExhaust();
    }

    public void NextWindowTint()
    {
        // Calls the car's windshield step, despite the tint name.
        Car.LocalPlayerCar.DebugNextWindshield();
    }

    public void NextCarQuality()
    {
        // Calls the car's dirtiness step.
        Car.LocalPlayerCar.DebugNextDirtiness();
    }

    public void NextOtherComp()
    {
        Car.LocalPlayerCar.DebugNextComp();
    }

    public void NextCarPaintStyle()
    {
        Car.LocalPlayerCar.DebugNextSliders();
    }

    
   
    public void RollRandomCar()
    {
        // Must run before the random roll below, which replaces the current car.
        Bootstrap.Instance.InventoryManager.AddIfCurrentStoredForUpload();
        Car.LocalPlayerCar.DebugRandomMuscat();
    }

    public void RandomParts()
    {
        // Randomises the stored garage data first, then rebuilds the visible car from that same
        // object so the two stay in step.
        Bootstrap.Instance.InventoryManager.CurrentCar.Randomise();
        Car.LocalPlayerCar.UpdateFromGarageInfo(Bootstrap.Instance.InventoryManager.CurrentCar);
    }


    public void UploadCar()
    {
        Bootstrap.Instance.PlayfabManager.UploadCar(Bootstrap.Instance.InventoryManager.CurrentCar);
    }

    /// <summary>
    /// Has no effect.
    /// </summary>
    public void SetTeam(int team)
    {
    }
}
