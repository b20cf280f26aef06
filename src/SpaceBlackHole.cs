/*
 * Moves objects through a black hole. A non-kinematic root rigidbody entering the teleport trigger
 * is moved to a spawn point, along with everything physically around it. Relative poses are kept,
 * and velocities are cut to a fifth and turned along the spawn point's forward. Each moved body is
 * tagged with SpaceBlackHoleCall so it is not carried again. An RPC then lists the characters
 * moved. A separate local-player trigger blocks gameplay input and fades that player's camera
 * while inside, and undoes both on exit or destroy. Entering also plays a one-shot local sound.
 * Peers whose own character was not carried may hear a 3D global sound instead.
 */
using FMOD.Studio;
using FMODUnity;
using HawkNetworking;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

class SpaceBlackHoleMessage : IHawkMessage
{
	public List<uint> characterNetworkids = new List<uint>();

    /// <summary>
    /// Reads a one-byte count and then that many UInt32 IDs, the same order Serialize writes them.
    /// </summary>
    public void Deserialize(HawkNetReader reader)
    {
		byte countCharacters = reader.ReadByte();
		characterNetworkids.Clear();
		// Setting capacity up front avoids list regrowth while reading.
		characterNetworkids.Capacity = countCharacters;

		for (byte i = 0; i < countCharacters; i++)
		{
			characterNetworkids.Add(reader.ReadUInt32());
		}
	}

    public void Serialize(HawkNetWriter writer)
    {
		// The count is written as one byte, so only lists of up to 255 IDs round-trip intact.
		byte countCharacters = (byte)characterNetworkids.Count;
		writer.Write(countCharacters);

		for (byte i = 0; i < countCharacters; i++)
		{
			writer.Write(characterNetworkids[i]);
		}
	}
}

[RequireComponent(typeof(SpaceBlackHoleForce))]
class SpaceBlackHole : HawkNetworkBehaviour
{
	private byte RPC_CLIENT_HOLE_TRAVEL;

	[SerializeField] private ColliderTriggerEvent teleportTrigger;
	[SerializeField] private Transform[] spawnPoints;

	[SerializeField] private CameraRoom goingInsideCameraRoom;

	[SerializeField] private WobblyPlayerCharacterTrigger disableInputTrigger;

	[SerializeField] [EventRef] private string localSound;
	[SerializeField] [EventRef] private string globalSound;
	[SerializeField] private string preLoadSpecialScene;

	/// <summary>
	/// One instance is reused for every send and receive; it is cleared before being refilled.
	/// </summary>
	private SpaceBlackHoleMessage holeMessage = new SpaceBlackHoleMessage();

	/// <summary>
	/// Created lazily on the first local enter; OnDestroy and the exit handler allow for null.
	/// </summary>
	private List<PlayerController> inputDisabledControllers;
	/// <summary>
	/// One tint per camera, so re-entering with the same camera adds no second tint.
	/// </summary>
	private Dictionary<GameplayCamera, ImageEffect_Tint> tintImageEffects;
	private List<EventInstance> globalInstances = new List<EventInstance>();

	/// <summary>
	/// Static and shared by all black holes; it is cleared before each use to avoid allocating per
	/// trigger.
	/// </summary>
	private static List<Renderer> RendererCache = new List<Renderer>();

	int spawnPointIndex;

	/// <summary>
	/// Time of the last local entry, used to hold back the global sound while the local one may
	/// still be playing.
	/// </summary>
	private float timeSincePlayedLocalSound;

	protected override void RegisterRPCs(HawkNetworkObject networkObject)
	{
		base.RegisterRPCs(networkObject);

		RPC_CLIENT_HOLE_TRAVEL = networkObject.RegisterRPC(ClientHoleTravel, RPCValidateMask.Server);
	}

	protected override void NetworkStart(HawkNetworkObject networkObject)
	{
		base.NetworkStart(networkObject);

		teleportTrigger.onTriggerEnter.AddListener(OnTeleportTriggerEnter);
		disableInputTrigger.onLocalPlayerEnter += OnLocalPlayerEnter_DisableInput;
		disableInputTrigger.onLocalPlayerExit += OnLocalPlayerExit_DisableInput;
	}

	/// <summary>
	/// Lowers alpha by 3 per second and sets RGB equal to alpha, moving the tint toward black. From
	/// white at 60 fps each frame subtracts about 0.05, so it takes about 20 frames. With
	/// bFadeBackAfter set, it then runs FadeToNormal after a 2 second delay.
	/// </summary>
	private IEnumerator FadeToBlack(ImageEffect_Tint tint, bool bFadeBackAfter)
    {
		Color color = tint.GetTint();

		while (color.a > 0)
		{
			yield return null;
			color.a -= Time.deltaTime * 3f;
			color.r = color.g = color.b = color.a;

			if (tint)
			{
				tint.SetTint(color);
			}
		}

		if(bFadeBackAfter)
			yield return (FadeToNormal(tint, 2f));
	}

	private IEnumerator FadeToNormal(ImageEffect_Tint tint, float delay)
	{
		// The tint may already be destroyed by the time this starts.
		if (!tint)
			yield break;

		yield return new WaitForSeconds(delay);

		Color color = tint.GetTint();

		// Raises alpha at 1 per second back to white and then removes the tint component.
		while (color.a < 1f)
		{
			yield return null;
			color.a += Time.deltaTime * 1f;
			color.r = color.g = color.b = color.a;

			if (tint)
			{
				tint.SetTint(color);
			}
		}

		if (tint)
		{
			Destroy(tint);
		}
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();

		// Gives gameplay input back to every controller still inside, since its exit event will
		// not come once this object is gone.
		if(inputDisabledControllers!=null)
		{
			foreach (PlayerController playerController in inputDisabledControllers)
			{
				if(playerController)
				{
					playerController.GetPlayerControllerInputManager().EnableGameplayInput(this);
				}
			}
		}

		if (tintImageEffects!=null)
		{
			foreach (var pair in tintImageEffects)
			{
				if(pair.Value)
				{
					pair.Value.StopAllCoroutines();
					// The fade runs on the tint's own component because coroutines on this
					// destroyed behaviour would stop.
					pair.Value.StartCoroutine(FadeToNormal(pair.Value, 1f));
				}
			}

			tintImageEffects.Clear();
		}

		for (int i = 0; i < globalInstances.Count; i++)
		{
			if (globalInstances[i].isValid())
			{
				// Global sounds stop immediately and are released here.
				globalInstances[i].stop(FMOD.Studio.STOP_MODE.IMMEDIATE);
				globalInstances[i].release();
			}
		}

		globalInstances.Clear();
	}

	private void OnLocalPlayerEnter_DisableInput(PlayerCharacter playerCharacter)
	{
		if (inputDisabledControllers == null)
		{
			inputDisabledControllers = new List<PlayerController>();
		}

		if (playerCharacter && playerCharacter.GetPlayerController())
		{
			// The input block is keyed to this component, and the same key is passed when
			// re-enabling.
			playerCharacter.GetPlayerController().GetPlayerControllerInputManager().DisableGameplayInput(this);
			inputDisabledControllers.Add(playerCharacter.GetPlayerController());
		}

		if (tintImageEffects == null)
		{
			tintImageEffects = new Dictionary<GameplayCamera, ImageEffect_Tint>();
		}

		GameplayCamera gameplayCamera = playerCharacter.GetGameplayCamera();

		if (gameplayCamera && !tintImageEffects.ContainsKey(gameplayCamera))
		{
			// A fresh tint starts white and fades to black while the player stays inside.
			ImageEffect_Tint tint = gameplayCamera.gameObject.AddComponent<ImageEffect_Tint>();

			if(tint)
			{
				tint.SetTint(Color.white);
				tint.StartCoroutine(FadeToBlack(tint, false));
				tintImageEffects[gameplayCamera] = tint;
			}
		}

		// Stamping the time and playing the local sound lets ClientHoleTravel skip the global
		// sound for this long.
		timeSincePlayedLocalSound = Time.time;
		if (!string.IsNullOrEmpty(localSound))
			RuntimeManager.PlayOneShot(localSound);

		// Global sounds still playing fade out so they do not overlap the local one.
		for (int i = 0; i < globalInstances.Count; i++)
		{
			globalInstances[i].stop(STOP_MODE.ALLOWFADEOUT);
			globalInstances[i].release();
		}
		globalInstances.Clear();
	}

	private void OnLocalPlayerExit_DisableInput(PlayerCharacter playerCharacter)
	{
		// Nothing was disabled if no enter has happened yet.
		if (inputDisabledControllers == null)
			return;

		if (playerCharacter && playerCharacter.GetPlayerController())
		{
			playerCharacter.GetPlayerController().GetPlayerControllerInputManager().EnableGameplayInput(this);
			inputDisabledControllers.RemoveSwapBack(playerCharacter.GetPlayerController());
		}

		if (tintImageEffects != null && tintImageEffects.TryGetValue(playerCharacter.GetGameplayCamera(), out ImageEffect_Tint tint))
		{
			if (tint)
			{
				tint.StopAllCoroutines();
				// Fades from the current tint to black, then back to normal after 2 seconds, and
				// then destroys it.
				tint.StartCoroutine(FadeToBlack(tint, true));
			}

			// Removed now so a later enter adds a fresh tint.
			tintImageEffects.Remove(playerCharacter.GetGameplayCamera());
		}
	}

	private void OnTeleportTriggerEnter(ColliderTriggerEvent triggerEvent, Collider collider)
	{
		// Trigger colliders are ignored; only solid colliders start a teleport.
		if (collider.isTrigger)
			return;

		if (spawnPoints == null || spawnPoints.Length == 0)
			return;

		Rigidbody rigidbody = collider.attachedRigidbody;

		if (rigidbody && !rigidbody.isKinematic)
		{
			// Bodies parented under another rigidbody are skipped; only the root body is moved and
			// its children follow.
			if (rigidbody.transform.parent && rigidbody.transform.parent.GetComponentInParent<Rigidbody>())
				return;

			// A SpaceBlackHoleCall marker means the body was already carried.
			if (rigidbody.GetComponentInParent<SpaceBlackHoleCall>() != null)
				return;

			RendererCache.Clear();
			rigidbody.GetComponentsInChildren(RendererCache);
			// Particle renderers are left out so they do not enlarge the bounds; a body with no
			// other renderers is not teleported.
			RendererCache.RemoveAll((x) => x is ParticleSystemRenderer);

			if (RendererCache.Count > 0)
			{
				var bound = RendererCache[0].bounds;

				for(int i = 1; i < RendererCache.Count; i++)
				{
					bound.Encapsulate(RendererCache[i].bounds);
				}

				spawnPointIndex = Time.frameCount;
				// The spawn point comes from the frame count: with 3 points at frame 1000, 1000 %
				// 3 gives index 1.
				spawnPointIndex = spawnPointIndex % spawnPoints.Length;
				holeMessage.characterNetworkids.Clear();

				Transform spawnPoint = spawnPoints[spawnPointIndex];
				if (spawnPoint)
				{
					int mask = LayerMask.GetMask("Default", "DynamicObject", "Vehicle", "Ragdoll");

					// Gathers colliders in a sphere 1.2 times the bounds' half-diagonal; extents
					// of (1,2,2) have magnitude 3, so the radius is 3.6.
					Collider[] allCollider = Physics.OverlapSphere(bound.center, bound.extents.magnitude * 1.2f, mask, QueryTriggerInteraction.Ignore);
					HashSet<Rigidbody> inBoxRigidbodies = new HashSet<Rigidbody>();
					HashSet<PlayerCharacter> playerCharacters = new HashSet<PlayerCharacter>();

					foreach (Collider col in allCollider)
					{
						var rigi = col.attachedRigidbody; // valid too due to being part of a compound.
						inBoxRigidbodies.Add(rigi);
						PlayerCharacter playerInBox = col.GetComponentInParent<PlayerCharacter>();
						// The HashSet check adds each character only once, even when several of
						// its colliders are hit.
						if (playerInBox && playerInBox.networkObject != null && playerCharacters.Add(playerInBox))
						{
							holeMessage.characterNetworkids.Add(playerInBox.networkObject.GetNetworkID());

							foreach (var characterRigiBody in playerInBox.GetComponentsInChildren<Rigidbody>())
							{
								inBoxRigidbodies.Add(characterRigiBody);
							}

							if (!string.IsNullOrEmpty(preLoadSpecialScene))
							{
								UnitySingleton<WorldManager>.Instance.LoadSpecialScene(preLoadSpecialScene);
							}
						}
					}

					// The entering body is moved separately, so it is taken out of the neighbour
					// set.
					inBoxRigidbodies.Remove(rigidbody);

					// Marking before the move lets the marker checks in this method skip it.
					rigidbody.gameObject.AddComponent<SpaceBlackHoleCall>();
					rigidbody.velocity /= 5f; // lets just divide it, the important part is reducing the speed of player characters being in anohter chunk
					// Keeps the reduced speed but points it along the spawn point's forward:
					// (10,0,0) becomes speed 2 along forward.
					rigidbody.velocity = rigidbody.velocity.magnitude * spawnPoint.forward;
					rigidbody.angularVelocity /= 5f;

					{
						// This temporary object stores the entering body's old pose, so neighbours
						// can be placed at the same offset from the spawn point.
						GameObject referenceGameObject = new GameObject("Black Hole Ref");
						referenceGameObject.transform.position = rigidbody.transform.position;
						referenceGameObject.transform.rotation = rigidbody.transform.rotation;

						// Both the transform and the rigidbody are set so physics and rendering
						// agree at once.
						rigidbody.transform.position = spawnPoint.transform.position;
						rigidbody.transform.rotation = spawnPoint.transform.rotation;
						rigidbody.position = spawnPoint.position;
						rigidbody.rotation = spawnPoint.rotation;

						if (spawnPoint)
						{
							// A WorldKeepChunkLoadedLock is placed on the spawn point and removed
							// after 5 seconds.
							WorldKeepChunkLoadedLock worldKeepChunkLoadedLock = spawnPoint.gameObject.AddComponent<WorldKeepChunkLoadedLock>();
							if (worldKeepChunkLoadedLock)
							{
								Destroy(worldKeepChunkLoadedLock, 5.0f);
							}
						}

						foreach (var otherRigidbody in inBoxRigidbodies)
						{
							if (otherRigidbody && otherRigidbody.GetComponentInParent<SpaceBlackHoleCall>() == null)
							{
								// If the rigidbody is parented to another rigidbody then dont go through it, that is another
								// will go through the same transformation anyway maybe in a different frame.
								if (!otherRigidbody.transform.parent || !otherRigidbody.transform.parent.GetComponentInParent<Rigidbody>())
								{
									otherRigidbody.velocity /= 5f;
									otherRigidbody.velocity = otherRigidbody.velocity.magnitude * spawnPoint.forward;
									otherRigidbody.angularVelocity /= 5f;

									// Forward is mapped from the old reference frame into the
									// spawn point's frame.
									Vector3 relativeForward = referenceGameObject.transform.InverseTransformDirection(otherRigidbody.transform.forward);
									otherRigidbody.transform.forward = spawnPoint.transform.TransformDirection(relativeForward);
									otherRigidbody.rotation = otherRigidbody.transform.rotation;

									// An offset of 2 m to the reference's right lands 2 m to the
									// spawn point's right.
									Vector3 relativePosition = referenceGameObject.transform.InverseTransformPoint(otherRigidbody.transform.position);
									otherRigidbody.transform.position = spawnPoint.transform.TransformPoint(relativePosition);
									otherRigidbody.position = otherRigidbody.transform.position;

									otherRigidbody.gameObject.AddComponent<SpaceBlackHoleCall>();

									// A WorldDynamicObject is updated right after the move.
									WorldDynamicObject dynamicObject = otherRigidbody.GetComponentInParent<WorldDynamicObject>();
									if (dynamicObject)
									{
										dynamicObject.ManagerUpdate();
									}
								}
							}
						}

						foreach (var playerInBox in playerCharacters)
						{
							if (playerInBox)
							{
								PlayerCharacterMovement playerCharacterMovement = playerInBox.GetPlayerCharacterMovement();

								// Each carried character has its active platform cleared.
								if(playerCharacterMovement)
									playerCharacterMovement.SetActivePlatform(null);
							}
						}

						// Pushes the transform changes into physics before the RPC is sent.
						Physics.SyncTransforms();
						networkObject.SendRPC(RPC_CLIENT_HOLE_TRAVEL, RPCRecievers.All, holeMessage.SerializeNonAlloc());

						Destroy(referenceGameObject);
					}
				}
			}
		}
	}

	/// <summary>
	/// Waits for the event length, for example 2500 ms becoming 2.5 s, then releases the instance
	/// and drops it from the list. An instance already stopped early is only removed.
	/// </summary>
	private IEnumerator CleanUpGlobalInstanceOnceDone(EventInstance instance)
	{
		instance.getDescription(out EventDescription eventDescription);
		eventDescription.getLength(out int eventLengthms);
		float eventLength = eventLengthms / 1000f;

		yield return new WaitForSeconds(eventLength);

		if (instance.isValid())
		{
			instance.release();
		}
		globalInstances.Remove(instance);
	}

	private void ClientHoleTravel(HawkNetReader reader, HawkRPCInfo info)
	{
		holeMessage.Deserialize(reader.ReadBytesAndSize());
		bool bLocalAlreadyPlayed = false;

		for (int i = 0; i < holeMessage.characterNetworkids.Count; i++)
		{
			PlayerCharacter playerCharacter = UnitySingleton<GameInstance>.Instance.GetPlayerCharacterByNetworkID(holeMessage.characterNetworkids[i]);

			// If any carried character is owned on this peer, its owner already heard the local
			// sound on entry.
			if (playerCharacter && playerCharacter.networkObject.IsOwner())
			{
				bLocalAlreadyPlayed = true;
				break;
			}
		}

		if (bLocalAlreadyPlayed == false)
		{
			float eventLength = 0f;
			if (!string.IsNullOrEmpty(localSound))
			{
				EventDescription eventDescription = RuntimeManager.GetEventDescription(localSound);
				eventDescription.getLength(out int eventLengthms);
				eventLength = eventLengthms / 1000f;
			}

			// With a 3000 ms local sound last played at t=50, travel at t=52 plays no global
			// sound, while travel at t=54 does.
			if (Time.time - timeSincePlayedLocalSound > (eventLength) && !string.IsNullOrEmpty(globalSound))
			{
				EventInstance eventInstance = RuntimeManager.CreateInstance(globalSound);
				eventInstance.set3DAttributes(RuntimeUtils.To3DAttributes(transform.position));
				eventInstance.start();
				// Tracked so a later local entry or OnDestroy can stop it, and so the coroutine
				// can release it.
				globalInstances.Add(eventInstance);
				this.StartCoroutine(CleanUpGlobalInstanceOnceDone(eventInstance));
			}
		}
	}
}
