using HawkNetworking;
using UnityEngine;

/// <summary>
/// The ship a mechanic job works on. Its flight is an animation: SpaceMechanicJobShipAnimation
/// relays the clip's events here, and the ship keeps where it is in its visit. The feet come out
/// just before touchdown and go in at take-off.
/// </summary>
public class SpaceMechanicJobShip : HawkNetworkBehaviour
{
    public enum SpaceMechanicJobShipStage
    {
        Waiting,
        Arriving,
        Landed,
        Leaving,
        FlownAway
    }

    [SerializeField]
    private SpaceMechanicJobShipFeetEvent onFeetOut = new SpaceMechanicJobShipFeetEvent();

    private SpaceMechanicJobShipStage stage;

    public void AnimationEvent_ShipStarted()
    {
        stage = SpaceMechanicJobShipStage.Arriving;
    }

    public void AnimationEvent_ShipPreLanded()
    {
        onFeetOut.Invoke(true);
    }

    public void AnimationEvent_ShipLanded()
    {
        stage = SpaceMechanicJobShipStage.Landed;
    }

    public void AnimationEvent_ShipTakenOff()
    {
        stage = SpaceMechanicJobShipStage.Leaving;
        onFeetOut.Invoke(false);
    }

    public void AnimationEvent_ShipFlownAway()
    {
        stage = SpaceMechanicJobShipStage.FlownAway;
    }
}
