/*
 * Plays an animator state when an arriving item's asset GUID matches one of the listed references,
 * and holds the item until that state has played through. The state name is hashed once in Awake
 * so that CanLeaveNode can compare it with the current state's short name hash on every call.
 */
using UnityEngine;
using UnityEngine.AddressableAssets;

public class SpaceDinerJobDrinkRobotFillDrinkNode : SpaceDinerJobDrinkRobotNode
{
    [SerializeField] private Animator animator;
    [SerializeField] private string stateName;
    [SerializeField] private AssetReference[] onlyInteractWith;

    private int stateNameHash;

    private void Awake()
    {
        stateNameHash =Animator.StringToHash(stateName);
    }

    protected override void OnTravellingToNode_Internal(SpaceDinerJobDrinkRobotFood food)
    {
        base.OnTravellingToNode_Internal(food);
    }

    protected override void OnReachedNode_Internal(SpaceDinerJobDrinkRobotFood food)
    {
        base.OnReachedNode_Internal(food);
        bool recipeFound = false;
        // Linear search over the list. If the list is empty, no item ever triggers the animation.
        foreach(AssetReference recipe in onlyInteractWith)
        {
            if(recipe.AssetGUID == food.GetAssetIdRaw())
            {
                recipeFound = true;
                break;
            }
        }
        if (recipeFound)
        {
            // Cross-fades over 0.1 s on layer 0, then Update(0) applies the cross-fade at once so
            // the next CanLeaveNode call sees it.
            animator.CrossFadeInFixedTime(stateName, 0.1f, 0);
            animator.Update(0.0f);
        }
    }

    protected override void OnLeftNode_Internal(SpaceDinerJobDrinkRobotFood food)
    {
        base.OnLeftNode_Internal(food);
    }

    public override bool CanLeaveNode()
    {
        // Any pending transition on layer 0 blocks leaving, including the cross-fade just started.
        if (animator.GetNextAnimatorClipInfoCount(0) != 0)
        {
            return false;
        }
        // Below a normalizedTime of 1, only the fill state blocks leaving. For example, at 0.6 in
        // that state the item waits, but at 0.6 in another state it may go.
        if (animator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1.0f)
        {
            return animator.GetCurrentAnimatorStateInfo(0).shortNameHash != stateNameHash;
        }

        return true;
    }
}
