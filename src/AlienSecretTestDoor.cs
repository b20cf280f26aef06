/*
 * Gates a transition door on mission requirements and shows the door's state by swapping one
 * renderer material and toggling two objects. The requirement result is cached in
 * bLocalRequirementsMet. NetworkPost sets it first, and mission variable changes refresh it while
 * the component is enabled. The door's trigger callback reads only that cached value. After the
 * first pass in NetworkPost, the visuals are repainted only when the cached result flips.
 */
using HawkNetworking;
using UnityEngine;

public class AlienSecretTestDoor : HawkNetworkSubBehaviour
{
    [SerializeField]
    private TransitionDoor transitionDoor; //Every door is allowed by default. Just override the isLocalPlayerAllowedThroughTrigger func.

    [SerializeField]
    private MissionCommonComponentRequirements allowedThroughRequirements;

    [SerializeField]
    private Renderer doorRenderer;

    [SerializeField]
    private int doorMaterialIndex = 2;

    [SerializeField]
    private Material doorActivatedMaterial;

    [SerializeField]
    private Material doorNotActivatedMaterial;

    [SerializeField]
    private GameObject doorActivated;

    [SerializeField]
    private GameObject doorNotActivated;

    /// <summary>
    /// Cached requirement result. It stays false until NetworkPost or a variable change evaluates
    /// it, so the door refuses entry before then.
    /// </summary>
    private bool bLocalRequirementsMet;

    public override void RegisterRPCs(HawkNetworkObject networkObject)
    {
        base.RegisterRPCs(networkObject);
    }

    public override void NetworkStart(HawkNetworkObject networkObject)
    {
        base.NetworkStart(networkObject);

        transitionDoor.isLocalPlayerAllowedThroughTrigger.AddCallback(IsPlayerAllowedThroughTrigger);
    }

    public override void NetworkPost(HawkNetworkObject networkObject)
    {
        base.NetworkPost(networkObject);

        bLocalRequirementsMet = allowedThroughRequirements.IsRequirementsMet();
        OnAllowedThroughChanged();
    }

    private void OnEnable()
    {
        allowedThroughRequirements.SetupVariableChangeCallback(OnVariableChanged, false);
        // Variables may have changed while disabled, so re-evaluate the cached result.
        OnVariableChanged(null, null, 0);
    }

    private void OnDisable()
    {
        allowedThroughRequirements.UnsetupVariableChangeCallback(OnVariableChanged);
    }

    private void OnVariableChanged(WorldMissionCommon mission, string variableGUIDStr, int variableValue)
    {
        // Skipped until the network object exists, so the first real evaluation comes from
        // NetworkPost.
        if (networkObject != null)
        {
            var bCurrentRequirementsMet = allowedThroughRequirements.IsRequirementsMet();
            // Only a change in the result repaints the door, so repeated variable updates with the
            // same outcome cost just one requirement check each.
            if (bLocalRequirementsMet != bCurrentRequirementsMet)
            {
                bLocalRequirementsMet = bCurrentRequirementsMet;
                OnAllowedThroughChanged();
            }
        }
    }

    private void OnAllowedThroughChanged()
    {
        // This early return also leaves the activated and not-activated objects untouched.
        if (!doorRenderer)
            return; //No need to swap out materials since we don't have a door renderer to work with.

        // sharedMaterials hands back a copy of the array, so the edited array must be assigned
        // back at the end for the swap to show. doorMaterialIndex must be a valid slot on this
        // renderer; the default 2 is its third material.
        var mats = doorRenderer.sharedMaterials;
        if (bLocalRequirementsMet)
        {
            mats[doorMaterialIndex] = doorActivatedMaterial;
            if (doorActivated)
                doorActivated.gameObject.SetActive(true);
            if (doorNotActivated)
                doorNotActivated.gameObject.SetActive(false);
        }
        else
        {
            mats[doorMaterialIndex] = doorNotActivatedMaterial;
            if (doorActivated)
                doorActivated.gameObject.SetActive(false);
            if (doorNotActivated)
                doorNotActivated.gameObject.SetActive(true);
        }
        doorRenderer.sharedMaterials = mats;
    }

    private bool IsPlayerAllowedThroughTrigger(PlayerController controller)
    {
        return bLocalRequirementsMet;
    }
}
