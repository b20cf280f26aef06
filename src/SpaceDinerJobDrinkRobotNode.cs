/*
 * Base node of the conveyor chain. Each node links to one next node and tracks whether an item is
 * headed to it or sitting on it. The internal callbacks set occupancy first, then call virtual
 * hooks that subclasses override. IsNodeFree and CanLeaveNode let subclasses gate movement.
 */
using UnityEngine;

public class SpaceDinerJobDrinkRobotNode : MonoBehaviour
{
    [SerializeField] private SpaceDinerJobDrinkRobotNode nextNode;

    /// <summary>
    /// Set true as soon as an item starts toward the node, not only on arrival, so a second item
    /// cannot claim the node while the first is in transit.
    /// </summary>
    private bool bOccupied = false;

    internal void OnTravellingToNode(SpaceDinerJobDrinkRobotFood food)
    {
        bOccupied = true;
        OnTravellingToNode_Internal(food);
    }

    protected virtual void OnTravellingToNode_Internal(SpaceDinerJobDrinkRobotFood food)
    {
    }

    internal void OnReachedNode(SpaceDinerJobDrinkRobotFood food)
    {
        bOccupied = true;
        OnReachedNode_Internal(food);
    }

    protected virtual void OnReachedNode_Internal(SpaceDinerJobDrinkRobotFood food)
    {
    }

    internal void OnLeftNode(SpaceDinerJobDrinkRobotFood food)
    {
        bOccupied = false;
        // Occupancy is already cleared when the hook runs.
        OnLeftNode_Internal(food);
    }

    protected virtual void OnLeftNode_Internal(SpaceDinerJobDrinkRobotFood food)
    {
    }

    public virtual bool IsNodeFree()
    {
        return !bOccupied;
    }

    public virtual bool CanLeaveNode()
    {
        return true;
    }

    public SpaceDinerJobDrinkRobotNode GetNextNode()
    {
        return nextNode;
    }

    /// <summary>
    /// Editor gizmo: a green sphere and link line for a connected node, and a red sphere for the
    /// end of a chain.
    /// </summary>
    private void OnDrawGizmos()
    {
        if(nextNode)
        {
            Gizmos.color = Color.green;
            Gizmos.DrawSphere(transform.position, 0.2f);
            Gizmos.DrawLine(transform.position, nextNode.transform.position);
        }
        else
        {
            Gizmos.color = Color.red;
            Gizmos.DrawSphere(transform.position, 0.2f);
        }
    }
}
