using UnityEngine;

/// <summary>
/// Shows a player mission dialog lines, one at a time.
/// </summary>
public class UIPlayerBasedMissionCanvas : MonoBehaviour
{
    private MissionDialogData currentDialog;
    private float hideTime = float.MaxValue;

    /// <summary>
    /// With bAutoHide the line goes after its seconds.
    /// </summary>
    public void ShowMissionDialog(MissionDialogData dialogData, bool bAutoHide)
    {
        currentDialog = dialogData;
        hideTime = bAutoHide && dialogData != null ? Time.time + dialogData.seconds : float.MaxValue;
    }

    public void HideMissionDialog(float delaySeconds)
    {
        hideTime = Time.time + delaySeconds;
        if (delaySeconds <= 0f)
        {
            currentDialog = null;
        }
    }

    private void Update()
    {
        if (currentDialog != null && Time.time >= hideTime)
        {
            currentDialog = null;
        }
    }
}
