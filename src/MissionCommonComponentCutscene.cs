using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A mission cutscene: its players are held in a WorldMissionManager cutscene while the dialog
/// plays (onDialogIndexPlayed tells each line), then completedVarSetters are applied if a local
/// player took part. A SELF_TRIGGER cutscene is started by code through CutsceneManual.
/// </summary>
public class MissionCommonComponentCutscene : MonoBehaviour
{
    public enum MissionCommonComponentCutsceneMode
    {
        SELF_TRIGGER
    }

    public event Action<int, List<PlayerController>> onDialogIndexPlayed;

    [SerializeField] private MissionCommonComponentCutsceneMode cutsceneMode;
    [SerializeField] private MissionDialogScriptableObject dialog;
    [SerializeField] private MissionCommonVarSetter[] completedVarSetters;

    public MissionCommonComponentCutsceneMode GetCutsceneMode()
    {
        return cutsceneMode;
    }

    /// <summary>
    /// Yield it: plays the cutscene for these players and ends when it is over.
    /// </summary>
    public IEnumerator CutsceneManual(List<PlayerController> controllers)
    {
        var cutsceneControllers = new List<PlayerController>(controllers);
        var missionManager = UnitySingleton<WorldMissionManager>.Instance;

        missionManager.StartCutscene(this, cutsceneControllers);
        yield return PlaySequence(cutsceneControllers);
        missionManager.EndCutscene(this, cutsceneControllers);

        if (completedVarSetters != null && cutsceneControllers.Exists(x => x && x.IsLocal()))
        {
            foreach (var varSetter in completedVarSetters)
                varSetter?.Apply();
        }
    }

    protected virtual IEnumerator PlaySequence(List<PlayerController> controllers)
    {
        if (dialog)
            yield return dialog.PlayDialogLocally(controllers, index => onDialogIndexPlayed?.Invoke(index, controllers));
    }
}
