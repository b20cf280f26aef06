/*
 * Declares plain data structs: a ball entry and a level's count ranges and speed, both
 * serializable for the inspector, plus a record of per-ball spawn values.
 */
using HawkNetworking;
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Localization;

[Serializable]
struct AlienSecretIQTest_Ball
{
    public GameObject ballPrefab;
    public GameObject[] showWhenPicked;
    public Color color;
}

[Serializable]
struct AlienSecretIQTest_BallsLevel
{
    public int selectedBallCountMin;
    public int selectedBallCountMax;

    public int normalBallCountMin;
    public int normalBallCountMax;

    public float ballSpeed;
}

/// <summary>
/// Not marked Serializable, so Unity neither shows nor saves it in the inspector.
/// </summary>
struct AlienSecretIQTest_Balls_Instance
{
    public GameObject ball;
    public float spawnTime;
    public float delay;
    public Vector3 startPos;
    public float sinOffset;
}
