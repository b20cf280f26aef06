/*
 * Sets a player's air mode when they enter this trigger zone, and pairs each automatic door with
 * its own trigger. The enter path climbs to the SpacePlayerCharacter above the entering character
 * and sets the configured airMode on it through the server call. An option lets players who are
 * currently in a vehicle keep their current mode.
 */
using UnityEngine;

[System.Serializable]
public class SpaceAirLockDoorData
{
    public AutomaticDoor door;
    public WobblyPlayerCharacterTriggerNonNetworked doorTrigger;
}

public class SpaceAirLockTrigger : WobblyPlayerCharacterTriggerNonNetworked
{
    [SerializeField]
    private SpaceAirMode airMode;

    [SerializeField]
    private bool bDontChangeIfInVehicle;

    protected override void OnPlayerEnter(PlayerCharacter playerCharacter)
    {
        base.OnPlayerEnter(playerCharacter);

        if (playerCharacter)
        {
            // The lookup starts on the character's own object and climbs its parents, so
            // characters without one are ignored.
            SpacePlayerCharacter spacePlayerCharacter = playerCharacter.GetComponentInParent<SpacePlayerCharacter>();

            if (spacePlayerCharacter)
            {
                if (bDontChangeIfInVehicle)
                {
                    PlayerController controller = playerCharacter.GetPlayerController();

                    if (controller)
                    {
                        PlayerControllerInteractor interactor = controller.GetPlayerControllerInteractor();

                        // A vehicle means the interactor's entered action is on an object with an
                        // IVehicle component; returning here leaves the air mode unchanged.
                        if (interactor && interactor.HasEnteredAction() && interactor.GetEnteredAction().GetGameObject().GetComponent<IVehicle>() != null)
                        {
                            return;
                        }
                    }
                }

                spacePlayerCharacter.ServerSetAirMode(airMode);
            }
        }
    }
}
