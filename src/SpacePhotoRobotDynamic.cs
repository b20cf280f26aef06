using HawkNetworking;
using UnityEngine;

/// <summary>
/// Printed photo object. Each client copies the robot's current frame into its own texture when the
/// server names the robot.
/// </summary>
public class SpacePhotoRobotDynamic : HawkNetworkSubBehaviour
{
    private byte RPC_CLIENT_SET_PHOTO_ROBOT;

    // Generated texture after printing the photo!
    private RenderTexture generatedTexture;

    public override void RegisterRPCs(HawkNetworkObject networkObject)
    {
        base.RegisterRPCs(networkObject);

        RPC_CLIENT_SET_PHOTO_ROBOT = networkObject.RegisterRPC(ClientSetPhotoRobot, RPCValidateMask.Server);
    }

    #region Server

    public void ServerSetPhotoRobot(SpacePhotoRobot photoRobot)
    {
        if (networkObject == null || !networkObject.IsServer())
        {
            return;
        }

        if (!photoRobot || photoRobot.networkObject == null)
        {
            return;
        }
        
        // Sends the robot's network ID so each client can find its own instance of the robot.
        networkObject.SendRPC(RPC_CLIENT_SET_PHOTO_ROBOT, RPCRecievers.All, photoRobot.networkObject.GetNetworkID());
    }

    #endregion

    #region Client

    // Called after got photo data from networked photo robot instance
    private void ApplyPhoto(RenderTexture tempTexture)
    {
        // Generate a new texture with same settings as temp texture, then blit it!
        if (!generatedTexture)
        {
            // This texture is owned here because the robot destroys its source right after the
            // callback. It has no depth buffer.
            generatedTexture = new RenderTexture(SpacePhotoRobot.Resolution_Width, SpacePhotoRobot.Resolution_Height, 0, RenderTextureFormat.RGB565, 0);
            generatedTexture.name = gameObject.name;
        }

        // Move data from temp texture to generated texture
        Graphics.Blit(tempTexture, generatedTexture);

        // Call overloaded method that users can override
        OnTextureUpdated(generatedTexture);
    }

    // Called when on client destroy, release textures created if they are there
    private void OnDestroy()
    {
        if (generatedTexture)
        {
            generatedTexture.Release();
            Destroy(generatedTexture);
            generatedTexture = null;
        }
    }

    // Called after the texture has been generated!
    protected virtual void OnTextureUpdated(RenderTexture generatedTexture)
    {
         
    }

    private void ClientSetPhotoRobot(HawkNetReader reader, HawkRPCInfo info)
    {
        uint networkID = reader.ReadUInt32();
        // If the robot is not found on this client, no photo is applied and the texture stays
        // null.
        SpacePhotoRobot photoRobot = HawkNetworkManager.DefaultInstance.FindNetworkBehaviour<SpacePhotoRobot>(networkID);

        if (photoRobot)
        {
            // The object is hidden while the robot renders, so the photo does not show itself.
            // ApplyPhoto runs inside TakePhoto, before the object is shown again.
            gameObject.SetActive(false);

            photoRobot.TakePhoto(this, ApplyPhoto);

            gameObject.SetActive(true);
        }
    }

    // Getter for generated texture
    public RenderTexture GetGeneratedTexture()
    {
        return generatedTexture;
    }

    #endregion
}
