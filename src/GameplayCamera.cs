using Rewired;
using UnityEngine;

/// <summary>
/// One player's view. Each frame (in LateUpdate) it follows the camera focus its controller has
/// set, telling a focus when it takes over and when it is let go, and then draws: the manager's
/// pre-cull and post-render callbacks run for it. The look input comes from its controller's
/// Rewired player.
/// </summary>
public class GameplayCamera : MonoBehaviour
{
    [SerializeField]
    private PlayerController playerController;

    // The field of view from the player's settings.
    [SerializeField]
    private float saveFOV = 60f;

    private Camera camera;
    private CameraFocus cameraFocus;
    private float fov;
    private bool bFOVFromGame;
    private bool bInputEnabled = true;

    private void Awake()
    {
        camera = GetComponent<Camera>();
        if (!camera)
        {
            camera = gameObject.AddComponent<Camera>();
        }

        fov = saveFOV;
    }

    private void OnEnable()
    {
        UnitySingleton<GameplayCameraManager>.Instance.AssignCamera(this);
    }

    private void OnDisable()
    {
        if (UnitySingleton<GameplayCameraManager>.InstanceExists)
        {
            UnitySingleton<GameplayCameraManager>.GetRawInstance().UnassignCamera(this);
        }
    }

    /// <summary>
    /// The controller set on it, else the one it hangs under.
    /// </summary>
    public PlayerController GetPlayerController()
    {
        if (!playerController)
        {
            playerController = GetComponentInParent<PlayerController>();
        }

        return playerController;
    }

    public Camera GetCamera()
    {
        return camera;
    }

    public float GetSaveFOV()
    {
        return saveFOV;
    }

    /// <summary>
    /// A FOV set by the game (bFromGame) holds until it is unlocked; any other change waits for
    /// that, and for a focus that allows it. Changes are taken at once and nothing is saved, so
    /// the transition and dirty flags change nothing here.
    /// </summary>
    public void SetFOV(float fov, bool bFromGame, bool bSkipTransition, bool bSkipDirty)
    {
        if (!bFromGame && (bFOVFromGame || (cameraFocus && !cameraFocus.IsFOVChangeAllowed())))
        {
            return;
        }

        this.fov = fov;
        bFOVFromGame = bFromGame;
    }

    /// <summary>
    /// Back to the player's own FOV after the game set one.
    /// </summary>
    public void UnlockFOV(object owner)
    {
        if (bFOVFromGame)
        {
            bFOVFromGame = false;
            fov = saveFOV;
        }
    }

    public float GetAxisDeltaX()
    {
        Player player = GetRewiredPlayer();
        return player != null ? player.GetAxis("LookDeltaX") : 0f;
    }

    public float GetAxisDeltaY()
    {
        Player player = GetRewiredPlayer();
        return player != null ? player.GetAxis("LookDeltaY") : 0f;
    }

    public bool GetButton(int actionId)
    {
        Player player = GetRewiredPlayer();
        return player != null && player.GetButton(actionId);
    }

    public void SetInputEnabled(bool bEnabled)
    {
        bInputEnabled = bEnabled;
    }

    private Player GetRewiredPlayer()
    {
        PlayerController controller = GetPlayerController();
        return controller && bInputEnabled ? ReInput.players.GetPlayer(controller.GetLocalPlayerid()) : null;
    }

    private void LateUpdate()
    {
        PlayerController controller = GetPlayerController();
        CameraFocus focus = controller ? controller.GetCurrentCameraFocus() : null;
        if (focus != cameraFocus)
        {
            if (cameraFocus)
            {
                cameraFocus.OnUnfocus(this);
            }

            cameraFocus = focus;
            if (cameraFocus)
            {
                cameraFocus.OnFocus(this);
            }
        }

        if (cameraFocus)
        {
            cameraFocus.UpdateCamera(this);
        }

        if (camera && camera.enabled)
        {
            GameplayCameraManager manager = UnitySingleton<GameplayCameraManager>.Instance;
            manager.onCameraPreCull.Invoke(this);
            manager.onCameraPostRender.Invoke(this);
        }
    }
}
