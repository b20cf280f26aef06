/*
 * Keeps the rover's side panels in step with whether the vehicle is enabled, opening them when
 * enabled and closing them when disabled. bSidesUp stops a clip from playing twice in a row. If
 * the animation or clip is missing, the flag stays as it was.
 */
using HawkNetworking;
using UnityEngine;

public class SpaceVehicleAsteroidRover : HawkNetworkSubBehaviour
{
	//
	//	Networking
	//
	///////////////////////////////////////////////////////////////////////////
	public override void NetworkStart(HawkNetworkObject networkObject)
	{
		base.NetworkStart(networkObject);

		// Applies the current state first, so a vehicle that is already enabled opens its sides,
		// and only then follows changes.
		OnVehicleEnabledChanged(playerVehicle.IsVehicleEnabled());
		playerVehicle.onVehicleEnabledChanged += OnVehicleEnabledChanged;
	}


	//
	//	Components
	//
	///////////////////////////////////////////////////////////////////////////
	[SerializeField]
	PlayerVehicle playerVehicle = null;
	[SerializeField]
	Animation sideAnimation = null;
	[SerializeField]
	AnimationClip sideAnimationClip_Up = null;
	[SerializeField]
	AnimationClip sideAnimationClip_Down = null;
	bool bSidesUp = false;

	void OnVehicleEnabledChanged(bool bVehicleEnabled)
	{
		if (bVehicleEnabled)
		{
			// open the sides
			if (!bSidesUp && sideAnimation && sideAnimationClip_Up)
			{
				bSidesUp = true;
				sideAnimation.Play(sideAnimationClip_Up.name);
			}
		}
		else
		{
			// close the sides
			if (bSidesUp && sideAnimation && sideAnimationClip_Down)
			{
				bSidesUp = false;
				sideAnimation.Play(sideAnimationClip_Down.name);
			}
		}
	}
}
