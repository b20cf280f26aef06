using UnityEngine;

/// <summary>
/// A full-screen colour multiplied over a camera's picture: white leaves it as it is, black
/// blacks it out.
/// </summary>
public class ImageEffect_Tint : MonoBehaviour
{
    [SerializeField]
    private Color tint = Color.white;

    public Color GetTint()
    {
        return tint;
    }

    public void SetTint(Color tint)
    {
        this.tint = tint;
    }
}
