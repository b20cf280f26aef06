/*
 * A wearable piece that toggles hover flight through custom bit 0. The local player's input hint
 * flips the bit. OnCustomMaskUpdated then starts a thruster visuals loop, and on the server also a
 * hover physics loop and a movement lock. Both loops run while bit 0 stays set. When the bit
 * clears, physics gives a short upward and forward boost and visuals fire the boost particles.
 * ClothingUpdate clears the bit whenever the hint can't be shown, and OnClothesDestroy stops both
 * loops and releases the lock.
 */
using System.Collections;
using Rewired;
using UnityEngine;
using UnityEngine.Localization;

public class SpaceClothingRobotFlight : ClothingCustom
{
	/// <summary>
	/// Length of the post-hover boost in seconds; UpdateThrustersVisuals also uses this value as
	/// its hip speed threshold in units per second.
	/// </summary>
	private const float BoostSeconds = 0.3f;
	[SerializeField]
	private LocalizedString turnOnInputHint, turnOffInputHint;
	[SerializeField]
	private SpaceClothingRobotFlightThrustersData[] thrustersParticles;
	[SerializeField]
	private BaseParticle[] boostThrustersParticles;
	
	private Coroutine physicsCoroutine, updateThrustersVisualsCoroutine;
	private CharacterCustomize characterCustomize;
	private PlayerCharacterMovement movement;
	/// <summary>
	/// Token passed to AddStopMovement while hovering; non-null means a lock is held, and it must
	/// be released with this same object.
	/// </summary>
	private object lockMovementHandle;

	private void OnDisable()
	{
		physicsCoroutine = null;
		updateThrustersVisualsCoroutine = null;
		SetInputHintVisible(false);
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		SetInputHintVisible(false);
	}

	protected override void ClothingUpdate(Player player, bool bInputEnabled, bool bInEnteredAction)
	{
		// The hint shows only with input on, no entered action and the custom allowed; otherwise
		// hover is switched off, so losing control ends flight.
		bool bHintVisible = bInputEnabled && !bInEnteredAction && IsAllowedCustom();
		SetInputHintVisible(bHintVisible);
		if (!bHintVisible && GetCustomBit(0))
		{
			SetCustomBit(0, false);
		}
	}

	protected override void OnClothesReady(ClothingPiece clothingPiece, CharacterCustomize characterCustomize)
	{
		base.OnClothesReady(clothingPiece, characterCustomize);
		this.characterCustomize = characterCustomize;
		movement = characterCustomize.GetComponent<PlayerCharacterMovement>();
	}
	
	protected override void OnClothesDestroy(ClothingPiece clothingPiece, CharacterCustomize characterCustomize)
	{
		base.OnClothesDestroy(clothingPiece, characterCustomize);
		SetInputHintVisible(false);
		
		if (physicsCoroutine != null)
		{
			StopCoroutine(physicsCoroutine);
			physicsCoroutine = null;
		}
		if (updateThrustersVisualsCoroutine != null)
		{
			StopCoroutine(updateThrustersVisualsCoroutine);
			updateThrustersVisualsCoroutine = null;
		}
		if (movement && lockMovementHandle != null)
		{
			movement.RemoveStopMovement(lockMovementHandle);
		}
		lockMovementHandle = null;
	}
	
	protected override void OnCustomMaskUpdated(byte customMask)
	{
		bool enabled = GetCustomBit(0);
		if (!enabled)
		{
			foreach (SpaceClothingRobotFlightThrustersData x in thrustersParticles)
			{
				x.Stop();
			}
		}
		else
		{
			// Restarting keeps a single visuals loop running and resamples the hip from its
			// current position.
			if (updateThrustersVisualsCoroutine != null)
			{
				StopCoroutine(updateThrustersVisualsCoroutine);
				updateThrustersVisualsCoroutine = null;
			}
			if (updateThrustersVisualsCoroutine == null)
			{
				updateThrustersVisualsCoroutine = StartCoroutine(UpdateThrustersVisuals());
			}
		}
		// Hover physics and the movement lock run only on the server.
		if (IsServer())
		{
			if (enabled)
			{
				if (physicsCoroutine != null)
				{
					StopCoroutine(physicsCoroutine);
					physicsCoroutine = null;
				}
				if (physicsCoroutine == null)
				{
					physicsCoroutine = StartCoroutine(PhysicsSim());
				}
				// The lock is taken once, so setting the bit again adds no second token.
				if (movement && lockMovementHandle == null)
				{
					lockMovementHandle = new object();
					movement.AddStopMovement(lockMovementHandle);
				}
			}
			else if (movement && lockMovementHandle != null)
			{
				movement.RemoveStopMovement(lockMovementHandle);
				lockMovementHandle = null;
			}
		}
	}

	private IEnumerator UpdateThrustersVisuals()
	{
		// Without a character there is no hip bone to track.
		if (!characterCustomize) yield break;
		
		yield return new WaitForSeconds(0.1f);
		WaitForFixedUpdate fixedUpdate = new WaitForFixedUpdate();
		Transform hipTransform = characterCustomize.GetBone("Hip");
		Vector3 previousPosition = hipTransform.position;
		while (GetCustomBit(0))
		{
			yield return fixedUpdate;
			if (hipTransform)
			{
				// Example: a hip move of 0.01 over a 0.02 second step is 0.5 units per second,
				// above 0.3, so thrusters play along that direction.
				Vector3 position = hipTransform.position, velocity = (position - previousPosition) / Time.fixedDeltaTime;
				if (velocity.magnitude > BoostSeconds)
				{
					Vector3 direction = velocity.normalized;
					foreach (SpaceClothingRobotFlightThrustersData x in thrustersParticles)
					{
						x.SetPlaying(direction);
					}
				}
				else
				{
					foreach (SpaceClothingRobotFlightThrustersData x in thrustersParticles)
					{
						x.Stop();
					}
				}
				previousPosition = position;
			}
		}
		
		// Once the bit clears, directional thrusters stop and the boost particles play once,
		// matching the boost phase in PhysicsSim.
		foreach (SpaceClothingRobotFlightThrustersData x in thrustersParticles)
		{
			x.Stop();
		}
		if (boostThrustersParticles != null)
		{
			foreach (BaseParticle x in boostThrustersParticles)
			{
				if (x) x.Play();
			}
		}
	}

	private IEnumerator PhysicsSim()
	{
		if (!characterCustomize) yield break;
		
		WaitForFixedUpdate fixedUpdate = new WaitForFixedUpdate();
		Transform hipTransform = characterCustomize.GetBone("Hip");
		Vector3 targetPosition = hipTransform.position;
		Rigidbody hipRigidbody = hipTransform.GetComponent<Rigidbody>();
		
		// From the ground, the hover height is one unit above the starting hip position.
		if (movement.IsGrounded())
		{
			targetPosition += Vector3.up;
		}
		
		while (GetCustomBit(0))
		{
			yield return fixedUpdate;
			if (hipRigidbody)
			{
				Vector3 force = Vector3.zero;
				// Spring toward the target height. Example: 0.5 below the target at a 0.02 step
				// gives 0.5 × 5 = 2.5, minus 1% of vertical velocity.
				force.y = targetPosition.y - hipRigidbody.position.y;
				Vector3 velocity = hipRigidbody.velocity;
				// At a 0.02 step, t is 0.2, so each step removes 20% of horizontal velocity.
				velocity.x = Mathf.Lerp(velocity.x, 0.0f, Time.fixedDeltaTime * 10.0f);
				velocity.z = Mathf.Lerp(velocity.z, 0.0f, Time.fixedDeltaTime * 10.0f);
				hipRigidbody.velocity = velocity;
				force.y *= Time.fixedDeltaTime * 250.0f;
				force.y -= velocity.y * 0.01f;
				hipRigidbody.AddForce(force, ForceMode.Acceleration);
				hipRigidbody.WakeUp();
				// A correction above 40 means the hip is far from the target, about 8 units at a
				// 0.02 step, so hover switches itself off.
				if (Mathf.Abs(force.y) > 40.0f)
				{
					SetCustomBit(0, false);
				}
			}
		}
		
		// The boost aims 1.5 units above the hover height for BoostSeconds.
		targetPosition += Vector3.up * 1.5f;
		float time = Time.time;
		while (Time.time - time < BoostSeconds)
		{
			yield return fixedUpdate;
			if (hipRigidbody)
			{
				Vector3 force = Vector3.zero;
				force.y = targetPosition.y - hipRigidbody.position.y;
				
				Vector3 velocity = hipRigidbody.velocity;
				force.y *= Time.fixedDeltaTime * 250.0f;
				force.y -= velocity.y * 0.01f;
				// Only upward pull is applied, plus half of it along the hip's forward axis, which
				// gives a forward lunge.
				if (force.y > 0.0f)
				{
					hipRigidbody.AddForce(force, ForceMode.Acceleration);
					hipRigidbody.AddForce(hipRigidbody.transform.forward * force.y * 0.5f, ForceMode.Acceleration);
				}
				hipRigidbody.WakeUp();
			}
		}
	}

	private void SetInputHintVisible(bool bVisible)
	{
		// Only the local player's controller shows hints.
		if (playerController && playerController.IsLocal())
		{
			PlayerControllerInputHint inputHint = playerController.GetPlayerControllerInputHint();
			if (inputHint)
			{
				if (bVisible)
				{
					// The label follows the current state: the turn-off text while hovering, the
					// turn-on text otherwise.
					if (GetCustomBit(0))
					{
						inputHint.AddHint(this, GetInputHintActionIDStr(), turnOffInputHint.GetLocalizedString(), OnAction);
					}
					else
					{
						inputHint.AddHint(this, GetInputHintActionIDStr(), turnOnInputHint.GetLocalizedString(), OnAction);
					}
				}
				else
				{
					inputHint.RemoveHint(this, GetInputHintActionIDStr());
				}
			}
		}
	}

	private void OnAction(InputHintData hintData, Player player)
	{
		// Bit 0 flips only on a press, and only if the custom is still allowed.
		if (player.GetButtonDown(GetInputHintActionID()))
		{
			if (IsAllowedCustom())
			{
				SetCustomBit(0, !GetCustomBit(0));
			}
		}
	}
}
