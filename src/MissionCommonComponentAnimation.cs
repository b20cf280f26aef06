using UnityEngine;

/// <summary>
/// A mission's animation step: plays one Animator state, and tells whether it is still playing.
/// </summary>
public class MissionCommonComponentAnimation : MonoBehaviour
{
    [SerializeField] private Animator animator;
    [SerializeField] private string stateName;

    private void Awake()
    {
        if (!animator)
            animator = GetComponent<Animator>();
    }

    public void PlayState()
    {
        if (animator && !string.IsNullOrEmpty(stateName))
            animator.Play(stateName);
    }

    public bool IsAnimationPlaying()
    {
        if (!animator || string.IsNullOrEmpty(stateName))
            return false;

        var stateInfo = animator.GetCurrentAnimatorStateInfo(0);
        return stateInfo.shortNameHash == Animator.StringToHash(stateName) && stateInfo.normalizedTime < 1f;
    }
}
