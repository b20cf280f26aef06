using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A room with its own camera: while a local player is inside roomTrigger, the room sets up that
/// player's gameplay camera as they come in (SetupRoom) and then places it every frame
/// (UpdateCamera). Subclasses say how.
/// </summary>
public class CameraRoom : MonoBehaviour
{
    [SerializeField]
    private WobblyPlayerCharacterTrigger roomTrigger;

    private readonly List<GameplayCamera> cameras = new List<GameplayCamera>();

    private void OnEnable()
    {
        if (roomTrigger)
        {
            roomTrigger.onLocalPlayerEnter += OnLocalPlayerEnter;
            roomTrigger.onLocalPlayerExit += OnLocalPlayerExit;
        }
    }

    private void OnDisable()
    {
        if (roomTrigger)
        {
            roomTrigger.onLocalPlayerEnter -= OnLocalPlayerEnter;
            roomTrigger.onLocalPlayerExit -= OnLocalPlayerExit;
        }

        cameras.Clear();
    }

    private void OnLocalPlayerEnter(PlayerCharacter playerCharacter)
    {
        GameplayCamera gameplayCamera = playerCharacter ? playerCharacter.GetGameplayCamera() : null;
        if (gameplayCamera && !cameras.Contains(gameplayCamera))
        {
            cameras.Add(gameplayCamera);
            SetupRoom(gameplayCamera);
        }
    }

    private void OnLocalPlayerExit(PlayerCharacter playerCharacter)
    {
        GameplayCamera gameplayCamera = playerCharacter ? playerCharacter.GetGameplayCamera() : null;
        if (gameplayCamera)
        {
            cameras.Remove(gameplayCamera);
        }
    }

    private void LateUpdate()
    {
        cameras.RemoveAll(gameplayCamera => !gameplayCamera);
        foreach (GameplayCamera gameplayCamera in cameras.ToArray())
        {
            UpdateCamera(gameplayCamera);
        }
    }

    public virtual void SetupRoom(GameplayCamera gameplayCamera)
    {
    }

    public virtual void UpdateCamera(GameplayCamera gameplayCamera)
    {
    }
}
