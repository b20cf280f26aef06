using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using HawkNetworking;

public class SpacePhotoRobot : HawkNetworkBehaviour
{
    /// <summary>
    /// SpacePhotoRobotDynamic sizes its copy from these constants, so the printed photo always
    /// matches the live picture's size.
    /// </summary>
    public const int Resolution_Width = 384;
    public const int Resolution_Height = 216;

    private byte RPC_CLIENT_TRIGGER_PHOTO;
    private byte RPC_CLIENT_SYNC_ROTATION;

    [SerializeField]
    private AssetReference photoDynamicPrefab;

    [SerializeField]
    private DynamicObjectLimitSpawner limitSpawner;

    [SerializeField]
    private Transform spawnTransform;

    [SerializeField]
    private Camera camera;

    [SerializeField]
    private Renderer displayRenderer;

    [SerializeField]
    private Transform rotatePivot;

    [SerializeField]
    private Renderer printRenderer;

    private MaterialPropertyBlock displayPropertyBlock;
    private RenderTexture renderTexture;
    private Coroutine updateCameraCoroutine;
    private DynamicLightPlayerChunksThreaded lightChunks;

    protected override void RegisterRPCs(HawkNetworkObject networkObject)
    {
        base.RegisterRPCs(networkObject);

        RPC_CLIENT_TRIGGER_PHOTO = networkObject.RegisterRPC(ClientTriggerPhoto, RPCValidateMask.Server);
        RPC_CLIENT_SYNC_ROTATION = networkObject.RegisterRPC(ClientSyncRotation, RPCValidateMask.Server);
    }

    // Animation event for starting the timer for showing the photo
    private void AnimationEvent_PreparePhoto()
    {
        if (renderTexture == null)
        {
            // Created on first use and reused by later PreparePhoto calls; ClearPhoto, TakePhoto
            // or OnDestroy release it.
            renderTexture = new RenderTexture(Resolution_Width, Resolution_Height, 1, RenderTextureFormat.RGB565);
        }

        if (renderTexture)
        {
            renderTexture.name = $"{gameObject.name}_Photo";

            // Set camera target texture and update
            camera.targetTexture = renderTexture;
            // Render once now so the display has a frame at once; the coroutine renders only on
            // frames divisible by 3.
            RenderCamera();
        }

        // Stop the coroutine in the case a previous one is running
        if (updateCameraCoroutine != null)
        {
            StopCoroutine(updateCameraCoroutine);
        }

        if (displayPropertyBlock == null)
        {
            displayPropertyBlock = new MaterialPropertyBlock();
        }

        displayPropertyBlock.SetTexture(Shader_MainTex, renderTexture);

        // Give display renderer new texture
        if (displayRenderer)
        {
            displayRenderer.SetPropertyBlock(displayPropertyBlock);
        }

        if (printRenderer)
        {
            printRenderer.SetPropertyBlock(displayPropertyBlock);
        }

        // Tracking and rendering go on until TakePhoto, ClearPhoto or a rotation sync stops this
        // coroutine.
        updateCameraCoroutine = StartCoroutine(UpdateCamera());
    }

    private static int Shader_MainTex = Shader.PropertyToID("_MainTex");

    // Animation event for hiding the photo
    private void AnimationEvent_ClearPhoto()
    {
        // Release and destroy render texture
        if (renderTexture)
        {
            // Detach the camera first so it never renders into a destroyed texture.
            camera.targetTexture = null;
            renderTexture.Release();
            Destroy(renderTexture);
            renderTexture = null;
        }

        // Stop the coroutine
        if (updateCameraCoroutine != null)
        {
            StopCoroutine(updateCameraCoroutine);
        }
    }

    // Animation event for spawning a dynamic object
    private void AnimationEvent_SpawnPhoto()
    {
        // Only the server can spawn dynamic objects
        if (networkObject == null || !networkObject.IsServer())
        {
            return;
        }

        if (!camera || !spawnTransform)
        {
            return;
        }

        if (!limitSpawner)
        {
            return;
        }

        // The callback checks the spawned object for null before use. Each client copies the
        // picture itself later, when ServerSetPhotoRobot's RPC arrives.
        limitSpawner.ServerSpawn(photoDynamicPrefab, x =>
        {
            if (x)
            {
                // Set the collision detection mode for the rigidbody to avoid physics issues
                Rigidbody rigidbody = x.GetComponentInChildren<Rigidbody>();
                if (rigidbody)
                {
                    rigidbody.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
                }

                // Give photo robot dynamic the photo robot
                SpacePhotoRobotDynamic robotDynamic = x.GetComponent<SpacePhotoRobotDynamic>();
                if (robotDynamic)
                {
                    robotDynamic.ServerSetPhotoRobot(this);
                }
            }
        }, spawnTransform.position, spawnTransform.rotation);
    }

    // Animation event for hiding the photo to prepare for showing the printed photo
    private void AnimationEvent_TakePhoto()
    {
        // Stop the coroutine
        if (updateCameraCoroutine != null)
        {
            StopCoroutine(updateCameraCoroutine);
        }

        // Sync camera pivot and camera rotation to clients
        if (networkObject != null && networkObject.IsServer() && rotatePivot && camera)
        {
            // Buffered last, so players who join later get the final framing. This is the framing
            // TakePhoto renders from.
            networkObject.SendRPC(RPC_CLIENT_SYNC_ROTATION, true, RPCRecievers.All, rotatePivot.localRotation, camera.transform.localRotation);
        }
    }

    // Call this when you need to update the texture
    private void RenderCamera()
    {
        // Render camera
        if (lightChunks == null)
        {
            lightChunks = new DynamicLightPlayerChunksThreaded();
        }

        // Light chunks near the camera are enabled only for this render and turned off again right
        // after.
        DynamicLightManager.Instance.UpdateChunks(lightChunks, camera.transform.position);
        DynamicLightManager.Instance.SetCurrentDynamicLightChunksEnabled(lightChunks, true);

        // Disable all head decals reset the render cutoff on everyone
        List<PlayerCharacter> playerCharacters = GameInstance.Instance.GetPlayerCharacters();
        foreach (PlayerCharacter playerCharacter in playerCharacters)
        {
            CharacterCustomize playerCharacterCustomize = playerCharacter.GetPlayerCharacterCustomize();
            if (playerCharacterCustomize)
            {
                // Every character's cutoff is set to 0 before rendering and is not restored
                // afterwards.
                playerCharacterCustomize.SetCurrentRenderCutOff(0.0f);
            }
        }

        camera.Render();

        DynamicLightManager.Instance.SetCurrentDynamicLightChunksEnabled(lightChunks, false);
    }

    // Coroutine for updating the concept camera
    private IEnumerator UpdateCamera()
    {
        while (true)
        {
            // Yields before the first step, so tracking starts on the frame after PreparePhoto's
            // own render.
            yield return null;

            // Update the pivot to look towards players
            RotateTowardsPlayers();

            // Render every third frame to limit cost, while rotation still updates every frame. At
            // 60 fps this gives 20 renders per second.
            if (Time.frameCount % 3 == 0)
            {
                // Render the camera
                RenderCamera();
            }
        }
    }

    /// <summary>
    /// Static and shared by all robots. It is only valid inside one RotateTowardsPlayers call,
    /// which clears it first.
    /// </summary>
    private static List<Transform> headCache = new List<Transform>();

    // Turns the pivot and camera towards the closest visible players
    private void RotateTowardsPlayers()
    {
        // The pivot faces its negative Z, so the view cone uses -forward and the pan look rotation
        // uses -pan.
        Vector3 forward = -rotatePivot.forward;

        Vector3 cameraPosition = camera.transform.position;

        // Track the closest head distance
        float closestDistance = float.MaxValue;

        // Add all head transforms to a list
        headCache.Clear();

        // Raycast layermask
        int raycastMask = LayerMask.GetMask("World", "Building", "Default");

        List<PlayerCharacter> characters = GameInstance.Instance.GetPlayerCharacters();
        foreach (PlayerCharacter character in characters)
        {
            // Get head ragdoll part
            RagdollPart head = character.GetPlayerBody().GetHead();

            if (head)
            {
                // Check if this head is too far
                Vector3 direction = head.transform.position - cameraPosition;
                Vector3 directionNormalized = direction.normalized;
                float distance = direction.magnitude;


                // Check if this head is within view cone
                bool withinViewCone = Vector3.Dot(directionNormalized, forward) > 0.2f;

                // Check if within max distance
                bool withinMaxDistance = distance <= 100.0f;

                // Raycast to check if theres a surface blocking the camera's view
                bool doWeHit = Physics.Linecast(cameraPosition, head.transform.position, out RaycastHit hit, raycastMask, QueryTriggerInteraction.Ignore);

                if (withinViewCone && withinMaxDistance && doWeHit == false)
                {
                    // Check if this is relatively the same distance as the closest one
                    const float HEAD_ERROR_MARGIN = 1.0f;

                    float closestMin = closestDistance - HEAD_ERROR_MARGIN;
                    float closestMax = closestDistance + HEAD_ERROR_MARGIN;

                    // This head is within the error margin, so consider this a valid head
                    if (distance > closestMin && distance < closestMax)
                    {
                        headCache.Add(head.transform);
                    }
                    // This head is closer than any other head, so only look at this head
                    else if (distance < closestDistance)
                    {
                        headCache.Clear();
                        headCache.Add(head.transform);

                        closestDistance = distance;
                    }
                }
            }
        }

        if (headCache.Count > 0)
        {
            // Calculate camera min/max bounds
            Bounds cameraBounds = new Bounds(headCache[0].position + (Vector3.up * 0.5f), Vector3.one * 1.5f);
            for (int i = 1; i < headCache.Count; ++i)
            {
                cameraBounds.Encapsulate(new Bounds(headCache[i].position, Vector3.one * 1.5f));
            }

            Vector3 pan = cameraBounds.center - rotatePivot.transform.position;
            // The pivot only yaws toward the group's center; the camera supplies the tilt below.
            Quaternion panLookRotation = Quaternion.LookRotation(-pan, rotatePivot.up);
            Vector3 euler = rotatePivot.eulerAngles;
            // With t = deltaTime * 3, about 5% of the remaining angle is closed per frame at 60
            // fps. LerpAngle takes the short way across 0/360.
            euler.y = Mathf.LerpAngle(euler.y, panLookRotation.eulerAngles.y, Time.deltaTime * 3.0f);

            rotatePivot.eulerAngles = euler;

            Vector3 tilt = cameraBounds.center - camera.transform.position;
            Quaternion tiltLookRotation = Quaternion.LookRotation(tilt, Vector3.up);
            camera.transform.rotation = Quaternion.Slerp(camera.transform.rotation, tiltLookRotation, Time.deltaTime * 3.0f);
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        // Release render texture since no one can use it after the photo has printed
        if (renderTexture)
        {
            // This also covers a destroy that happens before the animation reached ClearPhoto.
            renderTexture.Release();
            Destroy(renderTexture);
            renderTexture = null;
        }

        lightChunks = null;
    }

    #region Server

    public void ServerTakePhoto()
    {
        if (networkObject == null || !networkObject.IsServer())
        {
            return;
        }

        // Every client plays the animation. Its animation events drive the rest of the sequence.
        networkObject.SendRPC(RPC_CLIENT_TRIGGER_PHOTO, RPCRecievers.All);
    }

    // Called by SpacePhotoRobotDynamic to generate data for the photo
    public void TakePhoto(SpacePhotoRobotDynamic robotDynamic, Action<RenderTexture> applyCallback)
    {
        if (!robotDynamic)
        {
            return;
        }

        // The camera will create a render texture if it hasnt already tasken a photo on this client!
        if (renderTexture == null)
        {
            // A client that never ran PreparePhoto renders a single frame here, from the synced
            // rotation.
            renderTexture = new RenderTexture(Resolution_Width, Resolution_Height, 1, RenderTextureFormat.RGB565);
            renderTexture.name = $"{gameObject.name}_Photo";

            // Set camera target texture and update
            camera.targetTexture = renderTexture;
            RenderCamera();
        }

        // Send the render texture off to any SpacePhotoRobotDynamics!
        if (renderTexture)
        {
            // The callback must copy the texture before returning, because it is destroyed right
            // after.
            applyCallback?.Invoke(renderTexture);

            // Make sure we destroy this render texture because no one else will use it
            camera.targetTexture = null;
            renderTexture.Release();
            Destroy(renderTexture);
            renderTexture = null;
        }
    }

    #endregion

    #region Client

    private void ClientSyncRotation(HawkNetReader reader, HawkRPCInfo info)
    {
        // Stop the coroutine, since we manage these transforms
        if (updateCameraCoroutine != null)
        {
            // Once the server's rotation arrives, local tracking stops so all clients frame the
            // photo the same way.
            StopCoroutine(updateCameraCoroutine);
        }

        if (camera && rotatePivot)
        {
            // The read order must match the send order: pivot first, then camera.
            rotatePivot.transform.localRotation = reader.ReadQuaternion();
            camera.transform.localRotation = reader.ReadQuaternion();
        }
    }

    private void ClientTriggerPhoto(HawkNetReader reader, HawkRPCInfo info)
    {
        Animator animator = GetComponent<Animator>();
        if (animator)
        {
            // This trigger name must match the Animator's parameter.
            animator.SetTrigger("tTakePhoto");
        }
    }

    #endregion
}
