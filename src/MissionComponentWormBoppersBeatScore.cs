/*
 * Completes a mission step when the worm boppers arcade reports a score of at least beatScore and
 * the requirements hold. It listens to the static onScoreUpdated event only while enabled.
 */
using UnityEngine;

public class MissionComponentWormBoppersBeatScore : MonoBehaviour
{
    [SerializeField] private MissionCommonComponentRequirements requirements;
    [SerializeField] private int beatScore;
    
    [SerializeField] private MissionCommonVarSetter[] completedVarSetters;
    
    private void OnEnable()
    {
        WormBoppersArcade.onScoreUpdated += OnWormBoppersScoreUpdated;
    }
    
    private void OnDisable()
    {
        WormBoppersArcade.onScoreUpdated -= OnWormBoppersScoreUpdated;
    }

    private void OnWormBoppersScoreUpdated(WormBoppersArcade arcade, int score)
    {
        // An equal score counts, and the setters run again on every later qualifying update.
        if (score >= beatScore && requirements.IsRequirementsMet())
        {
            foreach (MissionCommonVarSetter varSetter in completedVarSetters)
            {
                varSetter.Apply(true);
            }
        }
    }
}
