using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An interaction that plays a mission dialog as a cutscene for the interacting player (on that
/// player's machine), then applies completedVarSetters. It is offered while interactable, while the
/// requirements are met and while that player is not already hearing it.
/// </summary>
public class MissionCommonComponentActionInteractMissionDialog : ActionInteract
{
    public event Action<int, List<PlayerController>> onDialogIndexPlayed;
    public event Action<PlayerController> onStartedPlaying;

    [SerializeField] private MissionDialogScriptableObject dialog;
    [SerializeField] private MissionCommonComponentRequirements requirements;
    [SerializeField] private MissionCommonVarSetter[] completedVarSetters;

    private HashSet<PlayerController> playingControllers = new HashSet<PlayerController>();

    public void SetInteractable(bool bInteractable)
    {
        this.bInteractable = bInteractable;
    }

    public override bool IsAllowedToInteract(PlayerController playerController)
    {
        return base.IsAllowedToInteract(playerController)
            && (requirements == null || requirements.IsRequirementsMet())
            && !playingControllers.Contains(playerController);
    }

    protected override void OnInteract(PlayerController playerController)
    {
        StartCoroutine(PlayDialog(playerController));
    }

    private IEnumerator PlayDialog(PlayerController playerController)
    {
        var controllers = new List<PlayerController>() { playerController };
        playingControllers.Add(playerController);
        onStartedPlaying?.Invoke(playerController);

        var missionManager = UnitySingleton<WorldMissionManager>.Instance;
        missionManager.StartCutscene(this, controllers);
        if (dialog)
            yield return dialog.PlayDialogLocally(controllers, index => onDialogIndexPlayed?.Invoke(index, controllers));
        missionManager.EndCutscene(this, controllers);

        playingControllers.Remove(playerController);
        if (playerController && completedVarSetters != null)
        {
            foreach (var varSetter in completedVarSetters)
                varSetter?.Apply();
        }
    }
}
