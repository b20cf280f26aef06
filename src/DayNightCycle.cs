using System;
using UnityEngine;

/// <summary>
/// The clock of the world: the time of day runs from 0 to 24 hours over secondsPerDay, and each
/// wrap past midnight starts the next day. There is one in a scene that has a day, none otherwise.
/// </summary>
public class DayNightCycle : MonoBehaviour
{
    private static DayNightCycle instance;

    public static DayNightCycle Instance
    {
        get
        {
            if (!instance)
                instance = FindObjectOfType<DayNightCycle>();
            return instance;
        }
    }

    /// <summary>
    /// Called with the number of the day that has just started.
    /// </summary>
    public event Action<int> onNextDay;

    [SerializeField] private float secondsPerDay = 1200f;
    [SerializeField, DayNightCycleTime] private float timeOfDay = 8f;
    [SerializeField] private int day;

    private void Awake()
    {
        if (!instance)
            instance = this;
    }

    private void OnDestroy()
    {
        if (instance == this)
            instance = null;
    }

    private void Update()
    {
        if (secondsPerDay <= 0f)
            return;

        timeOfDay += Time.deltaTime * 24f / secondsPerDay;
        while (timeOfDay >= 24f)
        {
            timeOfDay -= 24f;
            day++;
            onNextDay?.Invoke(day);
        }
    }

    /// <summary>
    /// Whether the time of day lies in [fromTime, toTime]; a window whose end is before its start
    /// runs over midnight (22 to 4 holds 23:00 and 03:00).
    /// </summary>
    public bool IsBetweenTwoTime(float fromTime, float toTime)
    {
        if (fromTime <= toTime)
            return timeOfDay >= fromTime && timeOfDay <= toTime;
        return timeOfDay >= fromTime || timeOfDay <= toTime;
    }
}
