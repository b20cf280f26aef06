/*
 * Changes a button's label colour while the EventSystem has it selected. Awake records the label's
 * starting colour, OnSelect applies selectedTextColor, and OnDeselect restores the recorded
 * colour.
 */
using UnityEngine;
using UnityEngine.UI;

using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using TMPro;

[DisallowMultipleComponent]
[RequireComponent(typeof(Button))]
public class UIDeveloperMenuButton: MonoBehaviour, ISelectHandler, IDeselectHandler
{
    #region Fields
    [SerializeField] private Color selectedTextColor = Color.white;

    [SerializeField] private TextMeshProUGUI text;

    private Button button;
    private Color defaultTextColor;
    #endregion


    #region Lifecycle
    private void Awake()
    {
        button = GetComponent<Button>();

        if (text)
            defaultTextColor = text.color;
    }
    #endregion

    public void OnSelect(BaseEventData eventData)
    {
        // Both handlers do nothing unless the Button was found and a label is assigned.
        if (!button || !text)
            return;

        text.color = selectedTextColor;
    }

    public void OnDeselect(BaseEventData eventData)
    {
        if (!button || !text)
            return;

        text.color = defaultTextColor;
    }
}
