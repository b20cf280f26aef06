/*
 * Drives one diner customer. On the server, ServerSetOrder sends an RPC to all instances with the
 * order index, an animator override index and the mission's network ID; each instance waits for
 * the mission to exist, then looks up the order data and applies the animator override. While the
 * order is unserved, ShowNPCOrder shows the order prompt to a player. On the server, CheckOrder
 * compares a delivered object with the order and broadcasts ClientGotOrder, which marks the order
 * served, spawns a static non-networked copy of the food at the placement point and stops the
 * dialog. Eating is recorded by OnFinishedEating, which raises onFinishedEating.
 */
using System;
using HawkNetworking;
using UnityEngine;

class SpaceDinerJobNPC : HawkNetworkBehaviour
{
    #region Editor values
    [SerializeField]
    private NPCDialogLineData[] unhappyWithServiceDialog;

    [SerializeField] 
    private NPCDialogLineData[] angryWithServiceDialog;
    #endregion

    #region Private variables
    /// <summary>
    /// RPC IDs are assigned in RegisterRPCs; both RPCs are accepted only from the server.
    /// </summary>
    private byte RPC_CLIENT_SET_ORDER;
    private byte RPC_CLIENT_GOT_ORDER;
    private PlayerNPCDialog npcDialog;
    private SpaceDinerJobOrderData orderData;
    private SpaceDinerJobMission jobMission;
    /// <summary>
    /// Set only by ClientGotOrder and never cleared in this class.
    /// </summary>
    private bool bHasOrder;
    /// <summary>
    /// Set only on the server, so CheckOrder can only return true on the server.
    /// </summary>
    private Transform foodPlacementTransform;
    /// <summary>
    /// The food copy spawned by ClientGotOrder; it is released on destroy or when a new copy
    /// replaces it.
    /// </summary>
    private HawkNetworkBehaviour nonNetworkedFoodInstance;
    private bool bFinishedEating;
    public Action<SpaceDinerJobNPC> onFinishedEating;
    #endregion

    protected override void RegisterRPCs(HawkNetworkObject networkObject)
    {
        base.RegisterRPCs(networkObject);
        RPC_CLIENT_SET_ORDER = networkObject.RegisterRPC(ClientSetOrder, RPCValidateMask.Server);
        RPC_CLIENT_GOT_ORDER = networkObject.RegisterRPC(ClientGotOrder, RPCValidateMask.Server);
    }

    protected override void NetworkStart(HawkNetworkObject networkObject)
    {
        base.NetworkStart(networkObject);
        npcDialog = GetComponent<PlayerNPCDialog>();
    }

    private void OnOrderAssigned(SpaceDinerJobOrderData orderData, byte controllerOverrideIndex)
    {
        var animator = GetComponentInChildren<Animator>(); 
        if (animator && orderData)
        {
            orderData.ApplyAnimatorOverride(animator, controllerOverrideIndex);
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        if (nonNetworkedFoodInstance)
        {
            AddressablesHelper.DestroyRelease(nonNetworkedFoodInstance.gameObject);
        }
    }

    internal void ShowNPCOrder(PlayerController controller)
    {
        var dialog = npcDialog.GetDialogForPlayer(controller);
        if (dialog)
        {
            // An unserved order shows a persistent, paused bubble with the prompt. Otherwise the
            // bubble is resumed and then stopped, which closes a paused one.
            if (orderData && !HasOrder())
            {
                dialog.PlayDialog(NPCDialogType.BubblePersistent, false, orderData.GetPromptText());
                dialog.PauseDialog();
            }
            else
            {
                dialog.ResumeDialog();
                dialog.StopDialog();
            }
        }
    }

    internal void HideNPCOrder(PlayerController controller)
    {
        var dialog = npcDialog.GetDialogForPlayer(controller);
        if (dialog)
        {
            dialog.ResumeDialog();
            dialog.StopDialog();
        }
    }

    public void ServerSetOrder(SpaceDinerJobMission jobMission, Transform foodPlacementTransform, byte orderIndex)
    {
        if (networkObject == null || !networkObject.IsServer())
        {
            return;
        }

        this.foodPlacementTransform = foodPlacementTransform;
        var order = jobMission.GetOrder(orderIndex);
        if (order)
        {
            var controllerOverrideIndex = order.GetRandomOverrideControllerIndex();
            // The payload is the order index byte, the override byte and the mission network ID,
            // in the same order ClientSetOrder reads them.
            networkObject.SendRPC(RPC_CLIENT_SET_ORDER, true, RPCRecievers.All,
                orderIndex, controllerOverrideIndex, jobMission.networkObject.GetNetworkID());
        }
    }

    internal void OnFinishedEating()
    {
        bFinishedEating = true;
        onFinishedEating?.Invoke(this);
    }

    internal void TriggerAngry()
    {
        if (npcDialog)
        {
            npcDialog.PlayDialog(angryWithServiceDialog, NPCDialogType.Emote, true, this);  
        }
    }

    internal void TriggerUnhappy()
    {
        if (npcDialog)
        {
            npcDialog.PlayDialog(unhappyWithServiceDialog, NPCDialogType.Emote, true, this); 
        }
    }

    #region RPCS

    private void ClientGotOrder(HawkNetReader reader, HawkRPCInfo info)
    {
        bHasOrder = true;
        // Reads the asset ID, position, rotation and scale in the order CheckOrder writes them.
        var objectid = reader.ReadGUID();
        var position = reader.ReadVector3();
        var rotation = reader.ReadQuaternion();
        var foodScale = reader.ReadSingle();
        HawkNetworkManager.DefaultInstance.InstantiateNonNetworkedPrefab(objectid, (instance) =>
        {
            if (instance)
            {
                // Releases any earlier food copy before keeping the new one.
                if (nonNetworkedFoodInstance)
                {
                    AddressablesHelper.DestroyRelease(nonNetworkedFoodInstance.gameObject);
                }
                nonNetworkedFoodInstance = instance;
                if (nonNetworkedFoodInstance)
                {
                    nonNetworkedFoodInstance.transform.localScale = new Vector3(foodScale, foodScale , foodScale);
                    // Removing GravityRigidbody and Rigidbody keeps the displayed food still at
                    // the placement pose.
                    var gravityBody = nonNetworkedFoodInstance.GetComponent<GravityRigidbody>();
                    if (gravityBody)
                    {
                        Destroy(gravityBody);
                    }
                    
                    var rigidbody = nonNetworkedFoodInstance.GetComponent<Rigidbody>();
                    if (rigidbody)
                    {
                        Destroy(rigidbody);
                    }    
                }
            }
        }, position, rotation);

        if (npcDialog)
        {
            npcDialog.StopDialog();
        }
    }

    private void ClientSetOrder(HawkNetReader reader, HawkRPCInfo info)
    {
        var orderid = reader.ReadByte();
        var controllerOverrideIndex = reader.ReadByte();
        // The mission object may not exist yet on this client, so the lookup waits until its
        // network object is available.
        NetworkCoroutine.Instance.StartCoroutine(NetworkCoroutine.WaitUntillNetworkObjectAvaliable(reader.ReadUInt32(), (networkObject) =>
        {
            this.jobMission = networkObject as SpaceDinerJobMission;
            if (this.jobMission)
            {
                orderData = jobMission.GetOrder(orderid);
                OnOrderAssigned(orderData, controllerOverrideIndex);
            }
        }));
    }
    #endregion

    public bool CheckOrder(DynamicObject dynamicObject)
    {
        //Check if food is correct
        if (orderData && !HasOrder() && foodPlacementTransform)
        {
            if (orderData.IsThisOrder(dynamicObject))
            {
                if (networkObject != null)
                {
                    if (networkObject.IsServer())
                    {
                        // The x component of the placement scale is used for all three axes.
                        var foodScale = foodPlacementTransform.localScale.x;
                        networkObject.SendRPC(RPC_CLIENT_GOT_ORDER, true, RPCRecievers.All, dynamicObject.GetAssetId(), foodPlacementTransform.position, foodPlacementTransform.rotation, foodScale);
                    }
                }

                // Returns true for a matching order on any instance that has a placement
                // transform, but only the server sends the RPC.
                return true;
            }
        }

        return false;
    }

    public bool HasOrder()
    {
        return bHasOrder;
    }

    public bool HasFinishedEating()
    {
        return bFinishedEating;
    }

    public HawkNetworkBehaviour GetSpawnedFood()
    {
        return nonNetworkedFoodInstance;
    }

    public SpaceDinerJobOrderData GetOrderData()
    {
        return orderData;
    }
}
