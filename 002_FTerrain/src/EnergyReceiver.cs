using UnityEngine;

public class EnergyReceiver : MonoBehaviour
{
    //Information about the battery
    public FBattery connectedBattery;
    /// <summary>
    /// E.g. 10 received at 1.5 recharges 15.
    /// </summary>
    public float chargeRateMultiplier = 1f;
    
    //Setup connection
    public void Setup(FBattery bat)
    {
        connectedBattery = bat;
    }

    //Receive and store energy
    public void ReceiveEnergy(float en)
    {
        // Without a linked battery, received energy is simply discarded.
        if (connectedBattery != null)
        {
            //Recharge the battery
            connectedBattery.Recharge(en * chargeRateMultiplier);
        }
    }
}
