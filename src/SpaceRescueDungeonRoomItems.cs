/*
 * Hides every candidate item on Awake. Randomize then shows the first item whose requirements
 * pass, starting at a random index and wrapping around.
 */
using UnityEngine;

class SpaceRescueDungeonRoomItems : MonoBehaviour
{
    [SerializeField] SpaceRescueDungeonRoomItemData[] potentialItems;

    void Awake()
    {
        ForceHide();
    }

    void ForceHide()
	{
        if (potentialItems != null)
        {
			foreach (var candidate in potentialItems)
			{
                candidate.ForceHide();
            }
        }
	}
    
    public void Randomize(System.Random random)
	{
		if (potentialItems != null && potentialItems.Length > 0)
		{
			var index = 0;
			var randomIndex = random.Next(0, potentialItems.Length);
			for (; index < potentialItems.Length; ++index)
			{
				// Wraps the index: with 4 items starting at 2 it tries 2, 3, 0 and 1, and shows
				// nothing if all of them fail.
				randomIndex %= potentialItems.Length;

				var candidate = potentialItems[randomIndex];
				if (candidate.TryShow())
				{
					break;
				}

				++randomIndex;
			}
		}
	}
}
