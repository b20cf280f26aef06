/*
 * An optional room item that shows itself only when all of its predicate requirements are true.
 */
using UnityEngine;

public class SpaceRescueDungeonRoomItemData : MonoBehaviour
{
    [SerializeField] PredicateComponent[] requirements;

    internal void ForceHide()
    {
        gameObject.SetActive(false);
    }

    internal bool TryShow()
    {
        // With no requirements, TryShow shows the item and returns true.
        if (requirements != null)
        {
			foreach (var requirement in requirements)
			{
                if (!requirement.IsTrue())
                    return false;
            }
		}

        gameObject.SetActive(true);
        return true;
    }
}
