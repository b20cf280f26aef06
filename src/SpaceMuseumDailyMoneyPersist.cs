/*
 * Holds the daily money state: ready at load, cleared when collected, and set again when the
 * day-night cycle reports the next day. Every change toggles the shown objects and raises
 * onMoneyReadyChanged.
 */
using System;
using UnityEngine;

public class SpaceMuseumDailyMoneyPersist : MonoBehaviour
{
    [SerializeField]
    GameObject[] showWhenAvaliable;

    DayNightCycle dayNightCycle;
    bool bMoneyReady;

    public event Action<bool> onMoneyReadyChanged;

    private void Awake()
    {
        // The cycle is cached here so OnEnable and OnDisable can subscribe and unsubscribe; if it
        // is missing, readiness never resets after collection.
        dayNightCycle = DayNightCycle.Instance;

        // Starts ready each time the object awakes, and no event is raised for this initial state.
        bMoneyReady = true;

        if(showWhenAvaliable != null)
        {
            foreach (GameObject shownObject in showWhenAvaliable)
            {
                if (shownObject)
                    shownObject.SetActive(true);
            }
        }
    }
    private void OnEnable()
    {
        if (dayNightCycle)
            dayNightCycle.onNextDay += OnNextDay;
    }
    private void OnDisable()
    {
        if (dayNightCycle)
            dayNightCycle.onNextDay -= OnNextDay;
    }
    private void OnDestroy()
    {
        // Clears every subscriber, so listeners that outlive this object need not unsubscribe.
        onMoneyReadyChanged = null;
    }

    void OnNextDay(int dayNum)
    {
        // Only a collected (not ready) state changes on a new day; otherwise no event fires.
        if (bMoneyReady)
            return;
        bMoneyReady = true;

        if (showWhenAvaliable != null)
        {
            foreach (GameObject shownObject in showWhenAvaliable)
            {
                if (shownObject)
                    shownObject.SetActive(true);
            }
        }

        onMoneyReadyChanged?.Invoke(bMoneyReady);
    }

    internal void MarkMoneyRecieved()
    {
        // Calls while already collected do nothing, so the event fires once per collection.
        if (!bMoneyReady)
            return;
        bMoneyReady = false;

        if (showWhenAvaliable != null)
        {
            foreach (GameObject shownObject in showWhenAvaliable)
            {
                if (shownObject)
                    shownObject.SetActive(false);
            }
        }

        onMoneyReadyChanged?.Invoke(bMoneyReady);
    }
    internal bool IsMoneyReady()
    {
        return bMoneyReady;
    }
}
