/*
 * Hovercraft vehicle whose enabled state follows whether it has a driver, with fixed answers for
 * the road AI interface.
 */
using HawkNetworking;
using UnityEngine;

[RequireComponent(typeof(PlayerSpaceHovercraftMovement))]
[RequireComponent(typeof(PlayerSpaceHovercraftInput))]
public class PlayerSpaceHovercraft : PlayerVehicle, IPlayerVehicleRoadAI
{
    [SerializeField]
    private Transform pivotTransform;

    protected override void OnPlayerDriverChanged(ActionEnterExitInteract actionInteract,
        PlayerController previousDriver, PlayerController currentDriver)
    {
        base.OnPlayerDriverChanged(actionInteract, previousDriver, currentDriver);
        
        // Enables the vehicle when a driver gets in and disables it when the driver leaves.
        if (GetComponent<PlayerSpaceHovercraftMovement>())
        {
            SetVehicleEnabled(currentDriver != null, false);
        }
    }

    public void TurnOnEngine(bool bBypassEngineIgnition = false)
    {
        if (GetComponent<PlayerSpaceHovercraftMovement>())
            SetVehicleEnabled(true, true, false); 
    }

    /// <summary>
    /// Serialized pivot; null if it is unset in the inspector.
    /// </summary>
    public Transform GetPivotTransform()
    {
        return pivotTransform;
    }

    /// <summary>
    /// The hovercraft reports no horn, either toggled or on.
    /// </summary>
    public bool IsHornToggle()
    {
        return false;
    }

    public bool IsHornOn()
    {
        return false;
    }
}
