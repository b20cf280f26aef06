using UnityEngine;

/// <summary>
/// A player's work: their money, and the job they are on.
/// </summary>
public class PlayerControllerEmployment : MonoBehaviour
{
    [SerializeField]
    private int money;

    public int GetLocalMoney()
    {
        return money;
    }

    /// <summary>
    /// Adds amount (negative to pay).
    /// </summary>
    public void UpdateMoney(int amount)
    {
        money += amount;
    }

    /// <summary>
    /// The job that has this player among its controllers, if any.
    /// </summary>
    public JobMission GetActiveJob()
    {
        PlayerController playerController = GetComponent<PlayerController>();
        foreach (JobMission job in FindObjectsOfType<JobMission>())
        {
            if (job.GetControllersOnJob().Contains(playerController))
            {
                return job;
            }
        }

        return null;
    }

    public bool IsAlreadyOnAJob()
    {
        return GetActiveJob();
    }
}
