using HawkNetworking;
using UnityEngine;

/// <summary>
/// A player's wobbly body in the world, spawned by the gamemode for a PlayerController. Its hip
/// (a Rigidbody with a collider, under the root) is what triggers see; the body, its parts, the
/// movement, the ragdoll state and the clothing hang off it. A character made without a body gets
/// one when it wakes.
/// </summary>
[RequireComponent(typeof(PlayerCharacterMovement), typeof(RagdollController), typeof(CharacterCustomize))]
[RequireComponent(typeof(PlayerCharacterSound))]
public class PlayerCharacter : HawkNetworkBehaviour
{
    private const float DefaultRespawnSeconds = 3f;

    private byte RPC_CLIENT_SET_PLAYER_CONTROLLER;
    private byte RPC_CLIENT_KILLED;
    private byte RPC_CLIENT_FAKE_HIDE;

    private PlayerController playerController;
    private PlayerBody playerBody;
    private PlayerCharacterMovement movement;
    private RagdollController ragdollController;
    private CharacterCustomize characterCustomize;
    private PlayerCharacterSound characterSound;

    private bool bDead;
    private bool bFakeHidden;
    private bool bCharacterNameVisible = true;

    protected override void Awake()
    {
        base.Awake();

        playerBody = GetComponentInChildren<PlayerBody>();
        if (!playerBody)
        {
            GameObject hip = new GameObject("Hip");
            hip.layer = LayerMask.NameToLayer("Ragdoll");
            hip.transform.SetParent(transform, false);
            hip.transform.localPosition = new Vector3(0f, 1f, 0f);
            Rigidbody rigidbody = hip.AddComponent<Rigidbody>();
            // There is no ground to stand on: the legs hold the body up (see PlayerCharacterMovement).
            rigidbody.useGravity = false;
            rigidbody.freezeRotation = true;
            rigidbody.drag = 1f;
            CapsuleCollider capsule = hip.AddComponent<CapsuleCollider>();
            capsule.radius = 0.35f;
            capsule.height = 2f;
            // What the players see of the body.
            hip.AddComponent<MeshRenderer>();
            playerBody = hip.AddComponent<PlayerBody>();
        }

        movement = GetComponent<PlayerCharacterMovement>();
        ragdollController = GetComponent<RagdollController>();
        characterCustomize = GetComponent<CharacterCustomize>();
        characterSound = GetComponent<PlayerCharacterSound>();
    }

    protected override void RegisterRPCs(HawkNetworkObject networkObject)
    {
        base.RegisterRPCs(networkObject);

        RPC_CLIENT_SET_PLAYER_CONTROLLER = networkObject.RegisterRPC(ClientSetPlayerController, RPCValidateMask.Server);
        RPC_CLIENT_KILLED = networkObject.RegisterRPC(ClientKilled, RPCValidateMask.Server);
        RPC_CLIENT_FAKE_HIDE = networkObject.RegisterRPC(ClientFakeHide, RPCValidateMask.Server);
    }

    /// <summary>
    /// Server: hands this character to its controller on every peer.
    /// </summary>
    internal void ServerSetPlayerController(PlayerController playerController)
    {
        networkObject.SendRPC(RPC_CLIENT_SET_PLAYER_CONTROLLER, RPCRecievers.All, playerController.networkObject.GetNetworkID());
    }

    private void ClientSetPlayerController(HawkNetReader reader, HawkRPCInfo info)
    {
        PlayerController controller = UnitySingleton<GameInstance>.Instance.GetPlayerControllerByNetworkID(reader.ReadUInt32());
        if (controller)
        {
            playerController = controller;
            controller.SetPlayerCharacter(this);
        }
    }

    public PlayerController GetPlayerController()
    {
        return playerController;
    }

    public PlayerBody GetPlayerBody()
    {
        return playerBody;
    }

    public PlayerCharacterMovement GetPlayerCharacterMovement()
    {
        return movement;
    }

    public RagdollController GetRagdollController()
    {
        return ragdollController;
    }

    public CharacterCustomize GetPlayerCharacterCustomize()
    {
        return characterCustomize;
    }

    public PlayerCharacterSound GetPlayerCharacterSound()
    {
        return characterSound;
    }

    public GameplayCamera GetGameplayCamera()
    {
        return playerController ? playerController.GetGameplayCamera() : null;
    }

    public Rigidbody GetHipRigidbody()
    {
        return playerBody ? playerBody.GetComponent<Rigidbody>() : null;
    }

    /// <summary>
    /// The hip: where the character is.
    /// </summary>
    public Transform GetPlayerTransform()
    {
        return playerBody ? playerBody.transform : transform;
    }

    public Vector3 GetPlayerPosition()
    {
        return GetPlayerTransform().position;
    }

    public Quaternion GetPlayerRotation()
    {
        return GetPlayerTransform().rotation;
    }

    public Vector3 GetPlayerForward()
    {
        return GetPlayerTransform().forward;
    }

    public void SetPlayerPosition(Vector3 position)
    {
        GetPlayerTransform().position = position;
    }

    public void SetPlayerPositionAndRotation(Vector3 position, Quaternion rotation, bool bResetVelocity)
    {
        Transform playerTransform = GetPlayerTransform();
        playerTransform.position = position;
        playerTransform.rotation = rotation;

        Rigidbody hip = GetHipRigidbody();
        if (bResetVelocity && hip)
        {
            hip.velocity = Vector3.zero;
            hip.angularVelocity = Vector3.zero;
        }
    }

    public bool IsDead()
    {
        return bDead;
    }

    /// <summary>
    /// Server: the character dies, goes limp for good and lets go of everything; its owner asks
    /// for a new one after respawnSeconds (once respawning is allowed).
    /// </summary>
    public void Kill(float respawnSeconds = DefaultRespawnSeconds)
    {
        if (bDead || networkObject == null || !networkObject.IsServer())
        {
            return;
        }

        networkObject.SendRPC(RPC_CLIENT_KILLED, RPCRecievers.All, respawnSeconds);
    }

    private void ClientKilled(HawkNetReader reader, HawkRPCInfo info)
    {
        float respawnSeconds = reader.ReadSingle();
        if (bDead)
        {
            return;
        }

        bDead = true;
        ragdollController.Knockout();
        ragdollController.LockRagdollState();
        playerBody.ForceLetGoEverything();

        if (playerController)
        {
            playerController.OnPlayerCharacterKilled(this, respawnSeconds);
        }
    }

    public void SetCharacterNameVisible(bool bVisible)
    {
        bCharacterNameVisible = bVisible;
    }

    /// <summary>
    /// Server: hides the character without destroying it. It is put at transform (turned to match
    /// it when bMatchRotation), frozen and made untouchable until it is replaced by a respawn.
    /// </summary>
    public static void FakeHide(PlayerCharacter playerCharacter, Transform transform, bool bMatchRotation = true)
    {
        if (!playerCharacter || !transform || playerCharacter.networkObject == null)
        {
            return;
        }

        Quaternion rotation = bMatchRotation ? transform.rotation : playerCharacter.GetPlayerRotation();
        playerCharacter.networkObject.SendRPC(playerCharacter.RPC_CLIENT_FAKE_HIDE, RPCRecievers.All, transform.position, rotation);
    }

    private void ClientFakeHide(HawkNetReader reader, HawkRPCInfo info)
    {
        Vector3 position = reader.ReadVector3();
        Quaternion rotation = reader.ReadQuaternion();

        bFakeHidden = true;
        playerBody.ForceLetGoEverything();
        SetPlayerPositionAndRotation(position, rotation, true);

        Rigidbody hip = GetHipRigidbody();
        if (hip)
        {
            hip.isKinematic = true;
        }

        foreach (Collider collider in GetComponentsInChildren<Collider>())
        {
            collider.enabled = false;
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        if (playerController)
        {
            playerController.OnPlayerCharacterDestroyed(this);
        }
    }
}
