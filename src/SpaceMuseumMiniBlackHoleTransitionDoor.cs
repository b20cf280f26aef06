/*
 * Adds a check to a transition door that lets the local player through only when a museum mission
 * allows it. The mission id comes from a string that must parse as a Guid; a completed mission
 * always allows passage, and an active museum mission allows it only once every required artifact
 * is found. Anything else, including an unparseable id or a mission of another type, blocks the
 * player.
 */
using System;
using HawkNetworking;
using UnityEngine;
using UnityEngine.Events;

public class SpaceMuseumMiniBlackHoleTransitionDoor : HawkNetworkSubBehaviour
{
    [SerializeField]
    TransitionDoor transitionDoor;
    [SerializeField]
    [WorldMission()]
    string missionGUIDStr;
    [SerializeField]
    [MuseumArtifact]
    string[] artifactsRequired;

    public override void NetworkStart(HawkNetworkObject networkObject)
    {
        base.NetworkStart(networkObject);

        transitionDoor.isLocalPlayerAllowedThroughTrigger.AddCallback(IsPlayerAllowedThroughTrigger);
    }

    bool IsPlayerAllowedThroughTrigger(PlayerController controller)
    {
        Guid guid;
        if(Guid.TryParse(missionGUIDStr, out guid))
        {
            if(UnitySingleton<WorldMissionManager>.Instance.IsMissionCompleted(guid))
                return true;

            WorldMissionMuseum worldMissionMuseum = UnitySingleton<WorldMissionManager>.Instance.GetActiveMission(guid) as WorldMissionMuseum;
            if (worldMissionMuseum)
            {
                // With an empty artifact list an active museum mission lets the player through at
                // once.
                foreach (var artifact in artifactsRequired)
                {
                    if (!worldMissionMuseum.HasFound(artifact))
                        return false;
                }
                return true;
            }
        }
        return false;
    }
}
