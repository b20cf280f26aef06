/*
 * Rewards players for destroying an asteroid. It subscribes to the explosion event of the asteroid
 * behaviour on the same network object. When the exploding collider belongs to a player space
 * ship, it sends a reward RPC to the owner of each controller seated in that ship. On the
 * receiving side, the matching local player is given every reward entry that supports local
 * rewarding.
 */
using HawkNetworking;
using UnityEngine;

class SpaceAsteroidReward : HawkNetworkSubBehaviour
{
	private byte RPC_CLIENT_REWARD;

	[SerializeField] RewardData[] rewardDatas;

	private float timeSinceSentReward;

	public override void RegisterRPCs(HawkNetworkObject networkObject)
	{
		base.RegisterRPCs(networkObject);

		RPC_CLIENT_REWARD = networkObject.RegisterRPC(ClientReward, RPCValidateMask.Server);
	}

	public override void NetworkStart(HawkNetworkObject networkObject)
	{
		base.NetworkStart(networkObject);
	}

	public override void NetworkPost(HawkNetworkObject networkObject)
	{
		base.NetworkPost(networkObject);

		// The object's main network behaviour must be an AsteroidDefenceAsteroid for this
		// subscription.
		AsteroidDefenceAsteroid asteroid = networkObject.GetNetworkBehaviour() as AsteroidDefenceAsteroid;
		asteroid.onExploded += OnExploded;
	}

	private void OnExploded(AsteroidDefenceAsteroid asteroid, Collider collider)
	{
		const float delay = 0.2f;
		// Throttles rewards to one per 0.2 s: with the last send at 10.0, an explosion at 10.15 is
		// ignored and one at 10.25 goes through.
		if (Time.time - timeSinceSentReward < delay)
			return;

		// The timestamp updates before the ship check, so an explosion not caused by a ship also
		// starts the 0.2 s window.
		timeSinceSentReward = Time.time;

		PlayerSpaceShip playerSpaceShip = collider.GetComponentInParent<PlayerSpaceShip>();

		if (playerSpaceShip)
		{
			ActionEnterExitInteract[] actionEnterExitInteracts = playerSpaceShip.GetComponentsInChildren<ActionEnterExitInteract>();

			foreach (ActionEnterExitInteract actionEnterExitInteract in actionEnterExitInteracts)
			{
				foreach (PlayerControllerMessage playerController in actionEnterExitInteract.GetVehicleInfo().GetControllersInVehicle())
				{
					PlayerController player = (PlayerController)playerController;
					// Sent only to the owner of that player's network object, carrying the
					// player's network ID.
					networkObject.SendRPC(RPC_CLIENT_REWARD, player.networkObject.GetOwner(), player.networkObject.GetNetworkID());
				}
			}
		}
	}

	private void ClientReward(HawkNetReader reader, HawkRPCInfo info)
	{
		uint playerNetworkID = reader.ReadUInt32();
		PlayerController playerController = UnitySingleton<GameInstance>.Instance.GetPlayerControllerByNetworkID(playerNetworkID);

		// Applies only when the ID resolves to a locally controlled player on this peer.
		if (playerController && playerController.IsLocal())
		{
			foreach (var rewardData in rewardDatas)
			{
				// Reward entries not implementing IRewardLocal are skipped.
				IRewardLocal rewardLocal = rewardData as IRewardLocal;
				rewardLocal?.RewardLocal(playerController);
			}
		}
	}
}
