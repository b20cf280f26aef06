/*
 * Queues drink requests and spawns each drink's local item one at a time at its start node,
 * handing the item this robot. ServerRequestDrink sends the index to every peer, and each peer
 * runs the same queue through ClientRequestDrink, so the items are spawned locally on each peer
 * rather than networked. On the server it also records the items its deliver component spawns and
 * drops each one when it is destroyed, so ServerClear can vanish them before replacing this object
 * with a fresh duplicate. ServerEnableMachine and ServerDisableMachine switch the buttons, guarded
 * by bMachineOn.
 */
using HawkNetworking;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class SpaceDinerJobDrinkRobot : HawkNetworkBehaviour
{
    [SerializeField] SpaceDinerJobDrinkRobotFoodData[] foodItems;
    [SerializeField] TouchButtonSet[] buttons;
    [SerializeField] SpaceDinerJobDrinkRobotDeliver deliver;
    /// <summary>
    /// Drink indices waiting to spawn; the head stays queued while its item is loading and is
    /// removed in the spawn callback.
    /// </summary>
    Queue<byte> pendingDrinks;

    /// <summary>
    /// True while an instantiate is in flight; SpawnNextDrink returns early so only one drink
    /// spawns at a time.
    /// </summary>
    bool bSpawningDrink;
    bool bMachineOn;

    /// <summary>
    /// Delivered items spawned on the server, kept so ServerClear can remove them.
    /// </summary>
    List<DynamicObject> spawnedItems;

    byte RPC_CLIENT_REQUEST_DRINK;

    protected override void Awake()
    {
        base.Awake();

        if (buttons != null)
        {
            foreach (var button in buttons)
            {
                button.SetOn(false, false, false);
            }
        }
    }
    
    protected override void OnDestroy()
    {
        base.OnDestroy();

        // Removing the destroy callbacks keeps items destroyed later from calling into this
        // destroyed robot.
        if (spawnedItems != null)
        {
            foreach (var spawnedItem in spawnedItems)
            {
                if (spawnedItem)
                {
                    spawnedItem.onDestroy.RemoveCallback(OnItemSpawnedDestroyed);
                }
            }
        }
    }

    protected override void RegisterRPCs(HawkNetworkObject networkObject)
    {
        base.RegisterRPCs(networkObject);

        RPC_CLIENT_REQUEST_DRINK = networkObject.RegisterRPC(ClientRequestDrink, RPCValidateMask.Server);
    }

    protected override void NetworkStart(HawkNetworkObject networkObject)
    {
        base.NetworkStart(networkObject);

        // deliver raises onServerItemSpawned only from its server-only ServerDeliverFood, so
        // spawnedItems fills only on the server.
        deliver.onServerItemSpawned += OnServerItemSpawned;
    }

    void OnServerItemSpawned(DynamicObject dynamicObject)
    {
        if (spawnedItems == null)
        {
            spawnedItems = new List<DynamicObject>();
        }
        spawnedItems.Add(dynamicObject);
        dynamicObject.onDestroy.AddCallback(OnItemSpawnedDestroyed);
    }

    void OnItemSpawnedDestroyed(HawkNetworkBehaviour networkBehaviour)
    {
        DynamicObject dynamicObject = networkBehaviour as DynamicObject;
        if (dynamicObject)
        {
            spawnedItems.Remove(dynamicObject);
        }
    }

    public void ServerRequestDrink(int index)
    {
        if (networkObject == null || !networkObject.IsServer())
        {
            return;
        }

        networkObject.SendRPC(RPC_CLIENT_REQUEST_DRINK, RPCRecievers.All, (byte)index);
    }

    public void ServerEnableMachine()
    {
        if (networkObject == null || !networkObject.IsServer())
        {
            return;
        }

        // Repeat calls return early, so the buttons are switched only on a real state change.
        if (bMachineOn)
        {
            return;
        }

        if (buttons != null)
        {
            foreach (var button in buttons)
            {
                button.SetOn(true, true, true);
            }
        }

        bMachineOn = true;
    }

    public void ServerDisableMachine()
    {
        if (networkObject == null || !networkObject.IsServer())
        {
            return;
        }

        if (!bMachineOn)
        {
            return;
        }

        if (buttons != null)
        {
            foreach (var button in buttons)
            {
                button.SetOn(false, true, true);
            }
        }

        bMachineOn = false;
    }

    public void ServerClear()
    {
        if (networkObject == null || !networkObject.IsServer())
        {
            return;
        }

        if (spawnedItems != null)
        {
            // Walks back to front, so if a destroy callback removes an entry during the loop,
            // entries not yet visited do not shift.
            for (int i = spawnedItems.Count - 1; i >= 0; i--)
            {
                if (spawnedItems[i])
                {
                    VanishComponent.VanishAndDestroy(spawnedItems[i].gameObject);
                }
            }
            spawnedItems.Clear();
        }

        System.Action<HawkNetworkBehaviour> onSpawned = delegate (HawkNetworkBehaviour x)
        {
            if (x)
            {
                // The duplicate is kept in this object's scene, and only then is this object
                // destroyed, so the replacement starts with an empty queue and no tracked items.
                SceneManager.MoveGameObjectToScene(x.gameObject, gameObject.scene);
                networkObject.Destroy();
            }
        };

        NetworkPrefab.DuplicateNetworkPrefab(this, onSpawned, transform.position, transform.rotation);
    }

    void RequestDrink_Internal(byte index)
    {
        if (pendingDrinks == null)
        {
            pendingDrinks = new Queue<byte>();
        }

        // If a spawn is already running the request just waits in the queue; with index 1 loading
        // and requests 2 and 0 arriving, the queue is [1,2,0], and finishing 1 starts 2, then 0.
        pendingDrinks.Enqueue(index);
        SpawnNextDrink();
    }

    void SpawnNextDrink()
    {
        if (bSpawningDrink)
        {
            return;
        }

        if (pendingDrinks.Count > 0)
        {
            byte nextDrink = pendingDrinks.Peek();
            if (foodItems != null && foodItems.Length > 0 && nextDrink < foodItems.Length)
            {
                bSpawningDrink = true;
                var food = foodItems[nextDrink];

                System.Action<HawkNetworkBehaviour> onInstantiated = delegate (HawkNetworkBehaviour x)
                {
                    bSpawningDrink = false;
                    if (x)
                    {
                        var drinkRobotFood = x as SpaceDinerJobDrinkRobotFood;
                        // The robot may be gone by the time the callback runs; in that case, or if
                        // the prefab lacks SpaceDinerJobDrinkRobotFood, the instance is released.
                        if (this && drinkRobotFood)
                        {
                            drinkRobotFood.transform.parent = this.transform;
                            drinkRobotFood.SetCurrentNode(food.startNode);
                            drinkRobotFood.SetRobot(this);
                        }
                        else
                        {
                            AddressablesHelper.DestroyRelease(x.gameObject);
                        }
                    }

                    // Dequeue happens only here, after the spawn finishes, and then the next
                    // queued drink starts.
                    pendingDrinks.Dequeue();
                    SpawnNextDrink();
                };

                HawkNetworkManager.DefaultInstance.InstantiateNonNetworkedPrefab(foodItems[nextDrink].foodItemPrefab, onInstantiated, food.startNode.transform.position, food.startNode.transform.rotation);
            }
            else
            {
                // An index with no drink is dropped too, so it does not block the queue.
                pendingDrinks.Dequeue();
                SpawnNextDrink();
            }
        }
    }

    private void ClientRequestDrink(HawkNetReader reader, HawkRPCInfo info)
    {
        byte index = reader.ReadByte();
        RequestDrink_Internal(index);    
    }
}
