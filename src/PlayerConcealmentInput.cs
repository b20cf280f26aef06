/*
 * Gathers the concealed player's movement, camera and jump input and sends it over the network.
 * PlayerConcealmentInput samples the local player's Rewired input and the camera each time input
 * is handled. It packs this into a ConcealmentInput and queues it in the input buffer, which
 * PlayerConcealmentMovement then reads.
 */
using Rewired;

using UnityEngine;

using HawkNetworking;

public struct ConcealmentInput : IInput
{
    public float acceleration;
    public float side;
    public float cameraX;
    public float cameraY;
    public bool bJump;
    /// <summary>
    /// Clears movement and jump but keeps the camera angles, so a reset input still faces the last
    /// camera direction.
    /// </summary>
    public void ResetInput()
    {
        bJump = false;
        acceleration = 0f;
        side = 0f;
    }

    /// <summary>
    /// Reads fields in the same order Serialize writes them; changing one order without the other
    /// misreads every field after the change.
    /// </summary>
    public void Deserialize(HawkNetReader reader)
    {
        acceleration = reader.ReadCompressedSingleInput();
        side = reader.ReadCompressedSingleInput();
        cameraX = reader.ReadCompressedAngle();
        cameraY = reader.ReadCompressedAngle();
        bJump = reader.ReadBoolean();
    }

    public void Serialize(HawkNetWriter writer)
    {
        writer.WriteCompressedInput(acceleration);
        writer.WriteCompressedInput(side);
        writer.WriteCompressedAngle(cameraX);
        writer.WriteCompressedAngle(cameraY);
        writer.Write(bJump);
    }
}

public class PlayerConcealmentInput : InputBufferMonoBehaviour<ConcealmentInput>
{
    private CameraFocusFrog cameraFocus;

    private PlayerConcealment playerConcealment;

    public override void NetworkStart(HawkNetworkObject networkObject)
    {
        base.NetworkStart(networkObject);

        playerConcealment = GetComponent<PlayerConcealment>();
        cameraFocus = GetComponent<CameraFocusFrog>();
    }

    protected override void HandleInput()
    {
        PlayerController playerController = playerConcealment.GetPlayerController();
        // Only the peer that controls the bound player samples input; on other peers nothing is
        // queued here.
        if (playerController && playerController.IsLocal())
        {
            PlayerControllerInputManager inputManager = playerController.GetPlayerControllerInputManager();
            if (!inputManager)
            {
                return;
            }

            Player rewiredPlayer = inputManager.GetRewiredPlayer();
            
            if(rewiredPlayer != null)
            {
                ConcealmentInput input = default;

                // Camera yaw and pitch come from the CameraFocusFrog's Euler rotation, not from
                // the Rewired player.
                input.cameraX = cameraFocus.GetRotationEulers().x;
                input.cameraY = cameraFocus.GetRotationEulers().y;

                input.acceleration = rewiredPlayer.GetAxis("Vertical");
                input.side = rewiredPlayer.GetAxis("Horizontal");
                input.bJump = rewiredPlayer.GetButton("Jump");

                EnqueueInput(input);

            }

        }

    }

   

}
