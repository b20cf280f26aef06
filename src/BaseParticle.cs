using System;
using FMOD.Studio;
using FMODUnity;
using UnityEngine;

/// <summary>
/// An effect: the particle systems on it and under it, and a sound started with them when one is
/// set. Effects are played in place, taken from the ParticleManager's pool, or played and left to
/// destroy themselves.
/// </summary>
public class BaseParticle : MonoBehaviour
{
    [SerializeField, EventRef]
    private string playSound;

    /// <summary>
    /// Starts every particle system and the sound; onPrePlaySound gets the sound before it starts.
    /// </summary>
    public virtual void Play(Action<EventInstance> onPrePlaySound = null)
    {
        foreach (ParticleSystem particleSystem in GetComponentsInChildren<ParticleSystem>())
        {
            particleSystem.Play(false);
        }

        if (!string.IsNullOrEmpty(playSound))
        {
            EventInstance instance = RuntimeManager.CreateInstance(playSound);
            instance.set3DAttributes(transform.position.To3DAttributes());
            onPrePlaySound?.Invoke(instance);
            instance.start();
            instance.release();
        }
    }

    /// <summary>
    /// Stops emitting; particles already out live on.
    /// </summary>
    public void Stop()
    {
        foreach (ParticleSystem particleSystem in GetComponentsInChildren<ParticleSystem>())
        {
            particleSystem.Stop(false, ParticleSystemStopBehavior.StopEmitting);
        }
    }

    /// <summary>
    /// Plays when asked to and not emitting, stops when asked not to and emitting; a looping
    /// effect set on again and again is not restarted.
    /// </summary>
    public void SetPlaying(bool bPlaying)
    {
        if (bPlaying && !IsEmitting())
        {
            Play();
        }
        else if (!bPlaying && IsEmitting())
        {
            Stop();
        }
    }

    /// <summary>
    /// True while any particle is still alive.
    /// </summary>
    public bool IsPlaying()
    {
        foreach (ParticleSystem particleSystem in GetComponentsInChildren<ParticleSystem>())
        {
            if (particleSystem.isPlaying)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// How long the longest system runs: its duration plus the lifetime of its last particles.
    /// </summary>
    public float GetLongestDuration()
    {
        float longest = 0f;
        foreach (ParticleSystem particleSystem in GetComponentsInChildren<ParticleSystem>(true))
        {
            ParticleSystem.MainModule main = particleSystem.main;
            longest = Mathf.Max(longest, main.duration + main.startLifetime.constantMax);
        }

        return longest;
    }

    /// <summary>
    /// Leaves its parent, so hiding or destroying the parent does not cut it short, plays, and is
    /// destroyed once it has run its longest duration.
    /// </summary>
    public void PlayAndDestroy()
    {
        transform.SetParent(null, true);
        Play();
        Destroy(gameObject, GetLongestDuration());
    }

    private bool IsEmitting()
    {
        foreach (ParticleSystem particleSystem in GetComponentsInChildren<ParticleSystem>())
        {
            if (particleSystem.isEmitting)
            {
                return true;
            }
        }

        return false;
    }
}
