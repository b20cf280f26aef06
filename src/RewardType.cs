/// <summary>
/// What a reward from RewardManager pays.
/// </summary>
public enum RewardType
{
    Money
}
