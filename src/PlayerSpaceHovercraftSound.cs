using FMOD.Studio;
using FMODUnity;
using UnityEngine;

/// <summary>
/// The hovercraft's sounds: a crash plays its event with the impact force as the "Impact"
/// parameter.
/// </summary>
public class PlayerSpaceHovercraftSound : MonoBehaviour
{
    [SerializeField]
    [EventRef]
    private string crashSound = "event:/Vehicles/Vehicles_Hovercraft_Crash";

    public void PlayCrash(float impactForce)
    {
        if (string.IsNullOrEmpty(crashSound))
        {
            return;
        }

        EventInstance instance = RuntimeManager.CreateInstance(crashSound);
        RuntimeManager.AttachInstanceToGameObject(instance, transform);
        instance.setParameterByName("Impact", impactForce);
        instance.start();
        // Released at once: the instance frees itself when it has played.
        instance.release();
    }
}
