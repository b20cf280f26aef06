using UnityEngine;

/// <summary>
/// A character shown in the UI: its CharacterCustomize, turned on a pivot in front of a camera that
/// draws it into a render texture (made when it wakes) for a RawImage.
/// </summary>
public class CharacterUIRenderer : MonoBehaviour
{
    [SerializeField]
    private CharacterCustomize characterCustomize;

    [SerializeField]
    private Transform cameraPivot;

    [SerializeField]
    private Vector2Int renderSize = new Vector2Int(512, 512);

    private RenderTexture renderTexture;

    private void Awake()
    {
        renderTexture = new RenderTexture(renderSize.x, renderSize.y, 16);
        renderTexture.Create();
    }

    private void OnDestroy()
    {
        if (renderTexture)
        {
            renderTexture.Release();
        }
    }

    public CharacterCustomize GetCharacterCustomize()
    {
        return characterCustomize;
    }

    public RenderTexture GetRenderTexture()
    {
        return renderTexture;
    }

    public Transform GetCameraPivot()
    {
        return cameraPivot ? cameraPivot : transform;
    }
}
