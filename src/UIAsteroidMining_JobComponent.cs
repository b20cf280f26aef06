/*
 * Queues mined-ore results and shows them one at a time on a pool of child ore displays. Awake
 * gathers every child display, force-hides it and hooks two events: raising onForceHide puts a
 * display back in the free queue, and onDisplayIn reaches OnDisplayIn. Each frame, Update moves
 * the next pending result onto a free display and raises a gate flag. That flag stays up until the
 * display reports its intro, which calls Hide(5f) on it and passes the result and player to the
 * callback given to ShowJobMiner.
 */
using FMODUnity;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

internal class UIAsteroidMining_JobComponent : UIElement
{
	internal delegate void OnAsteroidMinerJobUIAnimationFin(AsteroidJobDataSuccessOre mineJobDataSuccessOre, PlayerController playerController);

	private Queue<UIAsteroidMining_OreDisplay> avaliableDisplays = new Queue<UIAsteroidMining_OreDisplay>();

	private Queue<AsteroidJobDataSuccessOre> pendingData = new Queue<AsteroidJobDataSuccessOre>();

	private OnAsteroidMinerJobUIAnimationFin onMinerJobUIAnimationFin;

	private UIAsteroidMining_OreDisplay[] allDisplays;

	private bool bAwaitingDisplayIn;

	private PlayerController playerController;

	protected override void Awake()
	{
		base.Awake();
		allDisplays = base.GetComponentsInChildren<UIAsteroidMining_OreDisplay>(includeInactive: true);
		foreach (UIAsteroidMining_OreDisplay oreDisplay in allDisplays)
		{
			UIAsteroidMining_OreDisplay localDisplay = oreDisplay;
			oreDisplay.onForceHide += delegate
			{
				// The Unity null check skips destroyed displays, and Contains stops a display
				// entering the free queue twice if it raises the event again.
				if (localDisplay && !avaliableDisplays.Contains(localDisplay))
				{
					avaliableDisplays.Enqueue(localDisplay);
				}
			};
			oreDisplay.ForceHide();
			oreDisplay.onDisplayIn += OnDisplayIn;
		}
	}

	private void Update()
	{
		if (!bAwaitingDisplayIn)
		{
			DisplayNextData();
		}
	}

	public void EnqueueDisplay(AsteroidJobDataSuccessOre successOre)
	{
		pendingData.Enqueue(successOre);
	}

	public void ShowJobMiner(PlayerController playerController, OnAsteroidMinerJobUIAnimationFin onMinerJobUIAnimationFin)
	{
		this.playerController = playerController;
		this.onMinerJobUIAnimationFin = onMinerJobUIAnimationFin;
		Show();
	}

	public void HideJobMiner()
	{
		// Dropping the callback means intros that finish after hiding report to no one.
		onMinerJobUIAnimationFin = null;
		Hide();
	}

	private void DisplayNextData()
	{
		// Only one display may be mid-intro at a time, and results wait in order until a display
		// is free.
		if (bAwaitingDisplayIn || pendingData.Count == 0 || avaliableDisplays.Count == 0)
		{
			return;
		}
		UIAsteroidMining_OreDisplay oreDisplay = avaliableDisplays.Dequeue();
		// If the display was destroyed, it is discarded without taking any result, so the result
		// stays queued for a later frame.
		if (oreDisplay)
		{
			AsteroidJobDataSuccessOre successData = pendingData.Dequeue();
			((Component)oreDisplay).transform.SetAsLastSibling();
			oreDisplay.Show(successData);
			bAwaitingDisplayIn = true;
		}
	}

	private void OnDisplayIn(UIAsteroidMining_OreDisplay display)
	{
		// Clearing the gate lets the next Update start the next queued result.
		bAwaitingDisplayIn = false;
		display.Hide(5f);
		onMinerJobUIAnimationFin?.Invoke(display.GetMineJobDataSuccessOre(), playerController);
	}

	public void ClearPending()
	{
		// Drops results not yet shown and force-hides every display, so the gate can be cleared
		// here without a display still mid-intro.
		pendingData.Clear();
		if (allDisplays != null)
		{
			foreach (UIAsteroidMining_OreDisplay oreDisplay in allDisplays)
			{
				if (oreDisplay)
				{
					oreDisplay.ForceHide();
				}
			}
		}
		bAwaitingDisplayIn = false;
	}
}
