using UnityEngine;

/// <summary>
/// Base of the reward assets; the ones a client grants itself also implement IRewardLocal.
/// </summary>
public abstract class RewardData : ScriptableObject
{
}
