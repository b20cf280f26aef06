/// <summary>
/// One speech bubble of an NPC: the lines it is saying, one after another for each line's seconds.
/// A persistent bubble stays on its last line until it is stopped; a paused one keeps its line.
/// </summary>
public class NPCDialogInstance
{
    private NPCDialogType type;
    private NPCDialogLineData[] lines;
    private object owner;
    private int lineIndex = -1;
    private float lineSeconds;
    private bool bPaused;
    private string currentText;

    public void PlayDialog(NPCDialogType type, bool bInterrupt, params NPCDialogLineData[] lines)
    {
        PlayDialog(lines, type, bInterrupt, null);
    }

    /// <summary>
    /// Without bInterrupt, a dialog that is already playing carries on and this one is dropped.
    /// </summary>
    internal void PlayDialog(NPCDialogLineData[] lines, NPCDialogType type, bool bInterrupt, object owner)
    {
        if (lines == null || lines.Length == 0 || IsPlayingDialog() && !bInterrupt)
            return;

        this.type = type;
        this.lines = lines;
        this.owner = owner;
        bPaused = false;
        ShowLine(0);
    }

    public void PauseDialog()
    {
        bPaused = true;
    }

    public void ResumeDialog()
    {
        bPaused = false;
    }

    public void StopDialog()
    {
        lines = null;
        owner = null;
        lineIndex = -1;
        currentText = null;
        bPaused = false;
    }

    public bool IsPlayingDialog()
    {
        return lines != null;
    }

    internal void Tick(float deltaTime)
    {
        if (lines == null || bPaused)
            return;

        lineSeconds += deltaTime;
        var line = lines[lineIndex];
        if (line != null && lineSeconds < line.seconds)
            return;

        if (lineIndex + 1 < lines.Length)
            ShowLine(lineIndex + 1);
        else if (type != NPCDialogType.BubblePersistent)
            StopDialog();
    }

    private void ShowLine(int index)
    {
        lineIndex = index;
        lineSeconds = 0f;
        var line = lines[index];
        currentText = line != null && line.text != null ? line.text.GetLocalizedString() : null;
    }

    public static implicit operator bool(NPCDialogInstance dialog)
    {
        return dialog != null;
    }
}
