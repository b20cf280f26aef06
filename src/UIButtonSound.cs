using FMODUnity;
using UnityEngine;

/// <summary>
/// The sound a UI button makes when it is submitted.
/// </summary>
public class UIButtonSound : MonoBehaviour
{
    [SerializeField, EventRef]
    private string submitSound;

    public void PlaySubmit()
    {
        if (!string.IsNullOrEmpty(submitSound))
        {
            RuntimeManager.PlayOneShot(submitSound);
        }
    }
}
