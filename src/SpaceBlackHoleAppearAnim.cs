/*
 * Plays an appear clip when the first player enters a character trigger and a disappear clip when
 * the last player leaves. Both clips are queued on the same Animation component, so each waits
 * behind whatever is already playing.
 */
using HawkNetworking;
using UnityEngine;

internal class SpaceBlackHoleAppearAnim : HawkNetworkSubBehaviour
{
    [SerializeField]
    private Animation animation;

    [SerializeField]
    private AnimationClip appearClip;

    [SerializeField]
    private AnimationClip disappearClip;

    [SerializeField]
    private WobblyPlayerCharacterTrigger characterTrigger;

    public override void NetworkStart(HawkNetworkObject networkObject)
    {
        base.NetworkStart(networkObject);
        characterTrigger.onFirstPlayerEnter += new WobblyPlayerCharacterTrigger.WobblyPlayerCharacterTriggerCallback(OnFirstPlayerEnter);
        characterTrigger.onLastPlayerExit += new WobblyPlayerCharacterTrigger.WobblyPlayerCharacterTriggerCallback(OnLastPlayerExit);
    }

    private void OnFirstPlayerEnter(PlayerCharacter playerCharacter)
    {
        if (animation && appearClip)
        {
            // PlayQueued lets the current clip finish first, so a quick enter then exit still
            // shows the whole appear before the disappear starts.
            animation.PlayQueued(appearClip.name);
        }
    }

    private void OnLastPlayerExit(PlayerCharacter playerCharacter)
    {
        if (animation && disappearClip)
        {
            animation.PlayQueued(disappearClip.name);
        }
    }
}
