/*
 * Wraps a StandButton as a numbered answer button: SetNumber assigns a number and colour, and a
 * press raises onButtonPressed with that number. SetButtonActiveLocally shows either the stand
 * button or its deactivated object, on this peer only.
 */
using HawkNetworking;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

class AlienSecretIQTest_BallsButton : HawkNetworkSubBehaviour
{
    [SerializeField]
    TextMeshPro numberText;
    [SerializeField]
    StandButton standButton;
    [SerializeField]
    GameObject deactivatedGameObject;

    int number;

    internal event Action<int> onButtonPressed;

    public override void NetworkStart(HawkNetworkObject networkObject)
    {
        base.NetworkStart(networkObject);

        standButton.onButtonPressed.AddListener(OnButtonPressed);
    }

    void OnButtonPressed()
    {
        onButtonPressed?.Invoke(number);
    }

    internal void SetNumber(int number, Color pickedColor)
    {
        this.number = number;
        numberText.text = number.ToString();
        numberText.color = pickedColor;
    }

    internal void SetButtonActiveLocally(bool bActive)
    {
        standButton.gameObject.SetActive(bActive);
        deactivatedGameObject.gameObject.SetActive(!bActive);
    }
}
