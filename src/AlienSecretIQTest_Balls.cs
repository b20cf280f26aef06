/*
 * Runs a networked counting puzzle in which coloured orbs drift across a rectangle and players
 * stand on the button showing how many orbs of the highlighted colour went by. When the first
 * player enters the start trigger, the server picks a level index and a seed and sends both to
 * every client. Each client rebuilds the same orbs and button numbers from that seed in StartLevel
 * and moves them in SimulateBalls, which unlocks the buttons once every orb has left. Only the
 * server judges a button press, and it either advances, restarts at level 0 or broadcasts
 * completion after the last level.
 */
using HawkNetworking;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AlienSecretIQTest_Balls : HawkNetworkSubBehaviour
{
    /// <summary>
    /// RPC ids returned by networkObject.RegisterRPC; SendRPC uses each one to reach its matching
    /// Client* handler.
    /// </summary>
    byte RPC_CLIENT_START_LEVEL;
    byte RPC_CLIENT_INCORRECT;
    byte RPC_CLIENT_PARTCOMPLETED;
    byte RPC_CLIENT_COMPLETE;
    byte RPC_CLIENT_COMPLETED;

    /// <summary>
    /// Height of the travel rectangle above bottomLeftStart; the spawn points are spread from its
    /// bottom to its top.
    /// </summary>
    [SerializeField]
    float boundaryHeight = 1f;
    /// <summary>
    /// Number of evenly spaced spawn heights; with 10 and a height of 1, they sit 1/9 apart.
    /// </summary>
    [SerializeField]
    int spawnBallsMaxY = 10;
    [SerializeField]
    AlienSecretIQTest_Ball[] ballPrefabs;

    [SerializeField]
    Transform bottomLeftStart;
    [SerializeField]
    Transform bottomRightEnd;


    /// <summary>
    /// Per-level orb count ranges and orb speed, indexed by levelIndex; the last entry is the final
    /// level.
    /// </summary>
    [SerializeField]
    AlienSecretIQTest_BallsLevel[] levels;
    [SerializeField]
    AlienSecretIQTest_BallsButton[] ballsButtons;

    [SerializeField]
    [FMODUnity.EventRef]
    string startOneshot;
    [SerializeField]
    [FMODUnity.EventRef]
    string partCompleteOneshot;
    [SerializeField]
    [FMODUnity.EventRef]
    string completeOneshot;
    [SerializeField]
    [FMODUnity.EventRef]
    string incorrectOneshot;
    [SerializeField]
    [FMODUnity.EventRef]
    string ballSpawnSoundOneshot = "event:/Objects_Space/AlienTestsMission/Objects_Space_AlienTests_GravityPuzzle_Test1_OrbSpawn";
    [SerializeField]
    [FMODUnity.EventRef]
    string ballDestroySoundOneshot = "event:/Objects_Space/AlienTestsMission/Objects_Space_AlienTests_GravityPuzzle_Test1_OrbSpawn";
    [SerializeField]
    Transform soundOverrideTransform;

    [SerializeField]
    WobblyPlayerCharacterTriggerNonNetworked startTrigger;

    /// <summary>
    /// NetworkStart sets these to their unsolved state, and ClientCompleted flips them.
    /// </summary>
    [SerializeField]
    GameObject[] showWhenComplete;
    [SerializeField]
    GameObject[] hideWhenComplete;
    [SerializeField]
    GameObject[] vanishWhenComplete;
    [SerializeField]
    AlienSecretIQTest_LevelIndicator[] levelProgressionGOs;
    [SerializeField]
    Animation screenAnimation;
    [SerializeField]
    AnimationClip correctScreenClip;
    [SerializeField]
    AnimationClip wrongScreenClip;

    /// <summary>
    /// Orbs of the current level still on their way; SimulateBalls removes each one as it passes
    /// its end point and stops once the list is empty.
    /// </summary>
    List<AlienSecretIQTest_Balls_Instance> spawnedBalls = new List<AlienSecretIQTest_Balls_Instance>();
    Coroutine ballSimulationCoroutine;
    /// <summary>
    /// Level being played; the server sets it in ServerStartLevel and clients set it from the start
    /// RPC.
    /// </summary>
    int levelIndex;
    /// <summary>
    /// Count of picked-colour orbs in the current level, compared with the number of the pressed
    /// button.
    /// </summary>
    int correctNumber;

    /// <summary>
    /// Never reset, so only the first entry into the start trigger starts level 0.
    /// </summary>
    bool bStarted;
    bool bCompleted;

    public event Action<AlienSecretIQTest_Balls> onCompleted;

    public override void RegisterRPCs(HawkNetworkObject networkObject)
    {
        base.RegisterRPCs(networkObject);

        RPC_CLIENT_START_LEVEL = networkObject.RegisterRPC(ClientStartLevel, RPCValidateMask.Server);
        RPC_CLIENT_COMPLETED = networkObject.RegisterRPC(ClientCompleted, RPCValidateMask.Server);
        RPC_CLIENT_INCORRECT = networkObject.RegisterRPC(ClientIncorrect, RPCValidateMask.Server);
        RPC_CLIENT_PARTCOMPLETED = networkObject.RegisterRPC(ClientPartCompleted, RPCValidateMask.Server);
        RPC_CLIENT_COMPLETE = networkObject.RegisterRPC(ClientComplete, RPCValidateMask.Server);
    }

    public override void NetworkStart(HawkNetworkObject networkObject)
    {
        base.NetworkStart(networkObject);

        startTrigger.onServerFirstPlayerEnter += OnServerFirstPlayerEnter;

        for (int i = 0; i < showWhenComplete.Length; i++)
        {
            showWhenComplete[i].SetActive(false);
        }
        for (int i = 0; i < hideWhenComplete.Length; i++)
        {
            hideWhenComplete[i].SetActive(true);
        }

        // Buttons stay locked until all orbs of a level have passed.
        foreach (var button in ballsButtons)
        {
            button.SetButtonActiveLocally(false);
            button.onButtonPressed += OnButtonPressed;
        }

        foreach (var indicator in levelProgressionGOs)
        {
            indicator.SetOn(false);
        }
    }

    void OnServerFirstPlayerEnter(PlayerCharacter playerCharacter)
    {
        if (!bStarted)
        {
            bStarted = true;
            ServerStartLevel(0);
        }
    }

    /// <summary>
    /// Locks every button and cancels a pending delayed level start on whichever peer raised the
    /// press, but only the server judges it. A right answer before the last level sends the
    /// part-complete RPC and starts the next level one second later. On the last level it sends the
    /// completion RPCs instead. A wrong answer sends the incorrect RPC and restarts at level 0 one
    /// second later.
    /// </summary>
    void OnButtonPressed(int numberCount)
    {
        foreach (var button in ballsButtons)
        {
            button.SetButtonActiveLocally(false);
        }

        if (nextLevelDelayCoroutine != null)
        {
            StopCoroutine(nextLevelDelayCoroutine);
        }

        if (numberCount == correctNumber)
        {
            if (networkObject.IsServer())
            {
                // Example: with 3 levels, a correct answer on index 1 moves to index 2, and a
                // correct answer on index 2 completes the test.
                if (levelIndex + 1 < levels.Length)
                {
                    networkObject.SendRPC(RPC_CLIENT_PARTCOMPLETED, RPCRecievers.AllClients);
                    nextLevelDelayCoroutine = StartCoroutine(ServerStartLevelDelay(levelIndex + 1, 1f));
                }
                else
                {
                    networkObject.SendRPC(RPC_CLIENT_COMPLETE, RPCRecievers.AllClients);
                    networkObject.SendRPC(RPC_CLIENT_COMPLETED, true, RPCRecievers.All);
                }
            }
        }
        else
        {
            if (networkObject.IsServer())
            {
                networkObject.SendRPC(RPC_CLIENT_INCORRECT, RPCRecievers.AllClients);
                nextLevelDelayCoroutine = StartCoroutine(ServerStartLevelDelay(0, 1f));
            }
        }
    }

    /// <summary>
    /// Pending delayed ServerStartLevel, kept so that a new press can stop it before it fires.
    /// </summary>
    Coroutine nextLevelDelayCoroutine;
    IEnumerator ServerStartLevelDelay(int levelIndex, float seconds)
    {
        yield return new WaitForSeconds(seconds);

        ServerStartLevel(levelIndex);
    }

    void OnDestroy()
    {
        DestroyBalls();
    }

    /// <summary>
    /// Each frame, moves every shown orb along the bottom edge direction at the level's speed with
    /// a small sine bob. An orb stays hidden until half its delay has passed since it was spawned,
    /// and then appears with the spawn sound. Example: an orb whose delay is 2 appears after 1
    /// second.
    /// </summary>
    IEnumerator SimulateBalls(AlienSecretIQTest_BallsLevel level)
    {
        // toEnd is the whole run; each orb's own end point is its start position plus toEnd.
        var toEnd = bottomRightEnd.position - bottomLeftStart.position;
        var toEndDir = toEnd.normalized;

        do
        {
            yield return null;

            // Walks backwards so that RemoveAt does not shift orbs still to be visited.
            for (int i = spawnedBalls.Count - 1; i >= 0; i--)
            {
                if (spawnedBalls[i].ball)
                {
                    Vector3 pos = spawnedBalls[i].ball.transform.position;

                    Vector3 dirFrom = (spawnedBalls[i].startPos + toEnd - pos).normalized;



                    // The dot product turns negative once the orb has moved past its end point,
                    // because the direction to that point then faces back along the run.
                    float dot = Vector3.Dot(toEndDir, dirFrom);

                    if (dot < 0f) 
                    {
                        if (!string.IsNullOrEmpty(ballDestroySoundOneshot))
                        {
                            FMODUnity.RuntimeManager.PlayOneShot(ballDestroySoundOneshot, pos);
                        }

                        Destroy(spawnedBalls[i].ball);
                        spawnedBalls.RemoveAt(i);
                    }
                    else if (Time.time - spawnedBalls[i].spawnTime >= (spawnedBalls[i].delay * 0.5f))
                    {
                        pos += toEndDir * level.ballSpeed * Time.deltaTime;

                        // The phase comes from sinOffset, so orbs on the same row do not bob in
                        // step.
                        pos.y += Mathf.Sin(spawnedBalls[i].sinOffset + Time.time) * Time.deltaTime;

                        spawnedBalls[i].ball.transform.position = pos;

                        if (!spawnedBalls[i].ball.gameObject.activeInHierarchy)
                        {
                            spawnedBalls[i].ball.gameObject.SetActive(true);

                            if (!string.IsNullOrEmpty(ballSpawnSoundOneshot))
                            {
                                FMODUnity.RuntimeManager.PlayOneShot(ballSpawnSoundOneshot, pos);
                            }
                        }
                    }
                    else
                    {
                        spawnedBalls[i].ball.gameObject.SetActive(false);
                    }
                }
            }
        }
        while (spawnedBalls.Count > 0);

        // Reached once no orbs remain. A level that spawned none still waits one frame before the
        // buttons unlock.
        foreach (var button in ballsButtons)
        {
            button.SetButtonActiveLocally(true);
        }
    }

     /// <summary>
     /// Draws the seed from the current millisecond, 0 to 999, and sends it to all clients with the
     /// level index as a byte; the level itself is built by the clients' StartLevel.
     /// </summary>
     void ServerStartLevel(int levelIndex)
     {
         if (levelIndex < 0 || levels.Length < levelIndex || levels.Length == 0)
             return;
 
         // Only the server starts levels.
         if (networkObject == null || !networkObject.IsServer())
             return;
         this.levelIndex = levelIndex;
         int seed = DateTime.Now.Millisecond;
         networkObject.SendRPC(RPC_CLIENT_START_LEVEL, RPCRecievers.AllClients, (byte)levelIndex, seed);
     }

    /// <summary>
    /// Rebuilds a level on this peer from the seed. Every draw comes from one System.Random made
    /// from the seed, in a fixed order. Peers with the same seed and the same serialized arrays
    /// therefore pick the same colour, counts, button order, numbers and orb spawns.
    /// </summary>
    void StartLevel(int seed, int levelIndex)
    {
        if (levelIndex < 0 || levels.Length <= levelIndex || levels.Length == 0)
            return;
        if (ballPrefabs.Length == 0)
            return;

        // Clears the previous level's orbs and locks the buttons; the old simulation is then
        // stopped so that two coroutines never move the same list.
        DestroyBalls();

        if (ballSimulationCoroutine != null)
        {
            StopCoroutine(ballSimulationCoroutine);
        }

        var random = new System.Random(seed);
        var selectedLevel = levels[levelIndex];

        int selectedColorIndex = random.Next(0, ballPrefabs.Length);
        // Random.Next excludes its upper bound, so a range of 2 to 5 gives 2, 3 or 4.
        int selectedBallCount = random.Next(selectedLevel.selectedBallCountMin, selectedLevel.selectedBallCountMax);
        correctNumber = selectedBallCount;
        int normalBallsCount = random.Next(selectedLevel.normalBallCountMin, selectedLevel.normalBallCountMax);

        // Indices of every colour except the picked one, used for distractor orbs.
        List<int> allowedBallPrefabs = new List<int>();
        for (int i = 0; i < ballPrefabs.Length; i++)
        {
            foreach (var marker in ballPrefabs[i].showWhenPicked)
            {
                marker.SetActive(false);
            }

            if (i != selectedColorIndex)
            {
                allowedBallPrefabs.Add(i);
            }
        }

        // Each spawn point holds a position and how many orbs have already used it; that count
        // adds to an orb's delay, so orbs on one row are staggered.
        var spawnPoints = new Tuple<Vector3, int>[spawnBallsMaxY];
        var start = bottomLeftStart.transform.position;
        var end = start + Vector3.up * boundaryHeight;

        for (int i = 0; i < spawnBallsMaxY; i++)
        {
            // t runs from 0 to 1, so the first point is at bottomLeftStart and the last is
            // boundaryHeight above it.
            var t = (float)i / (spawnBallsMaxY - 1);
            spawnPoints[i] = new Tuple<Vector3, int>(Vector3.Lerp(start, end, t), 0);
        }

        // Shuffles a copy of the buttons with seeded swaps so that the correct number lands on a
        // random button.
        List<AlienSecretIQTest_BallsButton> remaingButtons = new List<AlienSecretIQTest_BallsButton>(ballsButtons);
        for (int i = 0; i < remaingButtons.Count; i++)
        {
            var ri = random.Next(0, remaingButtons.Count);
            var temp = remaingButtons[i];
            remaingButtons[i] = remaingButtons[ri];
            remaingButtons[ri] = temp;
        }

        var pickedColor = ballPrefabs[selectedColorIndex];

        foreach (var marker in pickedColor.showWhenPicked)
        {
            marker.SetActive(true);
        }

        // The first button after shuffling gets offset 0, the right answer, and each later button
        // is off by its position. Example: with 3 picked orbs the numbers are 3, then 4 or 2, then
        // 5 or 1, then 6, because 3 minus 3 is not positive and forces the upper choice. Each
        // offset is used once, so no two buttons share a number.
        int buttonNumberOffset = 0;
        foreach (var button in remaingButtons)
        {
            if (random.NextDouble() > 0.5 || selectedBallCount - buttonNumberOffset <= 0)
            {
                button.SetNumber(selectedBallCount + buttonNumberOffset, pickedColor.color);
            }
            else
            {
                button.SetNumber(selectedBallCount - buttonNumberOffset, pickedColor.color);
            }

            button.SetButtonActiveLocally(false);

            buttonNumberOffset++;
        }

        // A kind whose count is 0 is done before any orb, so a round of 0 picked orbs shows none.
        bool bFinishedSelectedBalls = selectedBallCount <= 0;
        bool bFinishedNormalBalls = normalBallsCount <= 0;
        int spawnedSelectedCount = 0;
        int spawnedNormalCount = 0;
        float delay = 0;

        // About one draw in four prefers a distractor orb and the rest prefer a picked orb; when
        // the preferred kind is done, the other kind spawns instead. Each spawn adds 0.5 to delay,
        // spacing orbs out in spawn order.
        while (!bFinishedSelectedBalls || !bFinishedNormalBalls)
        {
            if (random.NextDouble() > 0.75f)
            {
                if (!bFinishedNormalBalls)
                {
                    SpawnBall(null, ref delay, allowedBallPrefabs, spawnPoints, random);
                    spawnedNormalCount++;
                    bFinishedNormalBalls = spawnedNormalCount >= normalBallsCount;

                    delay += 0.5f;
                }
                else
                {
                    if (!bFinishedSelectedBalls)
                    {
                        SpawnBall(pickedColor, ref delay, allowedBallPrefabs, spawnPoints, random);

                        spawnedSelectedCount++;
                        bFinishedSelectedBalls = spawnedSelectedCount >= selectedBallCount;

                        delay += 0.5f;
                    }
                }
            }
            else
            {
                if (!bFinishedSelectedBalls)
                {
                    SpawnBall(pickedColor, ref delay, allowedBallPrefabs, spawnPoints, random);

                    spawnedSelectedCount++;
                    bFinishedSelectedBalls = spawnedSelectedCount >= selectedBallCount;

                    delay += 0.5f;
                }
                else
                {
                    if (!bFinishedNormalBalls)
                    {
                        SpawnBall(null, ref  delay, allowedBallPrefabs, spawnPoints, random);
                        spawnedNormalCount++;
                        bFinishedNormalBalls = spawnedNormalCount >= normalBallsCount;

                        delay += 0.5f;
                    }
                }
            }
        }

        ballSimulationCoroutine = StartCoroutine(SimulateBalls(selectedLevel));
    }

    /// <summary>
    /// Spawns one hidden orb at a random spawn point as a child of this object, picking a random
    /// non-picked colour when selectedPrefab is null. Its delay is the spawn point's use count plus
    /// the running delay, and the point's count then goes up by one. Example: a running delay of
    /// 1.0 on a point used once gives a delay of 2.0, so the orb shows after 1 second.
    /// </summary>
    void SpawnBall(AlienSecretIQTest_Ball? selectedPrefab, ref float delay, List<int> allowedBallPrefabs, Tuple<Vector3, int>[] spawnPoints, System.Random random)
    {
        if (!selectedPrefab.HasValue)
        {
            selectedPrefab = ballPrefabs[allowedBallPrefabs[random.Next(0, allowedBallPrefabs.Count)]];
        }

        var spawnPointsIndex = random.Next(0, spawnPoints.Length);
        var spawnPointData = spawnPoints[spawnPointsIndex];
        var spawnedObject = Instantiate(selectedPrefab.Value.ballPrefab, spawnPointData.Item1, Quaternion.identity, transform);

        AlienSecretIQTest_Balls_Instance instance = default;
        instance.ball = spawnedObject;
        instance.spawnTime = Time.time;
        instance.delay = spawnPointData.Item2 + delay;
        instance.startPos = spawnPointData.Item1;
        instance.sinOffset = (float)random.NextDouble() * 10f;

        spawnedObject.SetActive(false);
        spawnedBalls.Add(instance);

        spawnPoints[spawnPointsIndex] = new Tuple<Vector3, int>(spawnPointData.Item1, spawnPointData.Item2 + 1);
    }

    /// <summary>
    /// Locks the buttons, destroys the orb objects still alive and empties the list.
    /// </summary>
    void DestroyBalls()
    {
        foreach (var button in ballsButtons)
        {
            button.SetButtonActiveLocally(false);
        }

        for (int i = 0; i < spawnedBalls.Count; i++)
        {
            if (spawnedBalls[i].ball)
            {
                Destroy(spawnedBalls[i].ball);
            }
        }

        spawnedBalls.Clear();
    }

    /// <summary>
    /// Plays the completion sound at soundOverrideTransform; if that is unset, it falls back to
    /// this object's transform and keeps that value.
    /// </summary>
    private void ClientComplete(HawkNetReader reader, HawkRPCInfo info)
    {
        if (!string.IsNullOrEmpty(completeOneshot))
        {
            if (!soundOverrideTransform)
            {
                soundOverrideTransform = this.transform;
            }

            FMODUnity.RuntimeManager.PlayOneShot(completeOneshot, soundOverrideTransform.position);
        }
    }

    private void ClientPartCompleted(HawkNetReader reader, HawkRPCInfo info)
    {
        if(!string.IsNullOrEmpty(partCompleteOneshot))
        {
            if (!soundOverrideTransform)
            {
                soundOverrideTransform = this.transform;
            }

            FMODUnity.RuntimeManager.PlayOneShot(partCompleteOneshot, soundOverrideTransform.position);
        }

        // Lights the indicator of the level just solved and all earlier ones. Example: solving
        // level index 1 lights indicators 0 and 1.
        for (int i = 0; i < levelProgressionGOs.Length; i++)
        {
            levelProgressionGOs[i].SetOn(i < levelIndex + 1);
        }

        if (screenAnimation && correctScreenClip)
        {
            screenAnimation.Play(correctScreenClip.name);
        }
    }

    private void ClientIncorrect(HawkNetReader reader, HawkRPCInfo info)
    {
        if (!string.IsNullOrEmpty(incorrectOneshot))
        {
            if (!soundOverrideTransform)
            {
                soundOverrideTransform = this.transform;
            }

            FMODUnity.RuntimeManager.PlayOneShot(incorrectOneshot, soundOverrideTransform.position);
        }

        if (screenAnimation && wrongScreenClip)
        {
            screenAnimation.Play(wrongScreenClip.name);
        }
    }

    /// <summary>
    /// Switches the scene to its solved state with vanish effects, locks the buttons, lights every
    /// indicator and marks the test done. It then raises onCompleted, whose handlers can read
    /// IsCompleted.
    /// </summary>
    private void ClientCompleted(HawkNetReader reader, HawkRPCInfo info)
    {
        for (int i = 0; i < showWhenComplete.Length; i++)
        {
            VanishComponent.ReappearLocal(showWhenComplete[i]);
        }
        for (int i = 0; i < hideWhenComplete.Length; i++)
        {
            VanishComponent.VanishLocal(hideWhenComplete[i]);
        }
        for (int i = 0; i < vanishWhenComplete.Length; i++)
        {
            VanishComponent.VanishLocal(vanishWhenComplete[i]);
        }

        foreach (var button in ballsButtons)
        {
            button.SetButtonActiveLocally(false);
        }

        foreach (var indicator in levelProgressionGOs)
        {
            indicator.SetOn(true);
        }

        bCompleted = true;

        onCompleted?.Invoke(this);
    }

    private void ClientStartLevel(HawkNetReader reader, HawkRPCInfo info)
    {
        levelIndex = reader.ReadByte();
        int seed = reader.ReadInt32();

        // Only indicators of earlier levels stay lit, so a restart at level 0 turns them all off.
        for (int i = 0; i < levelProgressionGOs.Length; i++)
        {
            levelProgressionGOs[i].SetOn(i < levelIndex);
        }

        StartLevel(seed, levelIndex);
    }

    internal bool IsCompleted()
    {
        return bCompleted;
    }

    /// <summary>
    /// Editor outline of the travel rectangle, with spheres at the same spawn heights that
    /// StartLevel uses.
    /// </summary>
    void OnDrawGizmos()
    {
        if (!bottomLeftStart || !bottomRightEnd)
            return;

        var start = bottomLeftStart.transform.position;
        var end = bottomRightEnd.transform.position;

        var upStart = start + Vector3.up * boundaryHeight;
        var upEnd = end + Vector3.up * boundaryHeight;

        Gizmos.color = Color.yellow;
        Gizmos.DrawLine(start, end);
        Gizmos.DrawLine(start, upStart);
        Gizmos.DrawLine(end, upEnd);
        Gizmos.DrawLine(upStart, upEnd);

        for (int i = 0; i < spawnBallsMaxY; i++)
        {
            var t = (float)i / (spawnBallsMaxY - 1);
            Gizmos.DrawSphere(Vector3.Lerp(start, upStart, t), 0.5f);
        }
    }
}
