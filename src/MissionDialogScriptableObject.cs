using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A mission dialog: lines shown one after another to the players it is played for.
/// </summary>
[CreateAssetMenu(fileName = "MissionDialog", menuName = "ScriptableObjects/Mission/MissionDialog")]
public class MissionDialogScriptableObject : ScriptableObject
{
    [SerializeField] private MissionDialogData[] dialogDatas = new MissionDialogData[0];

    public MissionDialogData[] GetDialogDatas()
    {
        return dialogDatas;
    }

    /// <summary>
    /// Yield it: shows each line, for its seconds, on the mission canvas of the local players among
    /// controllers, then takes the dialog down.
    /// </summary>
    public IEnumerator PlayDialogLocally(List<PlayerController> controllers)
    {
        return PlayDialogLocally(controllers, null);
    }

    /// <summary>
    /// As above, calling onLinePlayed with each line's index as the line comes up.
    /// </summary>
    public IEnumerator PlayDialogLocally(List<PlayerController> controllers, Action<int> onLinePlayed)
    {
        var missionCanvases = new List<UIPlayerBasedMissionCanvas>();
        foreach (var controller in controllers)
        {
            var playerBasedUI = controller && controller.IsLocal() ? controller.GetPlayerBasedUI() : null;
            var missionCanvas = playerBasedUI ? playerBasedUI.GetUIMissionCanvas() : null;
            if (missionCanvas)
                missionCanvases.Add(missionCanvas);
        }

        for (int i = 0; i < dialogDatas.Length; i++)
        {
            var data = dialogDatas[i];
            if (data == null)
                continue;

            onLinePlayed?.Invoke(i);
            foreach (var missionCanvas in missionCanvases)
            {
                if (missionCanvas)
                    missionCanvas.ShowMissionDialog(data, false);
            }
            yield return new WaitForSeconds(data.seconds);
        }

        foreach (var missionCanvas in missionCanvases)
        {
            if (missionCanvas)
                missionCanvas.HideMissionDialog(0f);
        }
    }
}
