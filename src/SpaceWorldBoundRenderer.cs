/*
 * In the editor, each inspector change turns all child renderers on or off to match
 * bEditorShowRenderers, so the bound can be seen while editing.
 */
using UnityEngine;

public class SpaceWorldBoundRenderer : MonoBehaviour
{
	[SerializeField]
	private bool bEditorShowRenderers = false;
	
	private void OnValidate()
	{
		if (Application.isEditor)
		{
			Renderer[] renderers = GetComponentsInChildren<Renderer>();
			foreach (Renderer x in renderers)
			{
				x.enabled = bEditorShowRenderers;
			}
		}
	}
}
