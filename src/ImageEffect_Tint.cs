using UnityEngine;

/// <summary>
/// A camera image effect that tints the picture.
/// </summary>
public class ImageEffect_Tint : MonoBehaviour
{
    private Color tint = Color.white;

    public void SetTint(Color tint)
    {
        this.tint = tint;
    }
}
