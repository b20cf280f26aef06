using UnityEngine;

/// <summary>
/// A camera image effect that blurs the picture.
/// </summary>
public class ImageEffect_Blur : MonoBehaviour
{
    private int iterations;
    private int downRes;

    public void Set(int iterations, int downRes)
    {
        this.iterations = iterations;
        this.downRes = downRes;
    }
}
