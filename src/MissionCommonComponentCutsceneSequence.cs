using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A mission cutscene that also plays an animated sequence (a legacy Animation clip) and lasts
/// until both the clip and the dialog are over.
/// </summary>
public class MissionCommonComponentCutsceneSequence : MissionCommonComponentCutscene
{
    [SerializeField] private Animation animation;
    [SerializeField] private AnimationClip sequenceClip;

    protected override IEnumerator PlaySequence(List<PlayerController> controllers)
    {
        bool bPlaying = animation && sequenceClip && animation.Play(sequenceClip.name);

        yield return base.PlaySequence(controllers);

        while (bPlaying && animation && animation.IsPlaying(sequenceClip.name))
            yield return null;
    }
}
