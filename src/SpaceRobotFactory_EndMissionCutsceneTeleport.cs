/*
 * Moves players to fixed spawn points at the end of a mission cutscene. Each client asks the
 * server, once per listed controller, to teleport that player. The server respawns the player at
 * the next spawn point in rotation through the gamemode.
 */
using System.Collections.Generic;
using HawkNetworking;
using UnityEngine;

public class SpaceRobotFactory_EndMissionCutsceneTeleport : HawkNetworkSubBehaviour
{
	private byte RPC_SERVER_TELEPORT_PLAYER;

	[SerializeField]
	private SpacePlayerCharacterSpawnPoint[] spawnPoints;

	private int lastTeleportIndex;

	public override void RegisterRPCs(HawkNetworkObject networkObject)
	{
		base.RegisterRPCs(networkObject);
		RPC_SERVER_TELEPORT_PLAYER = networkObject.RegisterRPC(ServerTeleportPlayer);
	}

	public void ClientTeleportPlayers(MissionCommonComponentPrefabCutscene sequence, List<PlayerController> controllers)
	{
		if (networkObject == null)
		{
			return;
		}
		foreach (PlayerController controller in controllers)
		{
			// Only the player's network ID travels; the server resolves it back to a controller.
			networkObject.SendRPC(RPC_SERVER_TELEPORT_PLAYER, RPCRecievers.Server, controller.networkObject.GetNetworkID());
		}
	}

	private void ServerTeleportPlayer(HawkNetReader reader, HawkRPCInfo info)
	{
		if (!networkObject.IsServer())
		{
			return;
		}
		PlayerController playerControllerByNetworkID = UnitySingleton<GameInstance>.Instance.GetPlayerControllerByNetworkID(reader.ReadUInt32());
		// A request is honored only when the sender owns the named player, so one client cannot
		// move another's character.
		if (playerControllerByNetworkID && playerControllerByNetworkID.networkObject.GetOwner() == info.sender)
		{
			if (spawnPoints != null && spawnPoints.Length != 0)
			{
				// Round-robin choice: with 3 spawn points, the fourth accepted request uses index
				// 3 % 3 = 0 and lands on the first point again.
				SpacePlayerCharacterSpawnPoint spacePlayerCharacterSpawnPoint = spawnPoints[lastTeleportIndex % spawnPoints.Length];
				if (spacePlayerCharacterSpawnPoint)
				{
					BaseGamemode gamemode = UnitySingleton<GameInstance>.Instance.GetGamemode();
					if (gamemode)
					{
						gamemode.RespawnPlayerCharacter(playerControllerByNetworkID, spacePlayerCharacterSpawnPoint, bRequireNetworkContext: true);
					}
				}
			}
			// Advances for every accepted request, even when no spawn point or gamemode was found.
			lastTeleportIndex++;
		}
	}
}
