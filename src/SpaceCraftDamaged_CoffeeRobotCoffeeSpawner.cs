/*
 * Spawns one random dynamic object at spawnTransform when a chosen dialog line plays on any listed
 * interact or cutscene. NetworkStart hooks each entry's onDialogIndexPlayed, and a matching index
 * sends the spawn RPC to the server and owner. ServerSpawn then picks a prefab and hands it to
 * limitSpawner. The RPC id set in RegisterRPCs is read only when a dialog event fires.
 */
using HawkNetworking;
using UnityEngine;
using UnityEngine.AddressableAssets;

internal class SpaceCraftDamaged_CoffeeRobotCoffeeSpawner : HawkNetworkSubBehaviour
{
    [SerializeField] private DynamicObjectLimitSpawner limitSpawner;
    [SerializeField] private AssetReference[] dynamicObjectPrefabs;
    [SerializeField] private Transform spawnTransform;
    [SerializeField] private SpaceCraftDamaged_CoffeeRobotCoffeeSpawner_Interact[] actionInteracts;
    [SerializeField] private SpaceCraftDamaged_CoffeeRobotCoffeeSpawner_Cutscene[] cutscenes;

    private byte RPC_SERVER_SPAWN;




    public override void RegisterRPCs(HawkNetworkObject networkObject)
    {
        base.RegisterRPCs(networkObject);

        this.RPC_SERVER_SPAWN = networkObject.RegisterRPC(this.ServerSpawn);
    }

    public override void NetworkStart(HawkNetworkObject networkObject)
    {
        base.NetworkStart(networkObject);

        if (this.actionInteracts != null)
        {
            foreach (var i in this.actionInteracts)
            {
                // Each handler captures its own entry, so it compares against that entry's
                // spawnOnDialogIndex and ignores every other dialog index.
                SpaceCraftDamaged_CoffeeRobotCoffeeSpawner_Interact cached = i;
                cached.interact.onDialogIndexPlayed += (index, controllers) =>
                {
                    if (index != cached.spawnOnDialogIndex)
                        return;

                    // The cast to object makes this a plain reference test, bypassing any
                    // overloaded == on the type.
                    if ((object)networkObject != null)
                        networkObject.SendRPC(this.RPC_SERVER_SPAWN, RPCRecievers.Server | RPCRecievers.Owner);
                };
            }
        }

        if (this.cutscenes != null)
        {
            foreach (var c in this.cutscenes)
            {
                SpaceCraftDamaged_CoffeeRobotCoffeeSpawner_Cutscene cached = c;
                cached.cutscene.onDialogIndexPlayed += (index, controllers) =>
                {
                    if (index != cached.spawnOnDialogIndex)
                        return;

                    if ((object)networkObject != null)
                        networkObject.SendRPC(this.RPC_SERVER_SPAWN, RPCRecievers.Server | RPCRecievers.Owner);
                };
            }
        }
    }

    private void ServerSpawn(HawkNetReader reader, HawkRPCInfo info)
    {
        // With no prefabs, Random.Range(0, 0) would return 0 and the index below would be out of
        // range, so nothing spawns.
        if (this.dynamicObjectPrefabs == null || this.dynamicObjectPrefabs.Length == 0)
            return;

        if (!this.spawnTransform)
            return;

        // The int overload excludes the upper bound, so with 3 prefabs rand is 0, 1 or 2. If
        // limitSpawner is unset, a pick is made but nothing spawns.
        int rand = UnityEngine.Random.Range(0, this.dynamicObjectPrefabs.Length);
        if (this.limitSpawner)
            this.limitSpawner.ServerSpawn(this.dynamicObjectPrefabs[rand], null, this.spawnTransform.position, this.spawnTransform.rotation, null, true, false, false, true);
    }
}
