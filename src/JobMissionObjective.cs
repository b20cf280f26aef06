using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The objective line a job shows each of its local players; a JobMission finds it on its own
/// object.
/// </summary>
public class JobMissionObjective : MonoBehaviour
{
    private Dictionary<PlayerController, string> objectives = new Dictionary<PlayerController, string>();

    public void SetJobObjective(string objectiveText, PlayerController playerController)
    {
        SetJobObjective(objectiveText, playerController, true);
    }

    /// <summary>
    /// Without bShow the player's objective is hidden until it is set again with bShow.
    /// </summary>
    public void SetJobObjective(string objectiveText, PlayerController playerController, bool bShow)
    {
        if (!playerController)
            return;

        if (bShow)
            objectives[playerController] = objectiveText;
        else
            objectives.Remove(playerController);
    }

    internal void ClearJobObjective(PlayerController playerController)
    {
        objectives.Remove(playerController);
    }
}
