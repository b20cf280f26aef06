using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Moves a character's body. There is no ground in this world to stand on, so while the character
/// stands its legs hold the body at its height, walk it by the owner's "Horizontal" and "Vertical"
/// input and bring it to rest; over solid ground "Jump" throws it up, and it falls until its feet
/// meet the ground again. A ragdoll, or a body whose movement is stopped, is left to its
/// Rigidbody: forces and drag only.
/// </summary>
public class PlayerCharacterMovement : MonoBehaviour
{
    /// <summary>
    /// The owner's movement input of the last physics step.
    /// </summary>
    public struct MovementInput
    {
        public float horizontal;
        public float vertical;
        public bool bJump;
    }

    [SerializeField]
    private float walkSpeed = 4f;

    [SerializeField]
    private float legAcceleration = 10f;

    [SerializeField]
    private float stepDistance = 0.7f;

    [SerializeField]
    private float jumpSpeed = 5f;

    [SerializeField]
    private float landedBigSpeed = 3f;

    private readonly HashSet<object> stopMovementHandles = new HashSet<object>();
    private float speedMultiplier = 1f;
    private Transform activePlatform;
    private Vector3 activePlatformLastPosition;
    private float distanceSinceStep;
    private MovementInput lastInput;
    private bool bInAir;

    private PlayerCharacter playerCharacter;

    // Looked up when first needed: the character adds this component before itself.
    private PlayerCharacter Character
    {
        get
        {
            if (!playerCharacter)
            {
                playerCharacter = GetComponent<PlayerCharacter>();
            }

            return playerCharacter;
        }
    }

    public PlayerBody GetPlayerBody()
    {
        return Character.GetPlayerBody();
    }

    public Rigidbody GetHipRigidbody()
    {
        return Character.GetHipRigidbody();
    }

    /// <summary>
    /// Between the feet.
    /// </summary>
    public Vector3 GetCenterFeetPosition()
    {
        PlayerBody body = GetPlayerBody();
        if (body && body.GetLeftFoot() && body.GetRightFoot())
        {
            return (body.GetLeftFoot().transform.position + body.GetRightFoot().transform.position) * 0.5f;
        }

        return transform.position;
    }

    public MovementInput GetLastInput()
    {
        return lastInput;
    }

    public void AddForceToBody(Vector3 force, ForceMode forceMode)
    {
        Rigidbody hip = GetHipRigidbody();
        if (hip)
        {
            hip.AddForce(force, forceMode);
        }
    }

    /// <summary>
    /// While any handle is held, the legs neither walk nor hold the body.
    /// </summary>
    public void AddStopMovement(object handle)
    {
        stopMovementHandles.Add(handle);
    }

    public void RemoveStopMovement(object handle)
    {
        stopMovementHandles.Remove(handle);
    }

    public void SetSpeedMultiplier(float speedMultiplier)
    {
        this.speedMultiplier = speedMultiplier;
    }

    /// <summary>
    /// The character rides along with the platform's moves; null leaves it.
    /// </summary>
    public void SetActivePlatform(Transform platform)
    {
        activePlatform = platform;
        if (platform)
        {
            activePlatformLastPosition = platform.position;
        }
    }

    /// <summary>
    /// Whether a solid collider lies just under the feet.
    /// </summary>
    public bool IsGrounded()
    {
        Vector3 feet = GetCenterFeetPosition();
        foreach (RaycastHit hit in Physics.RaycastAll(feet + Vector3.up * 0.1f, Vector3.down, 0.25f, Physics.DefaultRaycastLayers, QueryTriggerInteraction.Ignore))
        {
            if (hit.collider.GetComponentInParent<PlayerCharacter>() != Character)
            {
                return true;
            }
        }

        return false;
    }

    private void FixedUpdate()
    {
        Rigidbody hip = GetHipRigidbody();
        if (!hip || hip.isKinematic)
        {
            return;
        }

        if (activePlatform)
        {
            hip.position += activePlatform.position - activePlatformLastPosition;
            activePlatformLastPosition = activePlatform.position;
        }

        lastInput = ReadInput();

        RagdollController ragdollController = Character.GetRagdollController();
        if (stopMovementHandles.Count > 0 || (ragdollController && !ragdollController.IsActiveRagdoll()))
        {
            return;
        }

        // In the air the legs hold nothing up.
        if (bInAir)
        {
            hip.velocity += Physics.gravity * Time.fixedDeltaTime;
            if (hip.velocity.y < 0f && IsGrounded())
            {
                bInAir = false;
                if (-hip.velocity.y >= landedBigSpeed)
                {
                    Character.GetPlayerCharacterSound().PlayOneShot(PlayerCharacterSound.PlayerSoundEvent.OnLandedBig);
                }

                hip.velocity = new Vector3(hip.velocity.x, 0f, hip.velocity.z);
            }

            return;
        }

        if (lastInput.bJump && IsGrounded())
        {
            bInAir = true;
            hip.velocity += Vector3.up * jumpSpeed;
            Character.GetPlayerCharacterSound().PlayOneShot(PlayerCharacterSound.PlayerSoundEvent.Jump);
            return;
        }

        Vector3 walk = Vector3.ClampMagnitude(new Vector3(lastInput.horizontal, 0f, lastInput.vertical), 1f) * walkSpeed * speedMultiplier;
        hip.velocity = Vector3.MoveTowards(hip.velocity, walk, legAcceleration * Time.fixedDeltaTime);

        if (walk != Vector3.zero)
        {
            distanceSinceStep += hip.velocity.magnitude * Time.fixedDeltaTime;
            if (distanceSinceStep >= stepDistance)
            {
                distanceSinceStep = 0f;
                Character.GetPlayerCharacterSound().PlayStepOneShot();
            }
        }
    }

    private MovementInput ReadInput()
    {
        PlayerController controller = Character.GetPlayerController();
        PlayerControllerInputManager inputManager = controller && controller.IsLocal() ? controller.GetPlayerControllerInputManager() : null;
        Rewired.Player player = inputManager && inputManager.IsGameplayInputEnabled() ? inputManager.GetRewiredPlayer() : null;
        if (player == null)
        {
            return new MovementInput();
        }

        return new MovementInput
        {
            horizontal = player.GetAxis("Horizontal"),
            vertical = player.GetAxis("Vertical"),
            bJump = player.GetButton("Jump")
        };
    }
}
