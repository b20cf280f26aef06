/*
 * Wraps a dungeon door as a fixed snapshot: the constructor copies the door's world position,
 * local rotation and forward vector once, so the getters keep returning those values even if the
 * door's transform later moves. The room link and parent flag are plain fields that the caller
 * sets and reads back. Only the door-permission check still reaches the wrapped door.
 */
using System;
using UnityEngine;

[Serializable]
internal class SpaceRescueDungeonGeneratorFakeDoor : ISpaceRescueDungeonDoor
{
    private           ISpaceRescueDungeonRoom connectedRoom;
    private           ISpaceRescueDungeonRoom parentRoom;
    private Vector3    position;
    private Quaternion localRotation;
    private Vector3    forward;
    private bool       bIsParent;
    
    private SpaceRescueDungeonDoor doorItself;
    
    
    internal SpaceRescueDungeonGeneratorFakeDoor(SpaceRescueDungeonDoor door)
    {
        doorItself    = door;

        position      = door.transform.position;
        localRotation = door.transform.localRotation;
        forward       = door.transform.forward;
        // The lookup runs on the hierarchy root, not the nearest parent, so a root without a
        // SpaceRescueDungeonRoom leaves parentRoom null.
        parentRoom = door.transform.root.GetComponent<SpaceRescueDungeonRoom>();
    }

    public Vector3 GetDoorForward()
    {
        return forward;
    }

    public Quaternion GetDoorLocalRotation()
    {
        return localRotation;
    }

    public Vector3 GetDoorPosition()
    {
        return position;
    }

    public ISpaceRescueDungeonRoom GetParentRoom()
    {
        return parentRoom;
    }

    public void SetIsParent(bool bIsParent)
    {
        this.bIsParent = bIsParent;
    }

    public ISpaceRescueDungeonRoom GetConnectedRoom()
    {
        return connectedRoom;
    }

    public bool IsParent()
    {
        return bIsParent;
    }

    public bool IsConnectedToARoom()
    {
        return connectedRoom != null;
    }

    public void SetConnectedRoom(ISpaceRescueDungeonRoom connectedRoom)
    {
        this.connectedRoom = connectedRoom;
    }

    public bool IsAllowedToBeADoor(System.Random random)
    {
        // Forwards the same Random instance, so the wrapped door's draws advance the caller's
        // sequence.
        return doorItself.IsAllowedToBeADoor(random);
    }
}
