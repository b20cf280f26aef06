/*
 * Moves one item along a chain of conveyor nodes. Each frame it steps toward its current node.
 * Once within 0.1 units, it notifies that node once, then advances only when the node allows
 * leaving and the next node reports free. Node changes go through SetCurrentNode, which fires the
 * leave and travel callbacks and records the previous node that the door logic reads. A conveyor
 * sound, placed at the robot's position, plays while the item moves and stops on arrival or
 * destruction.
 */
using HawkNetworking;
using UnityEngine;
using UnityEngine.AddressableAssets;

public class SpaceDinerJobDrinkRobotFood : HawkNetworkBehaviour
{
    /// <summary>
    /// World units per second moved toward the current node.
    /// </summary>
    private const float Speed = 5.0f;

    [SerializeField] private SpaceDinerJobDrinkRobotNode currentNode;
    [SerializeField] private AssetReference foodPrefab;
    [SerializeField, FMODUnity.EventRef] string conveyorSound = "event:/Objects_Space/SpaceDinerJob/Objects_Space_SpaceDinerJob_DrinksRobot_ConveyorBelt";

    private SpaceDinerJobDrinkRobot robot = null;
    private SpaceDinerJobDrinkRobotNode previousNode = null;
    /// <summary>
    /// Makes OnReachedNode fire once per node, even though the arrival branch runs every frame
    /// while the item waits.
    /// </summary>
    private bool bReachedNode = false;
    FMOD.Studio.EventInstance conveyorInstance;

    private void Update()
    {
        if(currentNode)
        {
            Vector3 nodeDir = currentNode.transform.position - transform.position;
            // A squared distance of 0.01 means within 0.1 units.
            if(nodeDir.sqrMagnitude < 0.01f)
            {
                if (conveyorInstance.isValid())
                {
                    conveyorInstance.stop(FMOD.Studio.STOP_MODE.ALLOWFADEOUT);
                    conveyorInstance.release();
                    // clearHandle makes isValid false, so the moving branch creates a fresh
                    // instance for the next leg.
                    conveyorInstance.clearHandle();
                }

                if (!bReachedNode)
                {
                    currentNode.OnReachedNode(this);
                    bReachedNode = true;
                }

                // Checked every frame while parked. The item waits until its node lets it go and
                // the next node is free, and a null next node keeps it parked.
                if (currentNode.CanLeaveNode())
                {
                    SpaceDinerJobDrinkRobotNode nextNode = currentNode.GetNextNode();
                    if (nextNode && nextNode.IsNodeFree())
                    {
                        SetCurrentNode(nextNode);
                    }
                }
            }
            else
            {
                // Created only when no instance is playing. Without a robot set, no sound plays.
                if(!conveyorInstance.isValid() && !string.IsNullOrEmpty(conveyorSound) && robot)
                {
                    conveyorInstance = FMODUnity.RuntimeManager.CreateInstance(conveyorSound);
                    conveyorInstance.set3DAttributes(FMODUnity.RuntimeUtils.To3DAttributes(robot.transform.position));
                    conveyorInstance.start();
                }
                // The normalized direction times speed gives the step, which is not clamped to the
                // remaining distance.
                transform.position += nodeDir.normalized * Speed * Time.deltaTime;
            }
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        // Passing null fires OnLeftNode, so the node this item held is marked free.
        SetCurrentNode(null);
        if (conveyorInstance.isValid())
        {
            conveyorInstance.stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
            conveyorInstance.release();
        }
    }

    public void SetCurrentNode(SpaceDinerJobDrinkRobotNode node)
    {
        if (currentNode)
        {
            currentNode.OnLeftNode(this);
        }
        // Recorded before the switch, so the new node's travel and arrival callbacks both see the
        // node just left.
        previousNode = currentNode;
        bReachedNode = false;

        currentNode = node;
        if (currentNode)
        {
            currentNode.OnTravellingToNode(this);
        }
    }

    public AssetReference GetFoodPrefab()
    {
        return foodPrefab;
    }

    public SpaceDinerJobDrinkRobotNode GetCurrentNode()
    {
        return currentNode;
    }

    public SpaceDinerJobDrinkRobotNode GetPreviousNode()
    {
        return previousNode;
    }

    internal void SetRobot(SpaceDinerJobDrinkRobot robot)
    {
        this.robot = robot;
    }
}
