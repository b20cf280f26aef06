using UnityEngine;

#if UNITY_EDITOR
[UnityEditor.CustomEditor(typeof(ShellTexturing))]
public class CustomEditor_ShellTexturing : UnityEditor.Editor
{
    public override void OnInspectorGUI()
    {
        base.OnInspectorGUI();

    }
}
#endif

[ExecuteInEditMode]
public class ShellTexturing : MonoBehaviour
{
    static int ShaderID_HeightValue = Shader.PropertyToID("_HeightValue");
    static int ShaderID_Density = Shader.PropertyToID("_Density");
    static int ShaderID_DensityColor = Shader.PropertyToID("_DensityColor");

    [Range(1, 128)]
    [SerializeField] int shellCount = 1;
    [SerializeField] private float height = 1f;
    [SerializeField] private float density = 1000f;
    [SerializeField] private float densityColor = 1000f;

    [SerializeField] private GameObject shellPrefab;

    private GameObject[] shells;
    private Renderer[] shellRenderers;
    private ShellTexturePropertyData[] propertyDatas;

    MaterialPropertyBlock propertyBlock;

    void Awake()
    {
        propertyBlock = new MaterialPropertyBlock();
        BakeShells();
    }

    private void OnValidate()
    {
    }

    private void BakeShells()
    {
        ClearShells();

        if (!shellPrefab)
            return;

        shells = new GameObject[shellCount];
        shellRenderers = new Renderer[shellCount];
        propertyDatas = new ShellTexturePropertyData[shellCount];

        var interval = height / shellCount;
        for (int i = 0; i < shellCount; i++)
        {
            var initialHeight = interval * i;

            shells[i] = Instantiate(shellPrefab, transform);
            shells[i].transform.localPosition = new Vector3(0, interval * i, 0);
            shells[i].transform.localRotation = Quaternion.identity;
            shells[i].hideFlags = HideFlags.HideInHierarchy | HideFlags.DontSaveInEditor | HideFlags.NotEditable | HideFlags.DontSaveInBuild;

            shellRenderers[i] = shells[i].GetComponentInChildren<Renderer>();


            if (Application.isPlaying && i > 0)
            {
                var collider = shells[i].GetComponentInChildren<Collider>();
                if (collider)
                {
                    Destroy(collider);
                }
            }


            var propertyData = new ShellTexturePropertyData()
            {
                heightValue = initialHeight / height
            };

            propertyDatas[i] = propertyData;
        }

        UpdateRenderers();
    }


    private void ClearShells()
    {
        if (shells == null)
            return;

        foreach(var shell in shells)
        {
            if (shell)
                DestroyImmediate(shell);
        }
    }

    // Update is called once per frame
    void Update()
    {
        UpdateRenderers();
    }

    private void UpdateRenderers()
    {
        if (shellRenderers == null)
            return;

        for(int i = 0; i < shellRenderers.Length; i++)
        {
            // Get obj property block
            shellRenderers[i].GetPropertyBlock(propertyBlock);

            // Grab the preinit values
            var propertyData = propertyDatas[i];

            // Set the property block
            propertyBlock.SetFloat(ShaderID_HeightValue, propertyData.heightValue);
            propertyBlock.SetFloat(ShaderID_Density, density);
            propertyBlock.SetFloat(ShaderID_DensityColor, densityColor);

            // Update the renderer
            shellRenderers[i].SetPropertyBlock(propertyBlock);

        }
    }
}

struct ShellTexturePropertyData
{
    public float heightValue;
}
