/*
 * Serializable data for one group of thrusters. Its particles turn on when the given normalised
 * direction lies within about 53 degrees of `pointVector`'s forward (a dot product above 0.6).
 * Particles are switched only when that state changes, and `Stop` forces them off.
 */
using System;
using UnityEngine;

[Serializable]
internal class SpaceClothingRobotFlightThrustersData
{
    [SerializeField]
    private BaseParticle[] thrustersParticles;
    [SerializeField]
    private Transform pointVector;

    private bool bPlaying;

    public void SetPlaying(Vector3 directionNorm)
    {
        bool bShouldBePlaying = false;
        
        if (Vector3.Dot(pointVector.transform.forward, directionNorm) > 0.6f)
        {
            bShouldBePlaying = true;
        }
        
        if (bPlaying == bShouldBePlaying)
        {
            return;
        }

        bPlaying = bShouldBePlaying;
        
        foreach (var thrustersParticle in thrustersParticles)
        {
            thrustersParticle.SetPlaying(bShouldBePlaying);
        }
    }

    public void Stop()
    {
        // Resetting the flag lets a later matching `SetPlaying` turn the particles on again.
        bPlaying = false;
        
        foreach (var thrustersParticle in thrustersParticles)
        {
            thrustersParticle.SetPlaying(false);
        }
    }
}
