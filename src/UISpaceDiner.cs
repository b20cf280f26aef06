/*
 * Marks plates before index crossed as crossed and the rest uncrossed, skipping empty slots.
 */
using UnityEngine;

public class UISpaceDiner : UIPlayerBasedCanvas
{
	[SerializeField]
	private UISpaceDinerPlate[] plates;

	public void SetCrossedCount(int crossed)
	{
		for (int i = 0; i < plates.Length; i++)
		{
			if (plates[i])
			{
				plates[i].SetCrossed(i < crossed);
			}
		}
	}
}
