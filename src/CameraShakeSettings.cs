using System;

/// <summary>
/// How a camera shakes: how far, how fast and for how long.
/// </summary>
[Serializable]
public class CameraShakeSettings
{
    public float amplitude = 0.5f;
    public float frequency = 10f;
    public float duration = 0.5f;
}
