/*
 * Sets the start colour of every listed particle system to `mainColor` blended toward the given
 * colour by `blendColor`. For example, 0.2 keeps 80% of `mainColor`.
 */
using UnityEngine;

public class SpaceClothingRescueSplatTint : MonoBehaviour
{
    [SerializeField] private float blendColor = 0.2f;
    [SerializeField] private Color mainColor;
    [SerializeField] private ParticleSystem[] particleSystems;

    public void ApplyColor(Color color)
    {
        Color finalColor = Color.Lerp(mainColor, color, blendColor);
        foreach (ParticleSystem particleSystem in particleSystems)
        {
            var main = particleSystem.main;
            main.startColor = finalColor;
        }
    }
}
