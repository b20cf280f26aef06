/*
 * Holds at most one occupant per slide node. A claim succeeds only on an empty node unless forced,
 * which overwrites the occupant, and only the current occupant can release the node.
 */
using UnityEngine;
using HawkNetworking;

public class AlienTransporterBallPuzzleSlideNode : ColliderTriggerEvent {
	private MonoBehaviour occupingSpace;

	public bool CanOccupySpace(MonoBehaviour behaviour, bool bForced = false) {
		if (!bForced && occupingSpace) {
			return false;
		}

		occupingSpace = behaviour;
		return true;
	}

	public bool RemoveFromSpace(MonoBehaviour behaviour) {
        if (occupingSpace == behaviour) {
			occupingSpace = null;
			return true;
		}

		return false;
	}
}
