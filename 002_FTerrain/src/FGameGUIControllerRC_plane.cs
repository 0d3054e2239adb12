/*
 * Adds a landing-strip panel to the RC GUI controller that shows while the local player's vehicle
 * is at its base and nearly still. VehicleAtBase sets playerAtBase and shows the panel. Each
 * Update hides it when the vehicle's speed goes above 2 and shows it again once the speed is 2 or
 * less. VehicleLeftBase clears the flag and hides the panel, but only for the player's own home.
 */
using UnityEngine;

public class FGameGUIControllerRC_plane : FGameGUIControllerRC
{
	public FGUIBasePanel onLandingStripPanel;
	public FGUIInLimboPanel inLimboPanel;

	protected bool playerAtBase;

	public override void SetupWithConfig(FGameGUISettings settings)
	{
		base.SetupWithConfig(settings);
	}

	public override void Update()
	{
		base.Update();

		if (playerAtBase)
		{
			if (GameController.localPlayer != null &&
				GameController.localPlayer.actualVehicle != null)
			{
				// Speed threshold of 2: above it the panel hides, at or below it the panel
				// reappears.
				if (GameController.localPlayer.actualVehicle.
					thisRigidbodyVelocityMagnitude > 2)
				{
					if (onLandingStripPanel != null &&
						onLandingStripPanel.actualStatus)
					{
						onLandingStripPanel.HidePanel();
					}

				}
				else if (onLandingStripPanel != null &&
					!onLandingStripPanel.actualStatus)
				{
					onLandingStripPanel.ShowPanel();
				}
			}
		}

	}

	public virtual void ChangeSpawnPosition()
	{
		if (GameController.gameMode != null)
		{
			FGameMode_rcp gs = GameController.gameMode as FGameMode_rcp;
			gs.ChangeSpawnPosition();
		}
	}

	public override void VehicleAtBase
		(FVehicleHome home, VehicleController vc)
	{
		base.VehicleAtBase(home, vc);

		// Only the local player's vehicle arriving sets the flag; the home reached is not checked
		// here.
		if (onLandingStripPanel != null && vc != null &&
			vc.player.isLocal)
		{
			playerAtBase = true;
			if (onLandingStripPanel != null &&
				!onLandingStripPanel.actualStatus)
			{
				onLandingStripPanel.ShowPanel();
			}
		}
	}

	public override void VehicleLeftBase
		(FVehicleHome home, VehicleController vc)
	{
		// Leaving clears the flag only when the home is GameController.actualPlayerHome and the
		// player is local.
		if (vc != null && vc.player != null && vc.player.isLocal &&
			home == GameController.actualPlayerHome)
		{
			playerAtBase = false;
			if (onLandingStripPanel != null && onLandingStripPanel.actualStatus)
			{
				onLandingStripPanel.HidePanel();
			}
		}
	}
}
