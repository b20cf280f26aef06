/*
 * Serializable pair of Transforms marking a line's start and end.
 */
using System;

using UnityEngine;

[Serializable]
internal struct SpeedwayArcadeGameBulletLine
{
    public Transform start;
    public Transform end;
}
