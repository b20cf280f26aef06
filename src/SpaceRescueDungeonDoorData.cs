/*
 * Holds an optional predicate and a set of door objects; TryShow activates the doors unless the
 * predicate exists and is false (forcing skips the check), and Hide deactivates them.
 */
using System;
using UnityEngine;

[Serializable]
internal struct SpaceRescueDungeonDoorData
{
	[SerializeField]
	private PredicateComponent requirement;

	[SerializeField]
	private GameObject[] doorGameObjects;

	public bool TryShow(bool bForce = false)
	{
		// A missing requirement counts as met, so unforced calls still show the doors.
		if (!bForce && requirement && !requirement.IsTrue())
		{
			return false;
		}
		if (doorGameObjects != null)
		{
			foreach (GameObject gameObject in doorGameObjects)
			{
				gameObject.SetActive(value: true);
			}
		}
		return true;
	}

	public void Hide()
	{
		if (doorGameObjects != null)
		{
			foreach (GameObject gameObject in doorGameObjects)
			{
				gameObject.SetActive(value: false);
			}
		}
	}
}
