/*
 * Keeps the starting alien object shown until both the ball test has completed and the alien
 * cutscene requirement is met. Check re-evaluates this when the test raises onCompleted or when
 * the requirement's variable changes. The variable callback is registered only while the component
 * is enabled.
 */
using UnityEngine;

public class AlienSecretIQTest_BallsHideStartAlien : MonoBehaviour
{
    [SerializeField]
    MissionCommonComponentRequirement alienCutsceneCompletedRequirement;
    [SerializeField]
    AlienSecretIQTest_Balls endBallTest;
    [SerializeField]
    GameObject startAlienGO;

    // Start is called before the first frame update
    void Start()
    {
        endBallTest.onCompleted += OnBallTestCompleted;
    }

    void OnBallTestCompleted(AlienSecretIQTest_Balls balls)
    {
        Check();
    }

    void OnEnable()
    {
        alienCutsceneCompletedRequirement.SetupVariableChangeCallback(OnAlienCutsceneVariableChanged, true) ;
    }

    void OnDisable()
    {
        alienCutsceneCompletedRequirement.UnsetupVariableChangeCallback(OnAlienCutsceneVariableChanged);
    }

    void OnAlienCutsceneVariableChanged(WorldMissionCommon mission, string variableGUIDStr, int variableValue)
    {
        Check();
    }

    void Check()
    {
        startAlienGO.SetActive(!endBallTest.IsCompleted() || !alienCutsceneCompletedRequirement.IsRequirementsMet());
    }
}
