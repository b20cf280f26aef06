using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;

/// <summary>
/// Pays rewards on the server. Money for a player goes into that player's money
/// (PlayerControllerEmployment); money for nobody is dropped in the world at the position given
/// (as moneyDropPrefab when one is set). Every payment is counted here too.
/// </summary>
public class RewardManager : UnitySingleton<RewardManager>
{
    [SerializeField] private AssetReference moneyDropPrefab;

    private Dictionary<PlayerController, int> moneyRewarded = new Dictionary<PlayerController, int>();
    private int moneyDropped;

    public void ServerReward(PlayerController playerController, RewardType rewardType, int amount)
    {
        var playerCharacter = playerController ? playerController.GetPlayerCharacter() : null;
        ServerReward(playerController, rewardType, amount, playerCharacter ? playerCharacter.GetPlayerPosition() : transform.position);
    }

    /// <summary>
    /// Nothing is paid for an amount of 0 or less.
    /// </summary>
    public void ServerReward(PlayerController playerController, RewardType rewardType, int amount, Vector3 position)
    {
        if (amount <= 0 || rewardType != RewardType.Money)
            return;

        if (playerController)
        {
            var employment = playerController.GetPlayerControllerEmployment();
            if (employment)
                employment.UpdateMoney(amount);

            moneyRewarded.TryGetValue(playerController, out int total);
            moneyRewarded[playerController] = total + amount;
            Debug.Log($"Reward: {amount} money to {playerController.name}");
        }
        else
        {
            moneyDropped += amount;
            if (moneyDropPrefab != null && moneyDropPrefab.RuntimeKeyIsValid())
                Addressables.InstantiateAsync(moneyDropPrefab.RuntimeKey, position, Quaternion.identity);
            Debug.Log($"Reward: {amount} money dropped at {position}");
        }
    }
}
