/*
 * Keeps a double door in step with an elevator. Set gets true while the elevator moves or stands
 * at floor 1, and false when it stops at any other floor.
 */
using HawkNetworking;

public class SpaceCraftDamaged_EngineCoreElevator : HawkNetworkSubBehaviour
{
    [UnityEngine.SerializeField] private Elevator elevator;
    [UnityEngine.SerializeField] private AutomaticDoubleDoor doubleDoor;

    public override void NetworkStart(HawkNetworkObject networkObject)
    {
        base.NetworkStart(networkObject);

        this.elevator.onMovingChanged += this.OnMovingChanged;
        this.elevator.onReachedFloor += this.OnReachedFloor;
    }

    private void OnReachedFloor(int floorNum)
    {
        this.doubleDoor.Set(floorNum == 1);
    }

    private void OnMovingChanged(bool bMoving)
    {
        // For example, starting to move from floor 2 passes true, and stopping there later passes
        // false.
        this.doubleDoor.Set(bMoving || this.elevator.GetCurrentFloorNum() == 1);
    }
}
