/*
 * Acts as the last stop on a drink robot's conveyor path. When an item heads here from either door
 * node, that door opens by flattening its Y scale. When the item arrives, the same door closes,
 * there is a short wait, and the item is hidden and passed to the deliver component if one is
 * assigned. Both phases share one coroutine slot, so starting either phase stops any door sequence
 * still running. The arrived item is remembered so DestoryCurrentFood can release it later.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SpaceDinerJobDrinkRobotEndNode : SpaceDinerJobDrinkRobotNode
{
    [SerializeField] private SpaceDinerJobDrinkRobotNode leftDoorNode;
    [SerializeField] private SpaceDinerJobDrinkRobotNode rightDoorNode;

    [SerializeField] private Transform leftDoor;
    [SerializeField] private Transform rightDoor;

    [SerializeField] private SpaceDinerJobDrinkRobotDeliver deliver;

    /// <summary>
    /// Holds the one running door coroutine, which clears the slot itself when it finishes. A
    /// non-null value means a door is still moving or delivery is still pending.
    /// </summary>
    private Coroutine updatingDoorsCoroutine = null;
    private SpaceDinerJobDrinkRobotFood currentFood = null;

    protected override void OnTravellingToNode_Internal(SpaceDinerJobDrinkRobotFood food)
    {
        base.OnTravellingToNode_Internal(food);
        // Stops any earlier sequence so two coroutines never drive the doors at once. Stopping a
        // close sequence here also ends it before it hides or delivers its item.
        if (updatingDoorsCoroutine != null)
        {
            StopCoroutine(updatingDoorsCoroutine);
        }

        updatingDoorsCoroutine = StartCoroutine(UpdateDoors());

        //open doors
        IEnumerator UpdateDoors()
        {
            // The door is chosen by the node the item came from. An item from any other node opens
            // no door, and the coroutine only clears its slot.
            if (food.GetPreviousNode() == leftDoorNode)
            {
                yield return OpenDoor(leftDoor);
            }
            else if (food.GetPreviousNode() == rightDoorNode)
            {
                yield return OpenDoor(rightDoor);
            }

            updatingDoorsCoroutine = null;
        }
    }

    protected override void OnReachedNode_Internal(SpaceDinerJobDrinkRobotFood food)
    {
        if (updatingDoorsCoroutine != null)
        {
            StopCoroutine(updatingDoorsCoroutine);
        }

        // Stored before the coroutine starts so DestoryCurrentFood can reach this item while the
        // close sequence is still waiting.
        currentFood = food;
        updatingDoorsCoroutine = StartCoroutine(UpdateDoors());
        base.OnReachedNode_Internal(food);

        //close doors
        IEnumerator UpdateDoors()
        {
            // On arrival GetPreviousNode is still the node the item left to come here, because
            // SetCurrentNode only updates it when travel starts. So the door opened earlier is the
            // one closed.
            if (food.GetPreviousNode() == leftDoorNode)
            {
                yield return CloseDoor(leftDoor);
            }
            else if (food.GetPreviousNode() == rightDoorNode)
            {
                yield return CloseDoor(rightDoor);
            }

            // Pauses about 0.2 seconds of Time.time after the door is back to full height,
            // checking once per frame.
            float closingTime = Time.time;
            while (Time.time - closingTime < 0.2f)
            {
                //wait for a little bit to ensure everything has closed
                yield return null;
            }

            //process the food
            if (food)
            {
                // The check above uses Unity's overloaded bool, so a destroyed item is skipped
                // here and again inside ProcessFood.
                food.gameObject.SetActive(false);
            }
            yield return ProcessFood(food);
            updatingDoorsCoroutine = null;
        }
    }

    private IEnumerator OpenDoor(Transform transform)
    {
        Vector3 currentScale = transform.localScale;
        do
        {
            yield return null;
            // Moves at 5 units per second, so a door at a Y scale of 1 reaches 0 in about 0.2 s (1
            // / 5). The first change comes one frame after the start because the yield comes
            // first.
            currentScale.y = Mathf.MoveTowards(currentScale.y, 0.0f, Time.deltaTime * 5.0f);
            transform.localScale = currentScale;
        } while (!Mathf.Approximately(currentScale.y, 0.0f));
    }

    private IEnumerator CloseDoor(Transform transform)
    {
        Vector3 currentScale = transform.localScale;
        do
        {
            yield return null;
            // Mirrors OpenDoor toward a Y scale of 1, so a door stopped half open at 0.5 closes in
            // about 0.1 s. MoveTowards lands exactly on the target, so the loop ends.
            currentScale.y = Mathf.MoveTowards(currentScale.y, 1.0f, Time.deltaTime * 5.0f);
            transform.localScale = currentScale;
        } while (!Mathf.Approximately(currentScale.y, 1.0f));
    }

    private IEnumerator ProcessFood(SpaceDinerJobDrinkRobotFood food)
    {
        // Unity's overloaded check also treats a destroyed item as missing.
        if (!food)
        {
            yield break;
        }

        if (deliver)
        {
            deliver.ServerDeliverFood(food);
        }
        yield break;
    }

    /// <summary>
    /// Releases the item through AddressablesHelper and forgets it. A second call does nothing
    /// because the field has been cleared.
    /// </summary>
    public void DestoryCurrentFood()
    {
        if(currentFood)
        {
            AddressablesHelper.DestroyRelease(currentFood.gameObject);
            currentFood = null;
        }
    }

    public override bool IsNodeFree()
    {
        return base.IsNodeFree();
    }
}
