using UnityEngine;

/// <summary>
/// The customizable look of a player vehicle: its paint colours, one a slot, shown on the matching
/// renderer through the "_Color" property.
/// </summary>
public class PlayerVehicleCustomizeBase : MonoBehaviour
{
    private static readonly int ColorID = Shader.PropertyToID("_Color");

    [SerializeField]
    private Color[] colors = new Color[0];

    [SerializeField]
    private Renderer[] colorRenderers;

    private void Awake()
    {
        ApplyColors();
    }

    /// <summary>
    /// A copy of the current look.
    /// </summary>
    public virtual VehicleCustomizeDataBase ExportVehicleCustomizeData()
    {
        return new VehicleCustomizeDataBase { colors = (Color[])colors.Clone() };
    }

    /// <summary>
    /// Takes on a look; slots the vehicle does not have are ignored.
    /// </summary>
    public virtual void ImportVehicleCustomizeData(VehicleCustomizeDataBase data)
    {
        if (data == null)
        {
            return;
        }

        for (int i = 0; i < colors.Length && i < data.colors.Length; i++)
        {
            colors[i] = data.colors[i];
        }
        ApplyColors();
    }

    private void ApplyColors()
    {
        if (colorRenderers == null)
        {
            return;
        }

        MaterialPropertyBlock block = new MaterialPropertyBlock();
        for (int i = 0; i < colorRenderers.Length && i < colors.Length; i++)
        {
            if (colorRenderers[i])
            {
                colorRenderers[i].GetPropertyBlock(block);
                block.SetColor(ColorID, colors[i]);
                colorRenderers[i].SetPropertyBlock(block);
            }
        }
    }
}
