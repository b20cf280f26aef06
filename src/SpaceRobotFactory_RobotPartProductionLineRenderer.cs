/*
 * Switches all cached renderers and colliders together, so a culled part is neither drawn nor
 * collidable.
 */
using UnityEngine;

public class SpaceRobotFactory_RobotPartProductionLineRenderer : MonoBehaviour
{
	/// <summary>
	/// Fills both arrays from every child, including inactive ones.
	/// </summary>
	private void Reset()
	{
		this.renderers = base.GetComponentsInChildren<Renderer>(true);
		this.colliders = base.GetComponentsInChildren<Collider>(true);
	}

	public void SetRendererEnabled(bool bEnabled)
	{
		if (this.renderers != null)
		{
			for (int i = 0; i < this.renderers.Length; i++)
			{
				this.renderers[i].enabled = bEnabled;
			}
		}
		if (this.colliders != null)
		{
			for (int j = 0; j < this.colliders.Length; j++)
			{
				this.colliders[j].enabled = bEnabled;
			}
		}
	}

	[SerializeField]
	private Renderer[] renderers;

	[SerializeField]
	private Collider[] colliders;
}
