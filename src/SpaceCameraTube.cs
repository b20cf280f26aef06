/*
 * Serializable pair of a camera focus and a target transform.
 */
using System;
using UnityEngine;

[Serializable]
internal class SpaceCameraTube
{
	public CameraFocus cameraFocus;

	public Transform point;
}
