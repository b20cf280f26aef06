/*
 * Slows and recolours players while they stand in a drooping plant's trigger, and undoes it when
 * they leave. Only the server applies the changes.
 */
using FMODUnity;
using HawkNetworking;
using UnityEngine;

public class SpacePlant_DroopingDrip : HawkNetworkSubBehaviour
{
    [SerializeField]
    float speedOverrideScale = 0.1f;
    [SerializeField]
    Color wobblyColorOverride;

    [SerializeField]
    WobblyPlayerCharacterTrigger trigger;

    public override void NetworkStart(HawkNetworkObject networkObject)
    {
        base.NetworkStart(networkObject);

        trigger.onPlayerEnter += OnPlayerEnter;
        trigger.onPlayerExit += OnPlayerExit;
    }

    void OnPlayerEnter(PlayerCharacter playerCharacter)
    {
        if (networkObject.IsServer() && playerCharacter)
        {
            // Multiplies speed by speedOverrideScale (0.1 by default) on entry; exit sets it back
            // to 1.0, not to any earlier value.
            playerCharacter.GetPlayerCharacterMovement()?.SetSpeedMultiplier(speedOverrideScale);
            // Entry and exit pass the same colour, with 0.0 as the last argument here and 1.0 on
            // exit.
            playerCharacter.GetPlayerCharacterCustomize()?.SetCharacterColor(wobblyColorOverride, true, 0.0f);
        }
    }
    void OnPlayerExit(PlayerCharacter playerCharacter)
    {
        if (networkObject.IsServer() && playerCharacter)
        {
            playerCharacter.GetPlayerCharacterMovement()?.SetSpeedMultiplier(1.0f);
            playerCharacter.GetPlayerCharacterCustomize()?.SetCharacterColor(wobblyColorOverride, true, 1.0f);
        }
    }
}
