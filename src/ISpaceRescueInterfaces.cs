/*
 * Contracts for dungeon rooms and the doors between them: a room exposes its doors, size, center,
 * pose, depth and name, and a door knows its parent room and any connected room.
 */
using System;
using UnityEngine;

internal interface ISpaceRescueDungeonDoor
{
    void SetConnectedRoom(ISpaceRescueDungeonRoom connectedRoom);
    bool IsConnectedToARoom();
    Vector3 GetDoorPosition();
    Vector3 GetDoorForward();
    Quaternion GetDoorLocalRotation();
    ISpaceRescueDungeonRoom GetParentRoom();
    ISpaceRescueDungeonRoom GetConnectedRoom();
    void SetIsParent(bool bIsParent);
    bool IsParent();
    /// <summary>
    /// Takes the caller's System.Random, so the caller controls the random sequence.
    /// </summary>
    bool IsAllowedToBeADoor(System.Random random);
}

internal interface ISpaceRescueDungeonRoom
{
    ISpaceRescueDungeonDoor[] GetDungeonDoors();
    Vector3 GetSize();
    Vector3 GetCenter();
    void SetDepth(int depth);
    int GetDepth();
    Vector3 GetRoomPosition();
    Quaternion GetRoomRotation();
    /// <summary>
    /// Returns the chosen door and reports its array position through index.
    /// </summary>
    ISpaceRescueDungeonDoor GetRandomDoor(System.Random random, out int index);
    string GetRoomName();
}
