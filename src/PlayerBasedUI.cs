/*
 * Builds a local player's UI when it wakes: Awake makes one child GameObject per canvas type and
 * keeps the component added to each, and the getters hand those components out, so they return
 * null when asked before Awake has run.
 */
using UnityEngine;

/// <summary>
/// The root of a local player's UI, with its canvases: gameplay, prompt, effects, mission and job.
/// </summary>
public class PlayerBasedUI : MonoBehaviour
{
    private UIPlayerBasedGameplayCanvas gameplayCanvas;
    private UIPlayerBasedPromptCanvas promptCanvas;
    private UIPlayerBasedEffectsCanvas effectsCanvas;
    private UIPlayerBasedMissionCanvas missionCanvas;
    private UIPlayerBasedJobCanvas jobCanvas;

    /// <summary>
    /// Each call adds a new child, so the five canvases end up as siblings in this order under the
    /// root.
    /// </summary>
    private void Awake()
    {
        gameplayCanvas = AddCanvas<UIPlayerBasedGameplayCanvas>("GameplayCanvas");
        promptCanvas = AddCanvas<UIPlayerBasedPromptCanvas>("PromptCanvas");
        effectsCanvas = AddCanvas<UIPlayerBasedEffectsCanvas>("EffectsCanvas");
        missionCanvas = AddCanvas<UIPlayerBasedMissionCanvas>("MissionCanvas");
        jobCanvas = AddCanvas<UIPlayerBasedJobCanvas>("JobCanvas");
    }

    /// <summary>
    /// With worldPositionStays false, the new child takes this object as its frame rather than
    /// keeping its world pose.
    /// </summary>
    private T AddCanvas<T>(string canvasName) where T : Component
    {
        GameObject canvas = new GameObject(canvasName);
        canvas.transform.SetParent(transform, false);
        return canvas.AddComponent<T>();
    }

    public UIPlayerBasedGameplayCanvas GetUIGameplayCanvas()
    {
        return gameplayCanvas;
    }

    public UIPlayerBasedPromptCanvas GetUIPromptCanvas()
    {
        return promptCanvas;
    }

    public UIPlayerBasedEffectsCanvas GetUIEffectsCanvas()
    {
        return effectsCanvas;
    }

    public UIPlayerBasedMissionCanvas GetUIMissionCanvas()
    {
        return missionCanvas;
    }

    public UIPlayerBasedJobCanvas GetUIJobCanvas()
    {
        return jobCanvas;
    }
}
