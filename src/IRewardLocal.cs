/// <summary>
/// A reward that the client of the rewarded player grants itself.
/// </summary>
public interface IRewardLocal
{
    void RewardLocal(PlayerController playerController);
}
