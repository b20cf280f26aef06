using System;
using System.Collections;
using System.Collections.Generic;
using Game;
using UnityEngine;

/// <summary>
/// Knows the active missions by GUID and the completed ones, and passes each change of a mission
/// variable to the callbacks added for that mission. It also runs the players' cutscenes: one
/// owner at a time per player; while it plays the player's gameplay input can be off, and when it
/// ends the camera goes back to where it was.
/// </summary>
public class WorldMissionManager : UnitySingleton<WorldMissionManager>
{
    private class PlayerCutscene
    {
        public object owner;
        public bool bInputDisabled;
        public bool bRestoreCamera;
        public CameraFocus previousCameraFocus;
    }

    /// <summary>
    /// GUIDs of the missions this player has completed (the save data's list).
    /// </summary>
    [SerializeField] private List<string> completedMissionGUIDs = new List<string>();

    private List<WorldMission> activeMissions = new List<WorldMission>();
    private Dictionary<Guid, Action<WorldMissionCommon, string, int>> variableChangeCallbacks = new Dictionary<Guid, Action<WorldMissionCommon, string, int>>();
    private Dictionary<PlayerController, PlayerCutscene> cutscenes = new Dictionary<PlayerController, PlayerCutscene>();

    public WorldMission GetActiveMission(BetterGuid missionGuid)
    {
        Guid guid = missionGuid;
        if (guid == Guid.Empty)
            return null;

        foreach (var mission in activeMissions)
        {
            if (mission && mission.GetMissionGUID() == guid)
                return mission;
        }
        return null;
    }

    public bool IsMissionCompleted(Guid missionGuid)
    {
        foreach (var completed in completedMissionGUIDs)
        {
            if (Guid.TryParse(completed, out var guid) && guid == missionGuid)
                return true;
        }
        return false;
    }

    internal void AssignMission(WorldMission mission)
    {
        if (!activeMissions.Contains(mission))
            activeMissions.Add(mission);
    }

    internal void UnassignMission(WorldMission mission)
    {
        activeMissions.Remove(mission);
    }

    internal void AddVariableChangeCallback(Guid missionGuid, Action<WorldMissionCommon, string, int> callback)
    {
        variableChangeCallbacks.TryGetValue(missionGuid, out var callbacks);
        variableChangeCallbacks[missionGuid] = callbacks + callback;
    }

    internal void RemoveVariableChangeCallback(Guid missionGuid, Action<WorldMissionCommon, string, int> callback)
    {
        if (variableChangeCallbacks.TryGetValue(missionGuid, out var callbacks))
            variableChangeCallbacks[missionGuid] = callbacks - callback;
    }

    internal void OnMissionVariableChanged(WorldMissionCommon mission, string variableGUIDStr, int value)
    {
        if (variableChangeCallbacks.TryGetValue(mission.GetMissionGUID(), out var callbacks))
            callbacks?.Invoke(mission, variableGUIDStr, value);
    }

    public void StartCutscene(object owner, List<PlayerController> controllers, bool bDisableInput = true, bool bHideHUD = true)
    {
        foreach (var controller in new List<PlayerController>(controllers))
            StartCutscene(owner, controller, bDisableInput, bHideHUD);
    }

    /// <summary>
    /// The player's cutscene now belongs to owner, taking over one that another owner started. Only
    /// a local player's input and camera are touched; the HUD is not drawn here, so bHideHUD changes
    /// nothing.
    /// </summary>
    public void StartCutscene(object owner, PlayerController controller, bool bDisableInput = true, bool bHideHUD = true)
    {
        if (!controller)
            return;

        if (!cutscenes.TryGetValue(controller, out var cutscene))
        {
            cutscene = new PlayerCutscene();
            cutscene.bRestoreCamera = true;
            cutscene.previousCameraFocus = controller.IsLocal() ? controller.GetCurrentCameraFocus() : null;
            cutscenes[controller] = cutscene;
        }
        cutscene.owner = owner;

        if (bDisableInput && !cutscene.bInputDisabled && controller.IsLocal())
        {
            cutscene.bInputDisabled = true;
            controller.GetPlayerControllerInputManager().DisableGameplayInput(this);
        }
    }

    public void EndCutscene(object owner, List<PlayerController> controllers)
    {
        foreach (var controller in new List<PlayerController>(controllers))
            StopCutscene(owner, controller, true);
    }

    /// <summary>
    /// Ends the player's cutscene if owner runs it: input comes back, and the camera returns to the
    /// focus it had before (smoothly or not), unless ClearPreviousCamera was called.
    /// </summary>
    public void StopCutscene(object owner, PlayerController controller, bool bSmoothCamera)
    {
        if (!controller || !cutscenes.TryGetValue(controller, out var cutscene) || cutscene.owner != owner)
            return;

        cutscenes.Remove(controller);
        if (cutscene.bInputDisabled)
            controller.GetPlayerControllerInputManager().EnableGameplayInput(this);

        if (cutscene.bRestoreCamera && controller.IsLocal())
        {
            if (cutscene.previousCameraFocus)
                controller.SetOwnerCameraFocus(cutscene.previousCameraFocus, bSmoothCamera);
            else
                controller.SetOwnerCameraFocusPlayer();
        }
    }

    public bool IsPlayingCutscene(PlayerController controller)
    {
        return controller && cutscenes.ContainsKey(controller);
    }

    public bool IsPlayingCutscene(object owner, PlayerController controller)
    {
        return controller && cutscenes.TryGetValue(controller, out var cutscene) && cutscene.owner == owner;
    }

    /// <summary>
    /// The camera stays where the cutscene leaves it when the cutscene ends.
    /// </summary>
    public void ClearPreviousCamera(PlayerController controller)
    {
        if (controller && cutscenes.TryGetValue(controller, out var cutscene))
        {
            cutscene.bRestoreCamera = false;
            cutscene.previousCameraFocus = null;
        }
    }

    /// <summary>
    /// A cutscene run on owner: the players look through cameraFocus (if any) while the dialog plays.
    /// Yield the result to wait for the end.
    /// </summary>
    public Coroutine PlaySimpleCutscene(MonoBehaviour owner, List<PlayerController> controllers, CameraFocus cameraFocus, MissionDialogScriptableObject dialog)
    {
        return owner.StartCoroutine(SimpleCutscene(owner, new List<PlayerController>(controllers), cameraFocus, dialog));
    }

    private IEnumerator SimpleCutscene(object owner, List<PlayerController> controllers, CameraFocus cameraFocus, MissionDialogScriptableObject dialog)
    {
        StartCutscene(owner, controllers);

        if (cameraFocus)
        {
            foreach (var controller in controllers)
            {
                if (controller && controller.IsLocal())
                    controller.SetOwnerCameraFocus(cameraFocus, true);
            }
        }

        if (dialog)
            yield return dialog.PlayDialogLocally(controllers);

        EndCutscene(owner, controllers);
    }
}
