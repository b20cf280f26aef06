using System;
using HawkNetworking;

/// <summary>
/// The asteroid defence job. Each one tells, on every peer, when it starts on the network and when
/// it goes, so that the asteroid showers can hold off while one runs.
/// </summary>
public class AsteroidDefenceJobMission : JobMission
{
    public static event Action<AsteroidDefenceJobMission> onAsteroidDefenceJobSpawned;
    public static event Action<AsteroidDefenceJobMission> onAsteroidDefenceJobDestroyed;

    private bool bSpawned;

    protected override void NetworkStart(HawkNetworkObject networkObject)
    {
        base.NetworkStart(networkObject);

        bSpawned = true;
        onAsteroidDefenceJobSpawned?.Invoke(this);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        // Only a job that was told of as spawned is told of as destroyed.
        if (bSpawned)
        {
            bSpawned = false;
            onAsteroidDefenceJobDestroyed?.Invoke(this);
        }
    }
}
