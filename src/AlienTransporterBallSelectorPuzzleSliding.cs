/*
 * Finishes a sliding ball puzzle once every slide reports its ball in the correct spot. Each
 * finished slide triggers a full check, after which all balls are locked and onCompleted fires. It
 * also narrows the base rules: no new ball assignment while any hand owns a ball or any slide is
 * snapping back, and no selection highlight while any ball is being grabbed.
 */
using System;
using UnityEngine;

public class AlienTransporterBallSelectorPuzzleSliding : AlienTransporterBallSelectorPuzzle
{
    [SerializeField] 
    protected AlienTransporterBallPuzzleSlideToPreviousNode[] ballPuzzleSlides;

    public event Action<AlienTransporterBallSelectorPuzzleSliding> onCompleted;
    public override void NetworkStart(HawkNetworking.HawkNetworkObject networkObject)
    {
        base.NetworkStart(networkObject);
        if (ballPuzzleSlides != null)
        {
            foreach (var puzzleSlide in ballPuzzleSlides)
            {
                puzzleSlide.onFinishedSlidingToPlace += OnFinishedBallSliding;
            }
        }
    }

    /// <summary>
    /// Called after any slide finishes; a single slide out of place stops the whole check.
    /// </summary>
    void OnFinishedBallSliding(AlienTransporterBallPuzzle puzzle)
    {
        foreach (var puzzleSlide in ballPuzzleSlides)
        {
            if (!puzzleSlide.IsBallInCorrectSpot())
            {
                return;
            }
        }

        foreach (AlienTransporterBallPuzzleSlideToPreviousNode puzzleSlide in ballPuzzleSlides)
        {
            AlienTransporterBallPuzzle ballPuzzle = puzzleSlide.GetBallPuzzle();
            if(!ballPuzzle)
                continue;
            ballPuzzle.ServerSetBallLocked(true);
        }
        
        onCompleted?.Invoke(this);
    }

    protected override bool IsAllowedToGrabBall()
    {
        if (HasCharactersGrabbingBall())
        {
            return false;
        }
        foreach (var puzzleSlide in ballPuzzleSlides)
        {
            if (puzzleSlide.IsSnappingBackToPlace())
            {
                return false;
            }
        }
        
         return true;
    }

    /// <summary>
    /// A grab on any ball suppresses selection for every local player in the area.
    /// </summary>
    protected override bool IsAllowedtoSelectBall()
    {
        foreach (AlienTransporterBallPuzzle alienTransporterBallPuzzle in ballPuzzles)
        {
            if(alienTransporterBallPuzzle.HasPlayersGrabbing())
                return false;
        }
        return true;
    }
}
