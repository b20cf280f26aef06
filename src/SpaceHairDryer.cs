/*
 * Plays a clip when a player enters the interaction. On the server, it keeps the interaction
 * locked until the clip stops, then unlocks it and evacuates everyone inside.
 */
using HawkNetworking;
using UnityEngine;

internal class SpaceHairDryer : HawkNetworkBehaviour
{
	[SerializeField]
	private ActionEnterExitInteract actionEnter;

	[SerializeField]
	private Animation animation;

	[SerializeField]
	private AnimationClip clip;

	protected override void RegisterRPCs(HawkNetworkObject networkObject)
	{
		base.RegisterRPCs(networkObject);
	}

	protected override void NetworkStart(HawkNetworkObject networkObject)
	{
		base.NetworkStart(networkObject);
		actionEnter.onPlayerEntered += OnPlayerEntered;
	}

	private void OnPlayerEntered(PlayerController controller)
	{
		if (animation && clip)
		{
			animation.Play(clip.name);
		}
		if (networkObject.IsServer())
		{
			// Only the server locks; the coroutine started next undoes the lock.
			actionEnter.SetLocked(locked: true);
			StartCoroutine(UnlockActionInteract());
		}
	}

	private System.Collections.IEnumerator UnlockActionInteract()
	{
		// Waits one frame before polling isPlaying.
		yield return null;
		yield return new WaitUntil(() => !animation.isPlaying);
		actionEnter.SetLocked(locked: false);
		actionEnter.EvacuateAll(false);
	}
}
