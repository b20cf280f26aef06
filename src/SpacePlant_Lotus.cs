/*
 * Plays a lotus plant animation and applies a blur-and-tint screen effect to nearby local players
 * when someone enters its trigger. On the server, entering starts a coroutine that sends the
 * trigger RPC to all clients, waits for the animation to end, and repeats while players remain
 * inside. Each client plays the clip and adds or refreshes a SpacePlant_LotusEffect on the camera
 * of each local player within the effect radius.
 */
using FMODUnity;
using HawkNetworking;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

public class SpacePlant_Lotus : HawkNetworkSubBehaviour
{
    protected byte RPC_CLIENT_TRIGGER;

    [Header("Trigger")]
    [SerializeField]
    WobblyPlayerCharacterTriggerNonNetworked trigger;
    [SerializeField]
    Animation animation;
    [SerializeField]
    AnimationClip clip;
    [SerializeField]
    PlayerControllersRadius effectRadius;

    [Header("Blur Settings")]
    [SerializeField]
    int iterations;
    [SerializeField]
    int downRes;

    [Header("Effect Settings")]
    [SerializeField]
    float lastForSeconds = 10.0f;

    [Header("Tint Settings")]
    [SerializeField]
    [ColorUsage(false, true)]
    Color tint;

    Coroutine waitTillAvaliableCoroutine;

    public override void RegisterRPCs(HawkNetworkObject networkObject)
    {
        base.RegisterRPCs(networkObject);

        RPC_CLIENT_TRIGGER = networkObject.RegisterRPC(ClientTrigger, RPCValidateMask.Server);
    }
    public override void NetworkStart(HawkNetworkObject networkObject)
    {
        base.NetworkStart(networkObject);

        trigger.onServerPlayerEnter += OnServerPlayerEnter;
    }
    void OnServerPlayerEnter(PlayerCharacter playerCharacter)
    {
        // Entries during playback or while the coroutine runs are ignored; the running loop
        // re-triggers for players still inside.
        if (!animation || animation.isPlaying)
            return;

        if (waitTillAvaliableCoroutine != null)
            return;

        waitTillAvaliableCoroutine = StartCoroutine(WaitTillAvaliable());
    }
    IEnumerator WaitTillAvaliable()
    {
        do
        {
            // The RPC goes to all receivers, which includes the server, so the server's own
            // animation is what the loop below waits on.
            networkObject.SendRPC(RPC_CLIENT_TRIGGER, RPCRecievers.All);

            // Waits one frame so the clip started by the RPC reports isPlaying before the wait
            // loop checks it.
            yield return null;

            while (animation.isPlaying)
                yield return null;
        }
        while (trigger.ContainsPlayers());

        // Clearing the handle lets the next player entry start a new cycle.
        waitTillAvaliableCoroutine = null;
    }

    void ClientTrigger(HawkNetReader reader, HawkRPCInfo info)
    {
        if (animation && clip)
        {
            animation.Play(clip.name);
            // Sampling right after Play applies the clip's first frame at once.
            animation.Sample();
        }

        if (effectRadius)
        {
            PlayerController[] localPlayerControllers = effectRadius.GetPlayerControllers(true);
            foreach (var controller in localPlayerControllers)
            {
                GameplayCamera gameplayCamera = controller.GetGameplayCamera();
                if (gameplayCamera)
                {
                    // GetOrAddComponent reuses one effect per camera, so repeated triggers call
                    // Set on the same component rather than stacking effects.
                    SpacePlant_LotusEffect lotusEffect = gameplayCamera.gameObject.GetOrAddComponent<SpacePlant_LotusEffect>();
                    if (lotusEffect)
                    {
                        lotusEffect.Set(iterations, downRes, tint, lastForSeconds);
                    }
                }
            }
        }
    }
}
