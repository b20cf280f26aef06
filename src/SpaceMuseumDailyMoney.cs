/*
 * Lets a player collect a money reward from the space museum once per in-game day. It reads
 * readiness from the scene's SpaceMuseumDailyMoneyPersist and mirrors it onto the dialog's
 * interactability and a set of shown objects through that object's change event. Collecting marks
 * the money received on the requesting client, then asks the server by RPC to spawn the reward at
 * the spawn point.
 */
using HawkNetworking;
using UnityEngine;

public class SpaceMuseumDailyMoney : HawkNetworkSubBehaviour
{
    protected byte RPC_SERVER_REQUEST_MONEY;

    [SerializeField]
    Transform moneySpawnTransform;
    [SerializeField]
    int minMoneyValue = 10;
    [SerializeField]
    int maxMoneyValue = 100;
    [SerializeField]
    MissionCommonComponentActionInteractMissionDialog dialog;
    [SerializeField]
    GameObject[] showWhenMoneyIsReady;
    SpaceMuseumDailyMoneyPersist persist;

    public override void RegisterRPCs(HawkNetworkObject networkObject)
    {
        base.RegisterRPCs(networkObject);

        RPC_SERVER_REQUEST_MONEY = networkObject.RegisterRPC(ServerRequestMoney);
    }
    public override void NetworkStart(HawkNetworkObject networkObject)
    {
        base.NetworkStart(networkObject);

        // The persist object is looked up once here, and the subscription is removed in OnDestroy.
        persist = FindObjectOfType<SpaceMuseumDailyMoneyPersist>();
        if (persist)
        {
            dialog.SetInteractable(persist.IsMoneyReady());
            persist.onMoneyReadyChanged += OnMoneyReadyChanged;
        }
    }

    void OnMoneyReadyChanged(bool bMoneyReady)
    {
        if (dialog)
            dialog.SetInteractable(bMoneyReady);

        if (showWhenMoneyIsReady != null)
        {
            foreach (GameObject shownObject in showWhenMoneyIsReady)
            {
                if (shownObject)
                    shownObject.SetActive(bMoneyReady);
            }
        }
    }

    void OnDestroy()
    {
        if (persist)
            persist.onMoneyReadyChanged -= OnMoneyReadyChanged;
    }

    public void ClientRequestMoneyBag()
    {
        if (networkObject == null) return;

        // Looks the persist object up again rather than using the cached field, so this works even
        // if NetworkStart found none.
        SpaceMuseumDailyMoneyPersist persist = FindObjectOfType<SpaceMuseumDailyMoneyPersist>();
        if (persist && persist.IsMoneyReady())
        {
            if (dialog)
                dialog.SetInteractable(false);

            // Marking happens locally before the RPC, so readiness is tracked by this client's
            // persist object, not the server's.
            persist.MarkMoneyRecieved();

            networkObject.SendRPC(RPC_SERVER_REQUEST_MONEY, RPCRecievers.Server);
        }
    }
    void ServerRequestMoney(HawkNetReader reader, HawkRPCInfo info)
    {
        if (moneySpawnTransform)
        {
            // Random.Range with ints excludes the upper bound, so the defaults give 10 to 99.
            int moneyValue = UnityEngine.Random.Range(minMoneyValue, maxMoneyValue);
            UnitySingleton<RewardManager>.Instance.ServerReward(null, RewardType.Money, moneyValue, moneySpawnTransform.position);
        }
    }
}
