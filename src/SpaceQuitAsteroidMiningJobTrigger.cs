/*
 * When a collider enters this trigger, walks from it to a player character, its controller and
 * employment controller, and quits that player's active job only if it is an asteroid mining
 * mission; other jobs and non-player colliders are ignored.
 */
using UnityEngine;

public class SpaceQuitAsteroidMiningJobTrigger : MonoBehaviour
{
    private void OnTriggerEnter(Collider other)
    {
        var playerCharacter = other.GetComponentInParent<PlayerCharacter>();
        if (playerCharacter)
        {
            var playerController = playerCharacter.GetPlayerController();
            if (playerController)
            {
                var employmentController = playerController.GetPlayerControllerEmployment();
                if (employmentController && employmentController.IsAlreadyOnAJob())
                {
                    var job = employmentController.GetActiveJob();
                    if (job is AsteroidMiningJobMission)
                    {
                        job.QuitJob(playerController);
                    }
                }
            }
        }
    }
}
