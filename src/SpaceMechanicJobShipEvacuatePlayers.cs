/*
 * Moves players standing in a trigger area onto spawn points by respawning them through the
 * current game mode. If the area, the spawn points or the game mode is missing, nothing happens.
 */
using System.Collections.Generic;
using UnityEngine;

public class SpaceMechanicJobShipEvacuatePlayers : MonoBehaviour {
   [SerializeField] private PlayerCharacterSpawnPoint[] spawnPoints;
   [SerializeField] private WobblyPlayerCharacterTriggerNonNetworked area;

   public void EvacuatePlayers() {
      if (!area) {
         return;
      }
      if (spawnPoints == null || spawnPoints.Length == 0) {
         return;
      }
      BaseGamemode gamemode = UnitySingleton<GameInstance>.Instance.GetGamemode();
      if (gamemode) {
         List<PlayerCharacter> players = area.GetOverlappingPlayers();
         // Points are assigned by index modulo count: with 5 players and 3 points, indices
         // 4,3,2,1,0 get points 1,0,2,1,0.
         for (int i = players.Count - 1; i >= 0; i -= 1) {
            PlayerCharacter player = players[i];
            // A player without a controller is skipped, but its index still consumes a spawn slot.
            if (player && player.GetPlayerController()) {
               PlayerCharacterSpawnPoint spawnPoint = spawnPoints[i % spawnPoints.Length];
               if (spawnPoint) {
                  gamemode.SpawnPlayerCharacter(player.GetPlayerController(), null, spawnPoint, true, null);
               }
            }
         }
      }
   }

   /// <summary>
   /// Scans by squared distance, keeping the earlier point on ties; returns null if every entry is
   /// null.
   /// </summary>
   private PlayerCharacterSpawnPoint GetClosestSpawnPoint(Vector3 position) {
      float closestSqrDistance = float.MaxValue;
      PlayerCharacterSpawnPoint closestSpawnPoint = null;
      for (int i = 0; i < spawnPoints.Length; i += 1) {
         PlayerCharacterSpawnPoint spawnPoint = spawnPoints[i];
         if (spawnPoint) {
            float sqrDistance = (position - spawnPoint.transform.position).sqrMagnitude;
            if (sqrDistance < closestSqrDistance) {
               closestSqrDistance = sqrDistance;
               closestSpawnPoint = spawnPoint;
            }
         }
      }
      return closestSpawnPoint;
   }
}
