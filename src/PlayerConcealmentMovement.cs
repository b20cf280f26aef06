/*
 * Moves the concealment object's rigidbody from buffered input after each physics step.
 * NetworkStart caches the sibling components and starts a coroutine that runs after every fixed
 * update. Each step first checks whether the character may still wear customs and, if not,
 * requests a turn-back and disables the component. While controls are enabled, it then turns the
 * body toward the camera yaw and pushes it along the yaw-relative axes.
 */
using System.Collections;
using HawkNetworking;
using UnityEngine;

public class PlayerConcealmentMovement : HawkNetworkSubBehaviour
{
    [SerializeField]
    private float movementSpeed = 20f;

    /// <summary>
    /// Divides flat speed to set drag, so a smaller value gives stronger drag at the same speed.
    /// </summary>
    [SerializeField]
    private float maxSpeed = 1f;

    PlayerConcealment concealment;
    PlayerConcealmentInput concealmentInput;
    Rigidbody rigidbody;

    public override void RegisterRPCs(HawkNetworkObject networkObject)
    {
        base.RegisterRPCs(networkObject);
    }

    public override void NetworkStart(HawkNetworkObject networkObject)
    {
        base.NetworkStart(networkObject);

        concealment = GetComponent<PlayerConcealment>();
        concealmentInput = GetComponent<PlayerConcealmentInput>();
        rigidbody = GetComponent<Rigidbody>();

        StartCoroutine(UpdateSimulation());

    }

    private void UpdateCharacterCustoms()
    {
        PlayerController playerController = concealment.GetPlayerController();
        if (playerController)
        {
            PlayerCharacter playerCharacter = playerController.GetPlayerCharacter();
            if (playerCharacter)
            {
                CharacterCustomize characterCustomize = playerCharacter.GetPlayerCharacterCustomize();
                // If the character is no longer allowed customs, a turn-back is requested and this
                // component is disabled, so the request is sent once.
                if (characterCustomize && !characterCustomize.IsAllowedCustoms())
                {

                    if (concealment)
                    {
                        concealment.ClientRequestTurnBack();
                        enabled = false;
                    }

                }
            }
        }
    }

    IEnumerator UpdateSimulation()
    {
        WaitForFixedUpdate waitForFixedUpdate = new WaitForFixedUpdate();
        while (true)
        {
            yield return waitForFixedUpdate;

            // Disabling the component does not stop this coroutine, so a disabled one skips its steps.
            if (!enabled)
                continue;

            UpdateCharacterCustoms();

            if (concealmentInput.IsControlsEnabled())
            {
                ConcealmentInput input = concealmentInput.GetLatestInput();

                Quaternion rot = Quaternion.AngleAxis(input.cameraY, Vector3.up);
                Vector3 forward = rot * Vector3.forward;
                // The side axis is the camera yaw turned by 90 degrees about world up.
                Vector3 left = Quaternion.AngleAxis(input.cameraY + 90, Vector3.up) * Vector3.forward;

                Quaternion characterRotation = Quaternion.AngleAxis(input.cameraY, Vector3.up);
                Vector3 torque = HawkMathUtils.ComputeTorque(rigidbody, characterRotation, 5f);

                rigidbody.AddTorque(torque);


                // Flat speed is measured before this step's forces are added.
                Vector3 VelocityFlat = rigidbody.velocity;
                VelocityFlat.y = 0;
                // ForceMode.Acceleration ignores mass; with full input, fixedDeltaTime 0.02 and
                // movementSpeed 20, each step adds 0.4 units of acceleration.
                rigidbody.AddForce(input.acceleration * forward * Time.fixedDeltaTime * movementSpeed, ForceMode.Acceleration);
                rigidbody.AddForce(input.side * left * Time.fixedDeltaTime * movementSpeed, ForceMode.Acceleration);

                // Drag grows with horizontal speed: at 2 units per second and maxSpeed 1 the drag
                // is 2, which limits top speed.
                rigidbody.drag = VelocityFlat.magnitude / maxSpeed;

            }

        }

    }


}
