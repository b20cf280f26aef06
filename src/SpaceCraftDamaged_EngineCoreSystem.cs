/*
 * Runs a timed lever puzzle that ends with the engine core being released. Levers must be pulled
 * in array order. On the server, each pull unlocks the next lever and restarts a timer, and when
 * the time runs out every lever is reset. Each pull also broadcasts a short look-at-core cutscene
 * and sends the count of pulled levers to the animator. Timer RPCs drive flashing lights and an
 * FMOD alarm loop whose parameter steps through the sound states. A server method spawns the core
 * and broadcasts the release, which hides objects and may set a mission variable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using FMOD.Studio;
using FMODUnity;
using HawkNetworking;
using UnityEngine;
using UnityEngine.AddressableAssets;


public class SpaceCraftDamaged_EngineCoreSystem : HawkNetworkBehaviour
{
    [SerializeField] private ActionInteractLever[] leversInOrder;
    /// <summary>
    /// Seconds allowed after a pull to pull the next lever; ServerTimerUpdate resets the puzzle
    /// when this runs out.
    /// </summary>
    [SerializeField] private float timeToReachNextLevel = 10.0f;
    [SerializeField] private float lookAtEngineCoreCameraSeconds = 2.0f;
    [SerializeField] private CameraFocusLookAt engineCoreCamera;
    [SerializeField] private Animator animator;
    [SerializeField] private WobblyPlayerCharacterTrigger cutscenePlayers;
    [SerializeField] private Transform coreSpawnTransform;
    [SerializeField] private AssetReference corePrefab;
    [SerializeField] private MissionCommonComponentRequirements varSetRequirements;
    [SerializeField] private MissionCommonVarSetter coreReleasedVarSet;
    [SerializeField] private Animator flashingLightsAnimator;

    [SerializeField, EventRef] private string timerSoundLoop;
    [SerializeField] private WobblyAudioCameraTrigger timerSoundTrigger;

    [SerializeField] private GameObject[] hideWhenComplete;

    /// <summary>
    /// serverTimerCoroutine is used only on the server. cutsceneCoroutine is kept per peer and
    /// blocks overlapping camera cutscenes.
    /// </summary>
    private Coroutine serverTimerCoroutine;
    private Coroutine cutsceneCoroutine;

    /// <summary>
    /// Only ClientCoreReleased sets this, and nothing clears it, so players who enter the trigger
    /// later can still apply the variable.
    /// </summary>
    private bool bCoreReleased;
    private EventInstance timerSoundInstance;

    /// <summary>
    /// Each peer's copy of the server's timer flag, received through ClientSetTimerOn.
    /// </summary>
    private bool bTimerOn;
    /// <summary>
    /// The values are sent as a byte and passed to the alarm parameter as a float from 0 to 3.
    /// </summary>
    private enum SpaceCraftDamaged_EngineCoreSystem_SoundState : byte
    {
        Normal = 0,
        High = 1,
        Fail = 2,
        Success = 3
    };
    private byte timerSoundState;


    private byte RPC_CLIENT_SET_STATE;
    private byte RPC_CLIENT_SET_TIMER_ON;
    private byte RPC_CLIENT_TRIGGER_CUTSCENE;
    private byte RPC_CLIENT_CORE_RELEASED;


    protected override void RegisterRPCs(HawkNetworkObject networkObject)
    {
        base.RegisterRPCs(networkObject);
        RPC_CLIENT_SET_STATE = networkObject.RegisterRPC(ClientSetState, RPCValidateMask.Server);
        RPC_CLIENT_SET_TIMER_ON = networkObject.RegisterRPC(ClientSetTimerOn, RPCValidateMask.Server);
        RPC_CLIENT_TRIGGER_CUTSCENE = networkObject.RegisterRPC(ClientTriggerCutscene, RPCValidateMask.Server);
        RPC_CLIENT_CORE_RELEASED = networkObject.RegisterRPC(ClientCoreReleased, RPCValidateMask.Server);
    }

    protected override void NetworkStart(HawkNetworkObject networkObject)
    {
        base.NetworkStart(networkObject);

        cutscenePlayers.onLocalPlayerEnter += this.OnLocalPlayerEnter;

        this.timerSoundTrigger.onFirstCameraEntered += this.OnFirstCameraEnterSoundTrigger;
        this.timerSoundTrigger.onLastCameraExited += this.OnLastCameraExitedSoundTrigger;
    }

    protected override void NetworkPost(HawkNetworkObject networkObject)
    {
        base.NetworkPost(networkObject);

        if (networkObject.IsServer() && this.leversInOrder != null)
        {
            for (int i = 0; i < this.leversInOrder.Length; i++)
            {
                ActionInteractLever lever = this.leversInOrder[i];
                // Only the first lever starts interactable; OnServerLeverPulled unlocks the rest
                // one at a time.
                bool bInteractable = i == 0;
                // If the lever's network object is not ready yet, setup waits for its networkPost
                // callback. The cast to object makes this a plain reference test.
                if ((object)lever.networkObject != null)
                    this.InitalizeLever(lever, bInteractable);
                else
                    lever.networkPost.AddCallback((postNetworkObject) => this.InitalizeLever(lever, bInteractable));
            }
        }
    }


    protected override void OnDestroy()
    {
        base.OnDestroy();

        if (this.timerSoundInstance.isValid())
        {
            this.timerSoundInstance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
            this.timerSoundInstance.release();
        }
    }

    /// <summary>
    /// This is called only from the server branch of NetworkPost, so OnServerLeverPulled only runs
    /// on the server.
    /// </summary>
    private void InitalizeLever(ActionInteractLever lever, bool bInteractable)
    {
        if ((object)lever.networkObject == null)
        {
            Debug.LogError("Can't initalize lever because networkobject is null");
            return;
        }

        lever.ServerSetInteractable(bInteractable);
        lever.onLeverPulled.AddListener(() => this.OnServerLeverPulled(lever));
    }

    /// <summary>
    /// Handles a local player who enters after the core was released; ClientCoreReleased handles
    /// players who are already inside.
    /// </summary>
    private void OnLocalPlayerEnter(PlayerCharacter playerCharacter)
    {
        if (this.bCoreReleased && this.cutscenePlayers.ContainsLocalPlayers())
        {
            if (this.coreReleasedVarSet.IsMissionActive() && this.varSetRequirements.IsRequirementsMet())
                this.coreReleasedVarSet.Apply(true);
        }
    }

    private void OnFirstCameraEnterSoundTrigger(GameplayCamera gameplayCamera)
    {
        // With the timer off there is nothing to play, and any existing instance is left as it is.
        if (!this.bTimerOn)
            return;


        // The loop starts at the last state received, for example High if the camera enters during
        // the last 20% of the timer.
        if (!this.timerSoundInstance.isValid() && !string.IsNullOrEmpty(this.timerSoundLoop))
        {
            this.timerSoundInstance = RuntimeManager.CreateInstance(this.timerSoundLoop);
            this.timerSoundInstance.setParameterByName("Shipwreck_EngineCoreAlarm", Convert.ToSingle(this.timerSoundState));
            this.timerSoundInstance.start();
        }
    }

    /// <summary>
    /// clearHandle after release makes isValid false, so a later camera entry or timer-on can
    /// create a fresh instance.
    /// </summary>
    private void OnLastCameraExitedSoundTrigger(GameplayCamera gameplayCamera)
    {
        if (this.timerSoundInstance.isValid())
        {
            this.timerSoundInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
            this.timerSoundInstance.release();
            this.timerSoundInstance.clearHandle();
        }
    }

    private void AnimationEvent_SpawnCore()
    {
        // Returns on clients and before network setup, so only the server spawns the core.
        if (this.networkObject == null || !this.networkObject.IsServer())
            return;

        if(this.coreSpawnTransform)
            NetworkPrefab.SpawnNetworkPrefab(this.corePrefab, null, this.coreSpawnTransform.position, this.coreSpawnTransform.rotation, null, true, true, false, true);

        // Server | Others makes the server run ClientCoreReleased too. The RPC is sent even if no
        // spawn transform is set.
        this.networkObject.SendRPC(this.RPC_CLIENT_CORE_RELEASED, true, RPCRecievers.Server | RPCRecievers.Others);
    }

    private void ServerReset()
    {
        if (this.networkObject == null || !this.networkObject.IsServer())
            return;

        // Restores the starting layout: every lever unpulled, lever 0 interactable and the rest
        // locked.
        if (this.leversInOrder != null)
        {
            if (this.leversInOrder.Length > 0)
            {
                this.leversInOrder[0].ServerSetInteractable(true);
                this.leversInOrder[0].ServerSetLeverPulled(false);
            }

            for (int i = 1; i < this.leversInOrder.Length; i++)
            {
                ActionInteractLever lever = this.leversInOrder[i];
                lever.ServerSetInteractable(false);
                lever.ServerSetLeverPulled(false);
            }
        }

        // Nulling the handle lets the next pull start a fresh timer.
        if (this.serverTimerCoroutine != null)
        {
            this.StopCoroutine(this.serverTimerCoroutine);
            this.serverTimerCoroutine = null;
        }

        // Turns the timer off with the current sound state, which is Fail when this is reached
        // from a timeout.
        this.networkObject.SendRPC(this.RPC_CLIENT_SET_TIMER_ON, RPCRecievers.All, false, this.timerSoundState);
        // Lever pulls send this state RPC with an extra true flag. Its buffered copy is cleared
        // here before state 0 is sent.
        this.networkObject.ClearBuffered(this.RPC_CLIENT_SET_STATE);
        this.networkObject.SendRPC(this.RPC_CLIENT_SET_STATE, RPCRecievers.All, 0);
    }

    /// <summary>
    /// Each start measures from the current pull and sends Normal first.
    /// </summary>
    private IEnumerator ServerTimerUpdate()
    {
        float time = Time.time;

        this.timerSoundState = (byte)SpaceCraftDamaged_EngineCoreSystem_SoundState.Normal;
        this.networkObject.SendRPC(this.RPC_CLIENT_SET_TIMER_ON, RPCRecievers.All, true, this.timerSoundState);

        float timeTillHighIntensityAlarm = this.timeToReachNextLevel * 0.8f;

        // With timeToReachNextLevel at 10, the alarm switches to High after 8 s, and the puzzle
        // resets once more than 10 s have passed since the pull.
        while (Time.time - time <= timeTillHighIntensityAlarm)
            yield return null;

        this.timerSoundState = (byte)SpaceCraftDamaged_EngineCoreSystem_SoundState.High;
        this.networkObject.SendRPC(this.RPC_CLIENT_SET_TIMER_ON, RPCRecievers.All, true, this.timerSoundState);

        while (Time.time - time <= this.timeToReachNextLevel)
            yield return null;

        // Timer time has exceeded, reset
        this.timerSoundState = (byte)SpaceCraftDamaged_EngineCoreSystem_SoundState.Fail;

        // ServerReset broadcasts timer-off carrying Fail, so clients set the alarm to Fail before
        // it fades out.
        this.ServerReset();
    }

    private void OnServerLeverPulled(ActionInteractLever lever)
    {
        // This is the pulled lever's index, or -1 if it is not in the array. It is an sbyte to
        // match ReadSByte in ClientSetState.
        sbyte leverIndex = (sbyte)Array.IndexOf(this.leversInOrder, lever);
        if (leverIndex < 0)
            return;

        // The value now counts the levers pulled. With 3 levers, pulling lever 1 gives 2, which
        // unlocks lever 2 and restarts the timer. Pulling lever 2 gives 3, which ends the timer
        // with Success.
        leverIndex++;

        // Every valid pull, including the last, asks peers to play the look-at-core cutscene.
        this.networkObject.SendRPC(this.RPC_CLIENT_TRIGGER_CUTSCENE, RPCRecievers.All);

        // Was last lever pulled go to next stage!
        if (leverIndex >= this.leversInOrder.Length)
        {
            if (this.serverTimerCoroutine != null)
                StopCoroutine(this.serverTimerCoroutine);

            this.timerSoundState = (byte)SpaceCraftDamaged_EngineCoreSystem_SoundState.Success;
            this.networkObject.SendRPC(this.RPC_CLIENT_SET_TIMER_ON, RPCRecievers.All, false, this.timerSoundState);
        }
        else
        {
            this.leversInOrder[leverIndex].ServerSetInteractable(true);
            // Restarting the timer rather than continuing it gives the full timeToReachNextLevel
            // for each lever.
            if (this.serverTimerCoroutine == null)
                this.serverTimerCoroutine = StartCoroutine(this.ServerTimerUpdate());
            else
            {
                this.StopCoroutine(this.serverTimerCoroutine);
                this.serverTimerCoroutine = StartCoroutine(this.ServerTimerUpdate());
            }
        }

        // Server | Others includes the server, so its animator moves too. The true flag goes with
        // the ClearBuffered call in ServerReset.
        this.networkObject.SendRPC(this.RPC_CLIENT_SET_STATE, true, RPCRecievers.Server | RPCRecievers.Others, leverIndex);
    }

    /// <summary>
    /// Wraps a WorldMissionManager cutscene around pointing each local controller's camera at
    /// engineCoreCamera for lookAtEngineCoreCameraSeconds. Clearing cutsceneCoroutine at the end
    /// lets the next pull play it again.
    /// </summary>
    private IEnumerator LookAtEngineCoreCutscene(List<PlayerController> localControllers)
    {
        UnitySingleton<WorldMissionManager>.Instance.StartCutscene(this, localControllers);

        if (this.engineCoreCamera)
        {
            foreach (PlayerController localPlayerController in localControllers)
                localPlayerController.SetOwnerCameraFocus(this.engineCoreCamera, true);
        }

        yield return new WaitForSeconds(this.lookAtEngineCoreCameraSeconds);

        UnitySingleton<WorldMissionManager>.Instance.EndCutscene(this, localControllers);

        this.cutsceneCoroutine = null;
    }

    private void ClientCoreReleased(HawkNetReader reader, HawkRPCInfo info)
    {
        this.bCoreReleased = true;

        if (this.flashingLightsAnimator)
            this.flashingLightsAnimator.SetTrigger("tLightsOff");

        // Only peers with local players inside the trigger apply the variable, and only while its
        // mission is active and the requirements are met.
        if (this.cutscenePlayers.ContainsLocalPlayers())
        {
            if (this.coreReleasedVarSet.IsMissionActive() && this.varSetRequirements.IsRequirementsMet())
                this.coreReleasedVarSet.Apply(true);
        }

        // Hide all specified objects once core is released
        if (this.hideWhenComplete != null)
        {
            foreach (GameObject hide in this.hideWhenComplete)
            {
                if (hide)
                    hide.SetActive(false);
            }
        }
    }

    private void ClientTriggerCutscene(HawkNetReader reader, HawkRPCInfo info)
    {
        // A cutscene still playing from an earlier pull makes this trigger do nothing.
        if (this.cutsceneCoroutine != null)
            return;

        if (this.cutscenePlayers)
        {
            // Only local players who overlap the trigger and have a controller take part. If none
            // qualify, no cutscene starts.
            List<PlayerCharacter> overlappingLocalPlayers = this.cutscenePlayers.GetOverlappingLocalPlayers();
            if (overlappingLocalPlayers.Count > 0)
            {
                List<PlayerController> localPlayerControllers = new List<PlayerController>();

                foreach (PlayerCharacter overlapping in overlappingLocalPlayers)
                {
                    if (overlapping)
                    {
                        PlayerController playerController = overlapping.GetPlayerController();
                        if (playerController)
                            localPlayerControllers.Add(playerController);
                    }
                }

                if (localPlayerControllers.Count > 0)
                    this.cutsceneCoroutine = StartCoroutine(this.LookAtEngineCoreCutscene(localPlayerControllers));
            }
        }
    }

    private void ClientSetTimerOn(HawkNetReader reader, HawkRPCInfo info)
    {
        // The payload order is bool then byte, matching every SET_TIMER_ON send.
        this.bTimerOn = reader.ReadBoolean();
        this.timerSoundState = reader.ReadByte();


        if (this.flashingLightsAnimator)
            this.flashingLightsAnimator.SetBool("bLightsFlashing", this.bTimerOn);

        if (this.bTimerOn)
        {
            // A new loop starts only when local players are in the trigger; a loop already running
            // just takes the new state, for example Normal 0 to High 1.
            if (!this.timerSoundInstance.isValid())
            {
                if (this.cutscenePlayers.ContainsLocalPlayers())
                {
                    if (!string.IsNullOrEmpty(this.timerSoundLoop))
                    {
                        this.timerSoundInstance = RuntimeManager.CreateInstance(this.timerSoundLoop);
                        this.timerSoundInstance.setParameterByName("Shipwreck_EngineCoreAlarm", Convert.ToSingle(this.timerSoundState));
                        this.timerSoundInstance.start();
                    }
                }
            }
            else
                this.timerSoundInstance.setParameterByName("Shipwreck_EngineCoreAlarm", Convert.ToSingle(this.timerSoundState));
        }
        else
        {
            // The final state, Fail or Success, is applied before the fade-out.
            if (this.timerSoundInstance.isValid())
            {
                this.timerSoundInstance.setParameterByName("Shipwreck_EngineCoreAlarm", Convert.ToSingle(this.timerSoundState));
                this.timerSoundInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
                this.timerSoundInstance.release();
                this.timerSoundInstance.clearHandle();
            }
        }
    }

    private void ClientSetState(HawkNetReader reader, HawkRPCInfo info)
    {
        // This is the number of levers pulled, and 0 after a reset.
        sbyte state = reader.ReadSByte();

        if (this.animator)
            this.animator.SetInteger("state", state);
    }

}
