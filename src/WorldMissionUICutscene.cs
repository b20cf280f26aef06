using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// The mission's full-screen UI cutscenes, each under a key; playing one shows it for its length.
/// </summary>
public class WorldMissionUICutscene : MonoBehaviour
{
    [Serializable]
    private struct UICutscene
    {
        public string key;
        public float seconds;
    }

    [SerializeField] private UICutscene[] cutscenes;

    private string playingKey;

    /// <summary>
    /// Yield it: ends when the cutscene has played, at once for an unknown key.
    /// </summary>
    public IEnumerator PlayCutscene(string key)
    {
        if (cutscenes == null)
            yield break;

        foreach (var cutscene in cutscenes)
        {
            if (cutscene.key != key)
                continue;

            playingKey = key;
            yield return new WaitForSeconds(cutscene.seconds);
            playingKey = null;
            yield break;
        }
    }
}
