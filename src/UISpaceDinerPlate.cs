/*
 * Toggles an optional cross marker object: Awake hides it and SetCrossed then shows or hides it,
 * and with no marker assigned both are no-ops.
 */
using UnityEngine;
using UnityEngine.UI;

public class UISpaceDinerPlate : MonoBehaviour
{
    [SerializeField]
    GameObject crossedGO;

    void Awake()
    {
        if (crossedGO)
        {
            crossedGO.SetActive(false);
        }
    }

    public void SetCrossed(bool bCrossed)
    {
        if (crossedGO)
        {
            crossedGO.SetActive(bCrossed);
        }
    }
}
