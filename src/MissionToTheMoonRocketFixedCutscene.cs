/*
 * Plays a mission UI cutscene once the mission requirements are met. It then applies the
 * completion variable setters and sends nearby local players through a transition door under a
 * fade. Check runs when requirement variables change and when a local player enters the trigger,
 * including a player already inside at network start. cutsceneCoroutine keeps the cutscene from
 * starting twice at the same time.
 */
using System.Collections;
using System.Collections.Generic;
using Game;
using UnityEngine;

public class MissionToTheMoonRocketFixedCutscene : HawkNetworking.HawkNetworkSubBehaviour
{
    [SerializeField]
    private string uiCutsceneKey = "FixedRocket";
    [SerializeField, WorldMission]
    private string missionGUIDStr;
    [SerializeField]
    private MissionCommonComponentRequirements requirements;
    [SerializeField]
    private PlayerControllersRadius controllersRadius;
    [SerializeField]
    private MissionCommonVarSetter[] completedVarSetters;
    [SerializeField]
    private TransitionDoor transitionDoor;
    [SerializeField]
    private WobblyPlayerCharacterTrigger triggerEvent;

    private Coroutine cutsceneCoroutine;

    public override void NetworkStart(HawkNetworking.HawkNetworkObject networkObject)
    {
        base.NetworkStart(networkObject);
        if (triggerEvent.GetOverlappingLocalPlayers().Count > 0)
        {
            // The argument is not used, so passing null just runs Check for players who are
            // already overlapping the trigger.
            OnLocalPlayerEnter(null);
        }
        triggerEvent.onLocalPlayerEnter += OnLocalPlayerEnter;
    }

    private void OnLocalPlayerEnter(PlayerCharacter playerCharacter)
    {
        Check();
    }

    void OnEnable()
    {
        requirements.SetupVariableChangeCallback(OnVariablesChanged, true);
    }

    void OnDisable()
    {
        requirements.UnsetupVariableChangeCallback(OnVariablesChanged);
    }

    private void OnVariablesChanged(WorldMissionCommon mission, string variableGUIDStr, int variableValue)
    {
        Check();
    }

    private void Check()
    {
        // Cutscene clears this at its end, so if the requirements are still met, a later event can
        // start it again.
        if (cutsceneCoroutine != null) return;

        if (requirements.IsRequirementsMet())
        {
            cutsceneCoroutine = StartCoroutine(Cutscene());
        }
    }

    private IEnumerator Cutscene()
    {
        var localControllers = GameInstance.Instance.GetLocalPlayerControllers();
        // A GUID that cannot be parsed gives the default id. The cutscene UI is skipped if no
        // active mission matches the id.
        BetterGuid missionID = System.Guid.TryParse(missionGUIDStr, out var guid) ? guid : default;
        WorldMission mission = WorldMissionManager.Instance.GetActiveMission(missionID);

        if (mission)
        {
            var uiCutscene = mission.GetComponent<WorldMissionUICutscene>();
            if (uiCutscene)
            {
                // StartCutscene and EndCutscene are called for all local controllers, one before
                // and one after the UI playback.
                WorldMissionManager.Instance.StartCutscene(this, localControllers, false, false);
                yield return uiCutscene.PlayCutscene(uiCutsceneKey);
                WorldMissionManager.Instance.EndCutscene(this, localControllers);
            }
        }

        // The setters are applied only when this machine has local player controllers.
        if (localControllers.Count > 0)
        {
            foreach (var varSetter in completedVarSetters)
            {
                varSetter.Apply(true);
            }
        }

        if (transitionDoor)
        {
            // Only local players within controllersRadius are faded to black and sent through the
            // door. After one second, each one that still exists fades back in over two seconds.
            var localControllersLocally = controllersRadius.GetPlayerControllers(localOnly: true);
            foreach (var localController in localControllersLocally)
            {
                localController.GetPlayerBasedUI().GetUIEffectsCanvas().GetFadeCircleEffect().SetFadeAmount(1f);
                transitionDoor.RequestEnter(localController);
            }

            yield return new WaitForSeconds(1f);

            foreach (var localController in localControllersLocally)
            {
                if (localController)
                {
                    localController.GetPlayerBasedUI().GetUIEffectsCanvas().GetFadeCircleEffect().Fade_Out(2f);
                }
            }
        }

        cutsceneCoroutine = null;
    }
}
