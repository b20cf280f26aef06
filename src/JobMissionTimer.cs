using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The clock of a job, on the job's object. While it runs on the server it counts timerSeconds
/// down; at zero every player on the job finishes it, with success when every
/// onTimerFinishedShouldJobSuccess callback says so for that player (and when there is none).
/// </summary>
public class JobMissionTimer : MonoBehaviour
{
    public event Func<PlayerController, bool> onTimerFinishedShouldJobSuccess;

    [SerializeField] private ulong timerSeconds = 300;

    private JobMission jobMission;
    private bool bRunning;
    private float secondsLeft;

    private void Awake()
    {
        jobMission = GetComponent<JobMission>();
        secondsLeft = timerSeconds;
    }

    public void SetTimerInSeconds(ulong seconds)
    {
        timerSeconds = seconds;
    }

    /// <summary>
    /// Starts or pauses the count; bResetTimer starts it again from timerSeconds.
    /// </summary>
    public void ServerSetRunning(bool bRunning, bool bResetTimer)
    {
        if (!jobMission || jobMission.networkObject == null || !jobMission.networkObject.IsServer())
            return;

        if (bResetTimer)
            secondsLeft = timerSeconds;
        this.bRunning = bRunning;
    }

    private void Update()
    {
        if (!bRunning)
            return;

        secondsLeft -= Time.deltaTime;
        if (secondsLeft > 0f)
            return;

        bRunning = false;
        secondsLeft = 0f;
        foreach (var controller in new List<PlayerController>(jobMission.GetControllersOnJob()))
        {
            bool bSuccess = ShouldJobSuccess(controller);
            jobMission.ServerPlayerFinishedJob(controller, bSuccess, "time is up");
        }
    }

    private bool ShouldJobSuccess(PlayerController controller)
    {
        if (onTimerFinishedShouldJobSuccess == null)
            return true;

        foreach (Func<PlayerController, bool> callback in onTimerFinishedShouldJobSuccess.GetInvocationList())
        {
            if (!callback(controller))
                return false;
        }
        return true;
    }
}
