/*
 * Fired IR shots carry the weapon's current channel. When sync is on, a channel change made on the
 * local owner is also sent through an RPC that NetworkSetIRChannel reads.
 */
using UnityEngine;

public class FIRWeapon : FLineRendererWeapon
{
	public int irChannel;
	public bool syncIRChannelOverNetwork = true;
	
	public void SetIRChannel (int channel)
	{
		if ((syncIRChannelOverNetwork) &&
			(IsNetworkLocal))
		{
			RPC("NetworkSetIRChannel", channel);
		}
		
		irChannel = channel;
	}
	
	protected void NetworkSetIRChannel(FNetRPC netRpc)
	{
		netRpc.GetArg (0, ref irChannel);
	}
	
	protected override void BulletPrototypePreFireSetup (FBullet bullet)
	{
		base.BulletPrototypePreFireSetup (bullet);
		
		FIRShot irshot = bullet as FIRShot;
		
		if (irshot != null)
		{
			// Only bullets that are FIRShot get the channel; other bullet types pass through
			// unchanged.
			irshot.irChannel = irChannel;
		}
	}
}
