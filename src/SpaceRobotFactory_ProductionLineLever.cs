/*
 * Ties a lever to a production line: when an NPC reaches the lever's navigation node, the lever is
 * set back to not pulled after timeTillLeverChanged seconds, and each lever change starts a timed
 * sequence. Pulling the lever turns the production line off after a delay, raises the robot
 * detection meter 1.5 seconds later, then hides the machine-on object after another second;
 * releasing it turns both back on at once. Only one sequence runs at a time, since a new change
 * stops the previous coroutine.
 */
using System.Collections;
using HawkNetworking;
using UnityEngine;
using UnityEngine.Serialization;

class SpaceRobotFactory_ProductionLineLever : HawkNetworkSubBehaviour
{
    [SerializeField]
    private ActionInteractLever interactLever;

    [SerializeField]
    private GameObject machineOnGo;

    [SerializeField]
    private NPCNavigationNode leverNode;

    [SerializeField]
    private SpaceRobotFactory_RobotPartProductionLine productionLine;

    [SerializeField]
    private PlayerNPCDetection robotDetection;

    [SerializeField]
    private float timeTillLeverChanged = 1f;
    [SerializeField]
    private float delayProductionLineDisabledSeconds = 2.5f;

    /// <summary>
    /// Holds the latest lever sequence so the next lever change can stop it.
    /// </summary>
    private Coroutine delayProductionLineCoroutine;

    public override void NetworkStart(HawkNetworkObject networkObject)
    {
        base.NetworkStart(networkObject);
        leverNode.AddReachedNodeCallback(OnReachedNode);
        interactLever.onLeverPulledChanged.AddListener(OnPulledLeverChanged);
    }

    private void OnReachedNode(NPCNavigationNodeBase nodeBase, PlayerNPCNavigation navigation)
    {
        StartCoroutine(OnReachedNode_co());
    }

    private IEnumerator OnReachedNode_co()
    {
        yield return new WaitForSeconds(timeTillLeverChanged);

        if (interactLever)
        {
            interactLever.ServerSetLeverPulled(false);
        }
    }

    private void OnPulledLeverChanged(bool bPulled)
    {
        //stop old corotines so we dont have overlapping timings whilst user mashing down the lever.
        if (delayProductionLineCoroutine != null)
        {
            StopCoroutine(delayProductionLineCoroutine);
        }

        delayProductionLineCoroutine = StartCoroutine(OnPulledLeverChanged_co());
        IEnumerator OnPulledLeverChanged_co()
        {
            if (bPulled)
            {
                //we disabled the production line to force the player to wait.
                yield return new WaitForSeconds(delayProductionLineDisabledSeconds);
                // bPulled is true in this branch, so this disables the line.
                if(productionLine) productionLine.Set(!bPulled);

                yield return new WaitForSeconds(1.5f);
                if(robotDetection) robotDetection.ServerSetSpookOMeter(0.5f, true, this);

                yield return new WaitForSeconds(1f);
                if(machineOnGo) machineOnGo.gameObject.SetActive(!bPulled);
            }
            else
            {
                // bPulled is false in this branch, so both are re-enabled immediately.
                if (productionLine) productionLine.Set(!bPulled);
                if(machineOnGo) machineOnGo.gameObject.SetActive(!bPulled);
            }
        }
    }
}
