using UnityEngine;

/// <summary>
/// Lines an NPC says one after another.
/// </summary>
[CreateAssetMenu(fileName = "NPCDialog", menuName = "ScriptableObjects/NPC/NPCDialog")]
public class NPCDialogScriptableObject : ScriptableObject
{
    [SerializeField] private NPCDialogLineData[] lines = new NPCDialogLineData[0];

    public NPCDialogLineData[] GetLines()
    {
        return lines;
    }
}
