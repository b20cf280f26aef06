/*
 * Lets players in a trigger area highlight and claim one of several ball puzzles by looking or
 * pointing at it. On each local peer, a per-frame coroutine marks at most one ball per local
 * player as Selected, based on view direction and distance. A camera pre-cull hook then turns that
 * state into an emission value on each ball's renderer. Handlers on the area's server events react
 * to hand pointing and grabbing by starting a coroutine that assigns the closest ball in view to
 * the pointing hand. Each peer reports by RPC whether its mission requirements are met, and the
 * server uses that set of connections to decide ball spawning.
 */
using System.Collections;
using System.Collections.Generic;
using HawkNetworking;
using UnityEngine;

public class AlienTransporterBallSelectorPuzzle : HawkNetworkSubBehaviour
{
    /// <summary>
    /// RPC id returned by RegisterRPC. It must be assigned in RegisterRPCs before NetworkPost or
    /// UpdateMissionState sends with it.
    /// </summary>
    private byte RPC_SERVER_SET_ON_RIGHTMISSION_STAGE;
    
    [SerializeField] 
    private WobblyPlayerCharacterTrigger characterArea;
    
    [SerializeField]
    protected AlienTransporterBallPuzzle[] ballPuzzles;
    
    [SerializeField]
    private MissionCommonComponentRequirements puzzleSpawnRequirements;
    
    [SerializeField] 
    private float ballSelectedEmission = 1;
    
    [SerializeField] 
    private float ballGrabbedEmission = 2.5f;
    
    /// <summary>
    /// Minimum dot product between the player's forward and the direction to a ball. With 0.9, a
    /// ball must lie within roughly 26 degrees of forward to count.
    /// </summary>
    [SerializeField] 
    private float viewDot = 0.9f;
    
    [SerializeField] 
    private float ballNoneEmission = 0;
    
    /// <summary>
    /// Both delegates are cached in NetworkStart and used for subscribing and unsubscribing on each
    /// hand's events.
    /// </summary>
    private RagdollHandJoint.RagdollHandJointPointingCallback pointingCallback;
    private RagdollHandJoint.RagdollHandJointGrabbingCallback grabbingCallback;
    /// <summary>
    /// Selection state indexed as [local player id, ball index]. NetworkStart sizes it from the
    /// maximum local player count, so the pre-cull hook bails out while it is still null.
    /// </summary>
    private AlienBallSelect[,] playerBallSelector;
    private Coroutine localUpdateRendererSelectCoroutine;
    /// <summary>
    /// Records which hand of each character owns which ball puzzle. It is created lazily on the
    /// first pointing change, and an entry appears only after GetBallUpdate has found a ball.
    /// </summary>
    private Dictionary<PlayerCharacter, AlienTransporterBallSelectorPuzzleGrabbing> pointingCharacters;
    /// <summary>
    /// Holds the running GetBallUpdate coroutine per character. It is created before any such
    /// coroutine starts, so it is non-null whenever pointingCharacters has entries.
    /// </summary>
    private Dictionary<PlayerCharacter, Coroutine> awaitingBallCoroutines;
    private MaterialPropertyBlock propertyBlock;
    /// <summary>
    /// Connections whose peer last reported its spawn requirements as met. Only
    /// ServerSetOnRightMissionStage fills and empties it.
    /// </summary>
    private HashSet<HawkConnection> connectionsOnRightMissionState = new HashSet<HawkConnection>();

    private static int ShaderID_Emission = Shader.PropertyToID("_Emission");
    private enum AlienBallSelect
    {
        None,
        Selected
    }

    public override void RegisterRPCs(HawkNetworkObject networkObject)
    {
        base.RegisterRPCs(networkObject);
        
        RPC_SERVER_SET_ON_RIGHTMISSION_STAGE = networkObject.RegisterRPC(ServerSetOnRightMissionStage);
    }
    public override void NetworkStart(HawkNetworkObject networkObject)
    {
        base.NetworkStart(networkObject);
        playerBallSelector = new AlienBallSelect[GameInstance.GetMaxAllowedLocalPlayers(), ballPuzzles.Length];
        propertyBlock = new MaterialPropertyBlock();
        
        pointingCallback = OnPointingChanged;
        grabbingCallback = OnGrabbingChanged;
        
        // Players already inside when the object starts never raise the enter event. They are run
        // through the same handler before subscribing.
        foreach (PlayerCharacter playerCharacter in characterArea.GetOverlappingPlayers())
        {
            OnServerPlayerEnter(playerCharacter);
        }
        
        characterArea.onServerPlayerEnter += OnServerPlayerEnter;
        characterArea.onServerPlayerExit += OnServerPlayerExit;
        
        
        // The same replay is done for the local-player events: the selection loop starts if
        // someone is already inside, and their rows are cleared.
        if(characterArea.GetOverlappingLocalPlayers().Count > 0)
            OnFirstLocalPlayerEnter(characterArea.GetOverlappingLocalPlayers()[0]);
        
        characterArea.onFirstLocalPlayerEnter += OnFirstLocalPlayerEnter;
        characterArea.onLastLocalPlayerExit += OnLastLocalPlayerExit;

        foreach (var character in characterArea.GetOverlappingLocalPlayers())
        {
           OnLocalPlayerEnter(character);
        }
        
        characterArea.onLocalPlayerEnter += OnLocalPlayerEnter;
        characterArea.onLocalPlayerExit += OnLocalPlayerExit;
    }
    public override void NetworkPost(HawkNetworkObject networkObject)
    {
        base.NetworkPost(networkObject);
        
        // Tells the server once at startup whether this peer's requirements are met. Later changes
        // are sent through UpdateMissionState.
        networkObject.SendRPC(RPC_SERVER_SET_ON_RIGHTMISSION_STAGE, RPCRecievers.Server, this.puzzleSpawnRequirements.IsRequirementsMet());
    }

    private void OnEnable()
    {
        if (UnitySingleton<GameplayCameraManager>.Instance)
        {
            UnitySingleton<GameplayCameraManager>.GetRawInstance().onCameraPreCull.AddCallback(OnCameraPreCull);
        }
        puzzleSpawnRequirements.SetupVariableChangeCallback(OnPuzzleSpawnVariablesChanged, false);
    }

    private void OnDisable()
    {
        if (UnitySingleton<GameplayCameraManager>.InstanceExists)
        {
            UnitySingleton<GameplayCameraManager>.GetRawInstance().onCameraPreCull.RemoveCallback(OnCameraPreCull);
        }
        puzzleSpawnRequirements.UnsetupVariableChangeCallback(OnPuzzleSpawnVariablesChanged);
    }

    private void OnPuzzleSpawnVariablesChanged(WorldMissionCommon mission, string variableGUIDStr, int variableValue)
    {
        // Requirement changes before the network object exists are ignored, because the initial
        // state is sent by NetworkPost.
        if (networkObject == null)
            return;
        // Restarting the coroutine collapses several changes in one frame into a single RPC sent a
        // frame later.
        if(updateMissionStateCoroutine != null)
            StopCoroutine(updateMissionStateCoroutine);
        updateMissionStateCoroutine = StartCoroutine(UpdateMissionState());
    }

    /// <summary>
    /// Runs before each gameplay camera culls and writes emission for every ball from that camera's
    /// local player row. A grabbed, unlocked ball gets the grabbed value, which takes priority over
    /// Selected, which takes priority over none.
    /// </summary>
    private void OnCameraPreCull(GameplayCamera gameplayCamera)
    {
        PlayerController playerController = gameplayCamera.GetPlayerController();
        if (!playerController)
            return;
        if(playerBallSelector == null)
            return;
        
        int localPlayerId = playerController.GetLocalPlayerid();
        PlayerCharacter playerCharacter = playerController.GetPlayerCharacter();
        
        if (!playerCharacter)
            return;
        RagdollHandJoint leftHand = playerCharacter.GetPlayerBody().GetLeftHand();
        RagdollHandJoint rightHand = playerCharacter.GetPlayerBody().GetRightHand();
        
        for (int i = 0; i < ballPuzzles.Length; i++)
        {
            AlienBallSelect ballSelect = playerBallSelector[localPlayerId, i];
            
            // A locked ball never shows the grabbed emission, even while it is held.
            bool bGrabbed = !ballPuzzles[i].IsBallLocked() && (ballPuzzles[i].IsGrabbing(leftHand) || ballPuzzles[i].IsGrabbing(rightHand));

            // If either hand holds anything, the selection highlight is dropped for every ball;
            // only a grabbed ball can still glow.
            if (leftHand.IsGrabbing())
            {
                ballSelect = AlienBallSelect.None;
            }

            if (rightHand.IsGrabbing())
            {
                ballSelect = AlienBallSelect.None;
            }

            Renderer renderer = ballPuzzles[i].GetBallRenderer();
            if (renderer)
            {
                // Reading the current block first keeps any other properties already set on the
                // renderer.
                renderer.GetPropertyBlock(propertyBlock);
                
                if (bGrabbed)
                {
                    propertyBlock.SetFloat(ShaderID_Emission, ballGrabbedEmission);
                }
                else if (ballSelect == AlienBallSelect.Selected)
                {
                    propertyBlock.SetFloat(ShaderID_Emission, ballSelectedEmission);
                }
                else
                {
                    propertyBlock.SetFloat(ShaderID_Emission, ballNoneEmission);
                }
                renderer.SetPropertyBlock(propertyBlock);
            }
        }
    }

    /// <summary>
    /// Enter and exit both clear the player's row, so no highlight carries over between visits.
    /// </summary>
    private void OnLocalPlayerEnter(PlayerCharacter playerCharacter)
    {
        PlayerController playerController = playerCharacter.GetPlayerController();
        if (!playerController)
            return;
        int localPlayerId = playerController.GetLocalPlayerid();
        for (int i = 0; i < ballPuzzles.Length; i++)
        {
            playerBallSelector[localPlayerId, i] = AlienBallSelect.None;
        }
    }

    private void OnLocalPlayerExit(PlayerCharacter playerCharacter)
    {
        PlayerController playerController = playerCharacter.GetPlayerController();
        if (!playerController)
            return;
        int localPlayerId = playerController.GetLocalPlayerid();
        
        for (int i = 0; i < ballPuzzles.Length; i++)
        {
            playerBallSelector[localPlayerId, i] = AlienBallSelect.None;
        }
    }

    /// <summary>
    /// If the event fires again while the loop is running, the loop is restarted rather than
    /// stacked.
    /// </summary>
    private void OnFirstLocalPlayerEnter(PlayerCharacter playerCharacter)
    {
        if (localUpdateRendererSelectCoroutine != null)
        {
            StopCoroutine(localUpdateRendererSelectCoroutine);
        }

        localUpdateRendererSelectCoroutine = StartCoroutine(LocalUpdateRendererSelect());
    }

    private void OnLastLocalPlayerExit(PlayerCharacter playerCharacter)
    {
        if (localUpdateRendererSelectCoroutine != null)
        {
            StopCoroutine(localUpdateRendererSelectCoroutine);
        }
    }

    /// <summary>
    /// Each frame, for every local player in the area, clears that player's row and marks the
    /// nearest unlocked ball inside the view cone as Selected. Balls held by that player are
    /// skipped and keep their previous state. Example: two visible unlocked balls at squared
    /// distances 4 and 9 leave the first Selected and the second None.
    /// </summary>
    private IEnumerator LocalUpdateRendererSelect()
    {
        for(;;)
        {
            
            yield return null;
            foreach (var character in characterArea.GetOverlappingLocalPlayers())
            {
                if (!character)
                    continue;
            PlayerController playerController = character.GetPlayerController();
            if (!playerController)
                continue;
            
            int localPlayerId = playerController.GetLocalPlayerid();
            Vector3 playerForward = character.GetPlayerForward();
            Vector3 playerPos = character.GetPlayerPosition();
            RagdollHandJoint leftHand = character.GetPlayerBody().GetLeftHand();
            RagdollHandJoint rightHand = character.GetPlayerBody().GetRightHand();
            
            int closestPuzzleInteractIndex = -1;
            float closestPuzzleSqrMagnitude = float.MaxValue;

            bool bGrabbing = false;
            // Queried once per player per frame; the sliding subclass turns selection off while
            // any ball is being grabbed.
            bool isSelectingBall = IsAllowedtoSelectBall(); 
            
            for (int i = 0; i < ballPuzzles.Length; i++)
            {
                AlienTransporterBallPuzzle alienTransporterBallPuzzle = ballPuzzles[i];
                MonoBehaviour ballInstance = alienTransporterBallPuzzle.GetBallInstance();
                if(!ballInstance)
                    continue;
                // This is overwritten for each ball with an instance, so the check after the loop
                // sees the value for the last such ball.
                bGrabbing = alienTransporterBallPuzzle.IsGrabbing(leftHand) || alienTransporterBallPuzzle.IsGrabbing(rightHand);
                
                if (bGrabbing)
                {
                    continue;
                }

                playerBallSelector[localPlayerId, i] = AlienBallSelect.None;

                if (!isSelectingBall)
                {
                    continue;
                }

                if (alienTransporterBallPuzzle.IsBallLocked())
                {
                    continue;
                }
                
                // Squared distances give the same ordering as real distances without a square
                // root.
                Vector3 playerDiff = ballInstance.transform.position - playerPos;
                float dot = Vector3.Dot(playerDiff.normalized, playerForward);

                if(dot <= viewDot)
                    continue;
                float magnitude = playerDiff.sqrMagnitude;
                
               
                if (magnitude < closestPuzzleSqrMagnitude)
                {
                    closestPuzzleSqrMagnitude = magnitude;
                    closestPuzzleInteractIndex = i;
                }
            }
            if (!bGrabbing)
            {
                if (closestPuzzleInteractIndex >= 0)
                {
                    playerBallSelector[localPlayerId, closestPuzzleInteractIndex] = AlienBallSelect.Selected;
                }
            }
            }
        }
    }
    /// <summary>
    /// Hooks both hands' pointing and grabbing events and evaluates each hand at once, so a hand
    /// already pointing on entry counts. It then schedules a spawn check, because the set of
    /// players in the area changed.
    /// </summary>
    private void OnServerPlayerEnter(PlayerCharacter playerCharacter)
    {
        if (!playerCharacter)
            return;
        PlayerBody playerBody = playerCharacter.GetPlayerBody();
        if (playerBody)
        {
            playerBody.GetLeftHand().onPointingChanged += pointingCallback;
            playerBody.GetRightHand().onPointingChanged += pointingCallback;
            playerBody.GetLeftHand().onGrabbingChanged += grabbingCallback;
            playerBody.GetRightHand().onGrabbingChanged += grabbingCallback;

            OnPointingChanged(playerBody.GetLeftHand(), playerBody.GetLeftHand().IsPointing());
            OnPointingChanged(playerBody.GetRightHand(), playerBody.GetRightHand().IsPointing());
        }
        
        ServerCheckSpawnPuzzles();
    }

    /// <summary>
    /// Mirrors the enter handler: it unhooks the hands and forces both to not pointing. Through
    /// OnPointingChanged, this releases any ball the character owned.
    /// </summary>
    private void OnServerPlayerExit(PlayerCharacter playerCharacter)
    {
        PlayerBody playerBody = playerCharacter.GetPlayerBody();
        if (playerBody)
        {

            playerBody.GetLeftHand().onPointingChanged -= pointingCallback;
            playerBody.GetRightHand().onPointingChanged -= pointingCallback;
            playerBody.GetLeftHand().onGrabbingChanged -= grabbingCallback;
            playerBody.GetRightHand().onGrabbingChanged -= grabbingCallback;
            OnPointingChanged(playerBody.GetLeftHand(), false);
            OnPointingChanged(playerBody.GetRightHand(), false);
        }
        
        ServerCheckSpawnPuzzles();
    }
    
    /// <summary>
    /// A grab change is handled as a pointing re-check, since OnPointingChanged treats a grabbing
    /// hand as not pointing.
    /// </summary>
    private void OnGrabbingChanged(RagdollHandJoint handJoint, bool bGrabbing)
    {
        OnPointingChanged(handJoint, handJoint.IsPointing());
    }

    /// <summary>
    /// Allows one owning hand per character. A release is honoured only from the owning hand: it
    /// stops the search coroutine, tells the ball puzzle, and re-runs the other hand so that hand
    /// can take over if it is still pointing. Starting to point with no owner starts a new
    /// GetBallUpdate, replacing any earlier one for that character.
    /// </summary>
    protected virtual void OnPointingChanged(RagdollHandJoint handJoint, bool bPointing)
    {
        // Events that arrive while the object is inactive are dropped, since Unity cannot start
        // coroutines on an inactive GameObject.
        if(!gameObject.activeInHierarchy)
            return;
        if (pointingCharacters == null)
        {
            pointingCharacters = new Dictionary<PlayerCharacter, AlienTransporterBallSelectorPuzzleGrabbing>();
        }
        
        if (handJoint.IsGrabbing())
        {
            bPointing = false;
        }

        PlayerCharacter playerCharacter = handJoint.GetPlayerCharacter();

        if (!bPointing)
        {
            if (pointingCharacters.TryGetValue(playerCharacter, out var alienTransporterBallSelectorPuzzleGrabbing))
            {


                // The other hand of the same character stopping pointing must not release the ball
                // owned by this hand.
                if (alienTransporterBallSelectorPuzzleGrabbing.handJoint != handJoint)
                    return;
                
                if (awaitingBallCoroutines.TryGetValue(playerCharacter, out var coroutine))
                {
                    if(coroutine != null)
                        StopCoroutine(coroutine);
                    awaitingBallCoroutines.Remove(playerCharacter);
                }
                
                pointingCharacters.Remove(playerCharacter);
                
                alienTransporterBallSelectorPuzzleGrabbing.ballPuzzle.OnPointingChanged(handJoint, bPointing, false);
                
                RagdollHandJoint leftHand = playerCharacter.GetPlayerBody().GetLeftHand();
                RagdollHandJoint rightHand = playerCharacter.GetPlayerBody().GetRightHand();

                // The recursive call sees no owner any more, so a hand that is still pointing
                // starts a fresh search.
                if (handJoint != leftHand)
                {
                    OnPointingChanged(leftHand, leftHand.IsPointing() && !leftHand.IsGrabbing());
                }

                if (handJoint != rightHand)
                {
                    OnPointingChanged(rightHand, rightHand.IsPointing() && !rightHand.IsGrabbing());
                }
            }
        }
        else if (!pointingCharacters.ContainsKey(playerCharacter))
        {
            awaitingBallCoroutines ??= new Dictionary<PlayerCharacter, Coroutine>();
            
            if (awaitingBallCoroutines.TryGetValue(playerCharacter, out var coroutine))
            {
                if(coroutine != null)
                    StopCoroutine(coroutine);
            }
            
            awaitingBallCoroutines[playerCharacter] = StartCoroutine(GetBallUpdate(playerCharacter, handJoint));
        }
    }

    /// <summary>
    /// Searches each frame for the closest ball in view of a pointing hand. It waits while
    /// IsAllowedToGrabBall is false, and ends if the character is gone or the hand no longer
    /// points. Locked balls are not skipped here. On a hit, it passes the hand to that ball puzzle
    /// together with whether the owner's connection reported met requirements, then records the
    /// ownership.
    /// </summary>
    private IEnumerator GetBallUpdate(PlayerCharacter character, RagdollHandJoint handJoint)
    {
        for(;;)
        {
            if(!character)
                yield break;
            if (!IsAllowedToGrabBall())
            {
                yield return null;
                continue;
            }
            Vector3 playerForward = character.GetPlayerForward();
            Vector3 playerPos = character.GetPlayerPosition();
            if (!handJoint.IsPointing())
                yield break;
            int closestPuzzleInteractIndex = -1;
            float closestPuzzleSqrMagnitude = float.MaxValue;

            for (int i = 0; i < ballPuzzles.Length; i++)
            {
                AlienTransporterBallPuzzle alienTransporterBallPuzzle = ballPuzzles[i];
                MonoBehaviour ballInstance = alienTransporterBallPuzzle.GetBallInstance();
                if(!ballInstance)
                    continue;
                
                Vector3 playerDiff = ballInstance.transform.position - playerPos;
                float dot = Vector3.Dot(playerDiff.normalized, playerForward);

                if(dot <= viewDot)
                    continue;
                float magnitude = playerDiff.sqrMagnitude;

               
                if (magnitude < closestPuzzleSqrMagnitude)
                {
                    closestPuzzleSqrMagnitude = magnitude;
                    closestPuzzleInteractIndex = i;
                }
            }

            if (closestPuzzleInteractIndex >= 0)
            {
                AlienTransporterBallPuzzle closestPuzzle = ballPuzzles[closestPuzzleInteractIndex];
                closestPuzzle.OnPointingChanged(handJoint, true, connectionsOnRightMissionState.Contains(character.networkObject.GetOwner()));
                pointingCharacters.Add(character, new AlienTransporterBallSelectorPuzzleGrabbing()
                {
                    handJoint = handJoint,
                    ballPuzzle = closestPuzzle
                });
                // Leaving the loop ends the coroutine; its entry in awaitingBallCoroutines stays
                // until the hand releases.
                break;
            }
            yield return null;
        }
    }
    /// <summary>
    /// Despawns every ball, then runs the usual delayed check, which hands the current area state
    /// to each ball puzzle again.
    /// </summary>
    public void ServerRestartPuzzles()
    {
        if (ballPuzzles != null)
        {
            foreach (var ballPuzzle in ballPuzzles)
            {
                ballPuzzle.ServerDespawnBall();
            }
        }

        ServerCheckSpawnPuzzles();
    }
    private Coroutine checkSpawnPuzzlesCoroutine;
    private Coroutine updateMissionStateCoroutine;
    
    /// <summary>
    /// Each call cancels the pending check, so a burst of enters, exits and RPCs produces one check
    /// 0.3 seconds after the last. The check is skipped while inactive because coroutines cannot
    /// start then.
    /// </summary>
    private void ServerCheckSpawnPuzzles()
    {
        if (checkSpawnPuzzlesCoroutine != null)
        {
            StopCoroutine(checkSpawnPuzzlesCoroutine);
        }

        if (gameObject.activeInHierarchy)
        {
            checkSpawnPuzzlesCoroutine = StartCoroutine(ServerDoCheckSpawnPuzzles());
        }
    }

    /// <summary>
    /// Server handler for a requirement report: it adds or removes the sender's connection, then
    /// re-evaluates spawning.
    /// </summary>
    private void ServerSetOnRightMissionStage(HawkNetReader reader, HawkRPCInfo info)
    {
        if (!networkObject.IsServer())
            return;
        
        bool bIsOnRightMissionStage = reader.ReadBoolean();

        if (bIsOnRightMissionStage)
        {
            connectionsOnRightMissionState.Add(info.sender);
        }
        else
        {
            connectionsOnRightMissionState.Remove(info.sender);
        }
        ServerCheckSpawnPuzzles();
    }

    /// <summary>
    /// bPlayerInArea is true when at least one overlapping player is owned by a connection in the
    /// set; every ball puzzle receives the same flag.
    /// </summary>
    private IEnumerator ServerDoCheckSpawnPuzzles()
    {
        yield return new WaitForSeconds(0.3f);

        var overlappingPlayers = characterArea.GetOverlappingPlayers();

        bool bPlayerInArea = false;
        
        foreach (var character in overlappingPlayers)
        {
            if (connectionsOnRightMissionState.Contains(character.networkObject.GetOwner()))
            {
                bPlayerInArea = true;
                break;
            }
        }
        
        
        
        if (ballPuzzles != null)
        {
            foreach (var ballPuzzle in ballPuzzles)
            {
                ballPuzzle.ServerCheckBallSpawn(bPlayerInArea);
            }
        }
    }

    /// <summary>
    /// Runs the exit path for everyone still inside, so hand events stop calling this object and
    /// owned balls are released.
    /// </summary>
    private void OnDestroy()
    {
        foreach (PlayerCharacter playerCharacter in characterArea.GetOverlappingPlayers())
        {
            OnServerPlayerExit(playerCharacter);
        }
    }

    /// <summary>
    /// Waits one frame before reading the requirements, then resends them to the server.
    /// </summary>
    private IEnumerator UpdateMissionState()
    {
        yield return null;
        networkObject.SendRPC(RPC_SERVER_SET_ON_RIGHTMISSION_STAGE, RPCRecievers.Server, puzzleSpawnRequirements.IsRequirementsMet());
    }

    /// <summary>
    /// True when the controller's owning connection has reported met requirements; the set is
    /// filled only on the server.
    /// </summary>
    public bool IsControllerOnThisPuzzle(PlayerController playerController)
    {
        return connectionsOnRightMissionState.Contains(playerController.networkObject.GetOwner());
    }

    /// <summary>
    /// Counts characters whose hand owns a ball through pointingCharacters, not physical grabs.
    /// </summary>
    protected bool HasCharactersGrabbingBall()
    {
        return pointingCharacters.Count > 0;
    }
    
    protected virtual bool IsAllowedToGrabBall()
    {
        return true;
    }

    protected virtual bool IsAllowedtoSelectBall()
    {
        return true;
    }
}
