/*
 * On the server, respawns players at the room's spawn points in turn, cycling through them by
 * index.
 */
using HawkNetworking;
using UnityEngine;

internal class SpaceRescueDungeonRoomStart : MonoBehaviour
{
	[SerializeField]
	private PlayerCharacterSpawnPoint[] spawnPoints;

	private int spawnIndex;

	internal void ServerTeleportCharacter(PlayerController playerController)
	{
		if (spawnPoints != null && spawnPoints.Length != 0 && HawkNetworkManager.DefaultInstance.IsServer() && playerController)
		{
			// With 3 points, the fourth call finds the index at 3, which wraps to point 0.
			spawnIndex %= spawnPoints.Length;
			BaseGamemode gamemode = UnitySingleton<GameInstance>.Instance.GetGamemode();
			if (gamemode)
			{
				gamemode.RespawnPlayerCharacter(playerController, spawnPoints[spawnIndex]);
			}
			spawnIndex++;
		}
	}
}
