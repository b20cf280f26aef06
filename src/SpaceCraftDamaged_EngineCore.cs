/*
 * Makes the engine core give off visible discharges at random intervals. On the server,
 * DischargeSimulate waits a random time between dischargeMinSeconds and dischargeMaxSeconds, then
 * broadcasts a discharge RPC carrying a scale taken from the rigidbody's speed. Each receiver
 * plays a pooled particle effect at the core, parents it there and destroys it after its longest
 * duration.
 */
using System;
using System.Collections;
using FMODUnity;
using HawkNetworking;
using UnityEngine;

public class SpaceCraftDamaged_EngineCore : HawkNetworkSubBehaviour
{
    [SerializeField] private float dischargeMinSeconds = 5.0f;
    [SerializeField] private float dischargeMaxSeconds = 15.0f;
    [SerializeField] private BaseParticle engineCoreFXPrefab;

    private byte RPC_CLIENT_DISCHARGE;


    public override void RegisterRPCs(HawkNetworkObject networkObject)
    {
        base.RegisterRPCs(networkObject);

        this.RPC_CLIENT_DISCHARGE = networkObject.RegisterRPC(this.ClientDischarge, RPCValidateMask.Server);
    }

    public override void NetworkStart(HawkNetworkObject networkObject)
    {
        base.NetworkStart(networkObject);

        if (networkObject.IsServer())
            StartCoroutine(this.DischargeSimulate());
    }

    private IEnumerator DischargeSimulate()
    {
        float time = Time.time;

        // This is the float overload of Random.Range, so with the defaults each wait falls
        // somewhere from 5 to 15 seconds. A new wait is drawn after each discharge.
        float nextTime = UnityEngine.Random.Range(this.dischargeMinSeconds, this.dischargeMaxSeconds);

        Rigidbody rigidbody = base.GetComponent<Rigidbody>();

        while (true)
        {
            yield return null;

            if (Time.time - time >= nextTime)
            {
                time = Time.time;
                nextTime = UnityEngine.Random.Range(this.dischargeMinSeconds, this.dischargeMaxSeconds);

                if (rigidbody)
                    this.networkObject.SendRPC(this.RPC_CLIENT_DISCHARGE, RPCRecievers.All, rigidbody.velocity.magnitude * 0.1f);
            }
        }
    }

    private void ClientDischarge(HawkNetReader reader, HawkRPCInfo info)
    {
        if (this.engineCoreFXPrefab)
        {
            float scale = reader.ReadSingle();

            // Scales below 1 are raised to 1, so a slow core (speed 4 sends 0.4) still shows a
            // full-size effect.
            scale = Mathf.Max(scale, 1.0f);

            BaseParticle explode = UnitySingleton<ParticleManager>.Instance.Pop(this.engineCoreFXPrefab);
            if (explode)
            {
                explode.transform.rotation = base.transform.rotation;
                explode.transform.position = base.transform.position;
                explode.transform.localScale = Vector3.one * scale;
                // The effect is parented after placement so it follows the core as it moves.
                explode.transform.parent = transform;
                explode.Play();

                // The extra second gives the effect time to finish before its object is destroyed.
                Destroy(explode.gameObject, explode.GetLongestDuration() + 1.0f);
            }
        }
    }
}
