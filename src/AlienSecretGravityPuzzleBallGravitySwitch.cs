/*
 * Switches a gravity area between two gravity vectors and swaps the renderer's material to match,
 * driven by pressed and unpressed calls from outside.
 */
using HawkNetworking;
using UnityEngine;

public class AlienSecretGravityPuzzleBallGravitySwitch : MonoBehaviour {
    [SerializeField]
    Vector3 buttonDown_Gravity;

    [SerializeField]
    Vector3 buttonUp_Gravity;

    [SerializeField]
    GravityArea gravityArea;

    [SerializeField]
    Material downMaterial;

    [SerializeField]
    Material upMaterial;

    [SerializeField]
    Renderer renderer;

    /// <summary>
    /// Starts in the unpressed state, so gravity and material agree from the first frame.
    /// </summary>
    private void Start() {
        ButtonUnpressed();
    }

    public void ButtonPressed() {
        if (gravityArea) {
            gravityArea.SetGravity(buttonDown_Gravity);
        }
        renderer.sharedMaterial = downMaterial;
    }

    public void ButtonUnpressed() {
        if (gravityArea) {
            gravityArea.SetGravity(buttonUp_Gravity);
        }
        renderer.sharedMaterial = upMaterial;
    }
}
