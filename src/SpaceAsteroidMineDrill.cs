/*
 * Plays a networked drill animation. Any Set or Toggle call reaches ServerPlay, which acts only on
 * the server while the animation is idle. It broadcasts an RPC so every peer plays the clip. An
 * animation event then shakes the cameras of players found by the radius component.
 */
using FMODUnity;
using HawkNetworking;
using UnityEngine;

class SpaceAsteroidMineDrill : HawkNetworkBehaviour, IWobblySetBool
{
	private byte RPC_CLIENT_PLAY;

	[SerializeField] private Animation animation;
	[SerializeField] private AnimationClip clip;
	[SerializeField] private PlayerControllersRadius controllersRadius;
	[SerializeField] private CameraShakeSettings shakeSettings;


	private Coroutine rumbleUpdateCoroutine;

	protected override void RegisterRPCs(HawkNetworkObject networkObject)
	{
		base.RegisterRPCs(networkObject);

		// The RPC is registered as valid only when sent by the server.
		RPC_CLIENT_PLAY = networkObject.RegisterRPC(ClientPlay, RPCValidateMask.Server);
	}

	public void ServerPlay()
	{
		if (networkObject == null || !networkObject.IsServer())
			return;

		// A missing animation or one already playing blocks a restart mid-play.
		if (animation == false || animation.isPlaying == true)
			return;

		if (rumbleUpdateCoroutine != null)
			return;

		networkObject.SendRPC(RPC_CLIENT_PLAY, RPCRecievers.All);
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
	}

	/// <summary>
	/// Invoked by name from the animation clip and run locally on each peer; only controllers
	/// returned by the radius component shake.
	/// </summary>
	private void AnimationEvent_TriggerShake()
	{
		if(controllersRadius)
		{
			PlayerController[] playerControllers = controllersRadius.GetPlayerControllers();

			foreach (PlayerController playerController in playerControllers)
			{
				playerController.ShakeCamera(shakeSettings);
			}
		}
	}

	private void ClientPlay(HawkNetReader reader, HawkRPCInfo info)
	{
		if (animation && clip)
			animation.Play(clip.name);
	}

	/// <summary>
	/// The value is ignored, so both true and false start the drill.
	/// </summary>
	public void Set(bool bValue)
	{
		ServerPlay();
	}

	public void Toggle()
	{
		ServerPlay();
	}
}
