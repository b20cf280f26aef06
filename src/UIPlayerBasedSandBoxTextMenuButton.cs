/*
 * Shows a label on a button and, on click, runs a stored callback with the player given to Set.
 * Awake attaches the click listener, and clicks do nothing until Set provides a non-null player.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public delegate void SandboxMenuItemCallback(PlayerController playerController);

[RequireComponent(typeof(Button))]
[DisallowMultipleComponent]
public class UIPlayerBasedSandBoxTextMenuButton : UIElement
{
    [SerializeField]
    private TextMeshProUGUI titleText;

    private Button button;

    private SandboxMenuItemCallback callback;

    private PlayerController playerController;

    protected override void Awake()
    {
        base.Awake();

        button = GetComponent<Button>();

        button.onClick.AddListener(OnButtonClicked);
    }

    public void Set(string text, SandboxMenuItemCallback callback, PlayerController playerController)
    {
        this.callback = callback;
        this.playerController = playerController;

        // Unity's bool check skips an unassigned or destroyed text component, so only the callback
        // and player are stored.
        if (titleText)
        {
            titleText.text = text;
        }
    }

    private void OnButtonClicked()
    {
        if (playerController != null)
        {
            callback?.Invoke(playerController);
        }
    }
}
