/*
 * Server-side sequence puzzle: crystals must be hit in the order given by code. A correct sequence
 * drops the falling floors and vanishes the listed objects. The server subscribes to every
 * crystal's onHit at network start, and each hit is appended to currentInput. CheckCode then
 * compares the sequence entered so far with code. Input is discarded when the new hit comes
 * TimeTillInputReset seconds or more after the previous one.
 */
using HawkNetworking;
using System.Collections.Generic;
using UnityEngine;

public class SpaceVoidCrystalPuzzle : HawkNetworkBehaviour
{
    const float TimeTillInputReset = 5f;

    [SerializeField]
    SpaceVoidCrystal[] code;

    [SerializeField]
    SpaceVoidCrystal[] allCrystals;

    [SerializeField]
    PuzzleFallingFloor[] fallingFloor;

    [SerializeField]
    VanishComponent[] vanishOnceComplete;

    List<SpaceVoidCrystal> currentInput;
    /// <summary>
    /// Despite its name, this holds the Time.time of the last hit, not an elapsed duration.
    /// </summary>
    float timeSinceLastInput = 0f;

    protected override void NetworkStart(HawkNetworkObject networkObject)
    {
        base.NetworkStart(networkObject);

        if (networkObject.IsServer())
        {
            foreach (SpaceVoidCrystal crystal in allCrystals)
            {
                crystal.onHit += OnCrystalHit;
            }
        }
    }

    void OnCrystalHit(SpaceVoidCrystal crystal)
    {
        if (currentInput == null)
        {
            currentInput = new System.Collections.Generic.List<SpaceVoidCrystal>();
        }

        // Example: hits at 10s and then at 16s are 6s apart, which is at least 5, so the 16s hit
        // starts a fresh sequence.
        if (Time.time - timeSinceLastInput >= TimeTillInputReset)
        {
            currentInput.Clear();
        }
        timeSinceLastInput = Time.time;

        currentInput.Add(crystal);

        CheckCode();
    }

    void CheckCode()
    {
        if (networkObject == null || !networkObject.IsServer())
        {
            return;
        }

        // Too many hits means the entry can't match, so it starts over.
        if (currentInput.Count > code.Length)
        {
            currentInput.Clear();
            return;
        }

        bool bPassedCode = true;

        // Example: with code A,B,C, the input A,B reaches i=2 with no entry and returns to wait,
        // while the input A,C fails at i=1 and is cleared.
        for (int i=0; i<code.Length; i++)
        {
            if (i < currentInput.Count)
            {
                if (code[i] != currentInput[i])
                {
                    bPassedCode = false;
                    break;
                }
            }
            else
            {
                //we aren't done inputting code yet, allow them to continue to input
                return;
            }
        }

        if (bPassedCode)
        {
            foreach (PuzzleFallingFloor floor in fallingFloor)
            {
                if (floor)
                {
                    floor.Fall(true);
                }
            }

            foreach (VanishComponent vanishComponent in vanishOnceComplete)
            {
                if (vanishComponent)
                {
                    VanishComponent.Vanish(vanishComponent.gameObject);
                }
            }
        }
        else
        {
            currentInput.Clear();
        }
    }
}
