/*
 * Swaps between two planet objects, found by GUID, depending on whether each player's camera is
 * inside a trigger volume. Inside the trigger, the normal planet is hidden and the show planet is
 * shown for that player; outside, the reverse happens. The planets may register before or after
 * this component is enabled, so it both queries the GUID manager and listens for later
 * assignments. Check reruns on every event that can change the outcome: a planet being found, a
 * camera entering or leaving, or a player controller being assigned.
 */
using System;
using UnityEngine;

internal class SpaceSpecialPlanetRenderer : MonoBehaviour
{
	[SerializeField]
	private WobblyAudioCameraTrigger visibleTrigger;

	[SerializeField]
	private string guidNormalPlanetStr;

	[SerializeField]
	private string guidShowPlanetStr;

	/// <summary>
	/// Cached from the planet object once it is found; while it is null, Check skips that planet.
	/// </summary>
	private SpaceSpecialPlanetVisibility normalPlanetVis;

	private SpaceSpecialPlanetVisibility showPlanetVis;

	private Guid guidNormalPlanet;

	private Guid guidShowPlanet;

	private void Awake()
	{
		// The parse results are ignored; text that does not parse leaves the field at its default.
		Guid.TryParse(guidNormalPlanetStr, out guidNormalPlanet);
		Guid.TryParse(guidShowPlanetStr, out guidShowPlanet);
	}

	private void OnEnable()
	{
		visibleTrigger.onCameraEntered += OnCameraEntered;
		visibleTrigger.onCameraExited += OnCameraExited;
		if (UnitySingleton<GUIDComponentManager>.Instance)
		{
			// Objects already registered are picked up here; the callbacks added below handle ones
			// assigned afterwards.
			GUIDComponent firstGUIDComponent = UnitySingleton<GUIDComponentManager>.GetRawInstance().GetFirstGUIDComponent(guidNormalPlanet);
			if (firstGUIDComponent)
			{
				OnNormalPlanetAssigned(firstGUIDComponent);
			}
			firstGUIDComponent = UnitySingleton<GUIDComponentManager>.GetRawInstance().GetFirstGUIDComponent(guidShowPlanet);
			if (firstGUIDComponent)
			{
				OnShowPlanetAssigned(firstGUIDComponent);
			}
			UnitySingleton<GUIDComponentManager>.GetRawInstance().AddAssignedCallback(guidNormalPlanet, OnNormalPlanetAssigned);
			UnitySingleton<GUIDComponentManager>.GetRawInstance().AddAssignedCallback(guidShowPlanet, OnShowPlanetAssigned);
		}
		GameInstance.onAssignedPlayerController += OnPlayerControllerAssigned;
		// Applies the current trigger state right away instead of waiting for the first event.
		Check();
	}

	private void OnDisable()
	{
		visibleTrigger.onCameraEntered -= OnCameraEntered;
		visibleTrigger.onCameraExited -= OnCameraExited;
		if (UnitySingleton<GUIDComponentManager>.InstanceExists)
		{
			UnitySingleton<GUIDComponentManager>.GetRawInstance().RemoveAssignedCallback(guidNormalPlanet, OnNormalPlanetAssigned);
			UnitySingleton<GUIDComponentManager>.GetRawInstance().RemoveAssignedCallback(guidShowPlanet, OnShowPlanetAssigned);
		}
		GameInstance.onAssignedPlayerController -= OnPlayerControllerAssigned;
	}

	private void OnPlayerControllerAssigned(PlayerController playerController)
	{
		Check();
	}

	private void OnShowPlanetAssigned(GUIDComponent component)
	{
		showPlanetVis = component.GetComponent<SpaceSpecialPlanetVisibility>();
		Check();
	}

	private void OnNormalPlanetAssigned(GUIDComponent component)
	{
		normalPlanetVis = component.GetComponent<SpaceSpecialPlanetVisibility>();
		Check();
	}

	private void OnCameraEntered(GameplayCamera gameplayCamera)
	{
		Check();
	}

	private void OnCameraExited(GameplayCamera gameplayCamera)
	{
		Check();
	}

	private void Check()
	{
		foreach (GameplayCamera camera in UnitySingleton<GameplayCameraManager>.Instance.GetCameras())
		{
			// Cameras without a player controller are skipped.
			if (camera.GetPlayerController())
			{
				// The decision is made per camera, and Show and Hide act per player, so two
				// players can see different planets at the same moment.
				if (visibleTrigger.ContainsCamera(camera))
				{
					if (normalPlanetVis)
					{
						normalPlanetVis.Hide(camera.GetPlayerController());
					}
					if (showPlanetVis)
					{
						showPlanetVis.Show(camera.GetPlayerController());
					}
				}
				else
				{
					if (normalPlanetVis)
					{
						normalPlanetVis.Show(camera.GetPlayerController());
					}
					if (showPlanetVis)
					{
						showPlanetVis.Hide(camera.GetPlayerController());
					}
				}
			}
		}
	}
}
