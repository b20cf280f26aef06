/*
 * Predicate that is true when every listed door is connected to a room, or, with bTrueIfDoor off,
 * when none is.
 */
using UnityEngine;

class SpaceRescueDungeonRoomDoorPredicate : PredicateComponent
{
    [Header("Returns true if there these are doors not walls")]
    [SerializeField] bool bTrueIfDoor;
    [SerializeField] SpaceRescueDungeonDoor[] doors;
    
    public override bool IsTrue()
    {
        if (bTrueIfDoor)
        {
			// A null or empty door list is true in both modes.
			if (doors != null)
			{
	            foreach (SpaceRescueDungeonDoor door in doors)
	            {
	                if (!door.IsConnectedToARoom())
	                {
	                    return false;
	                }
	            }
			}

            return true;
        }
		else
		{
			if (doors != null)
			{
				foreach (SpaceRescueDungeonDoor door in doors)
				{
					if (door.IsConnectedToARoom())
					{
						return false;
					}
				}
			}

			return true;
		}
    }
}
