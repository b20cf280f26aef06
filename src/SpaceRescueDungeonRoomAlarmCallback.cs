/*
 * Toggles two sets of objects to match the alarm state, skipping calls that repeat the current
 * state.
 */
using UnityEngine;

public class SpaceRescueDungeonRoomAlarmCallback : MonoBehaviour
{
	[SerializeField] GameObject[] showWhenAlarmIsOn;
	[SerializeField] GameObject[] showWhenAlarmIsOff;

	bool bAlarmOn;
	/// <summary>
	/// Until the first call neither state counts as current, so the first AlarmOn or AlarmOff
	/// always applies its objects, even though bAlarmOn starts false.
	/// </summary>
	bool bInitalSet;
	
	internal void AlarmOn()
	{
		if (bInitalSet && bAlarmOn)
			return;

		bInitalSet = true;
		
		bAlarmOn = true;
		
		OnAlarmOn();
	}

	void OnAlarmOn()
	{
		foreach (var index in showWhenAlarmIsOn)
		{
			if (index)
			{
				index.SetActive(true);
			}
		}
		
		foreach (var index in showWhenAlarmIsOff)
		{
			if (index)
			{
				index.SetActive(false);
			}
		}
	}

	internal void AlarmOff()
	{
		if (bInitalSet && !bAlarmOn)
			return;

		bInitalSet = true;
		
		bAlarmOn = false;
		
		OnAlarmOff();
	}

	void OnAlarmOff()
	{
		foreach (var index in showWhenAlarmIsOn)
		{
			if (index)
			{
				index.SetActive(false);
			}
		}
		
		foreach (var index in showWhenAlarmIsOff)
		{
			if (index)
			{
				index.SetActive(true);
			}
		}
	}
}
