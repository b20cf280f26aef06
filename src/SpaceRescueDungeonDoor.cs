/*
 * Controls one door slot on a dungeon room, which ends up showing either one of its door variants
 * or a wall. SetConnectedRoom and SetIsParent store state that Randomize reads, so they must run
 * before it for that state to take effect. Randomize shows a door only when a room is connected or
 * this door's own room is the first room (depth 0), and otherwise shows a randomized wall. The
 * position and forward getters fall back to the door's own transform when no override connection
 * is assigned.
 */
using System;
using HawkNetworking;
using UnityEngine;

[DisallowMultipleComponent]
internal class SpaceRescueDungeonDoor : HawkNetworkSubBehaviour, ISpaceRescueDungeonDoor
{
    [SerializeField] private Transform overrideConnection;
    [SerializeField] private SpaceRescueDungeonDoorData[] potentialDoors;

    [SerializeField] private SpaceRescueDungeonWall wall;

    [SerializeField, Range(0,1)] private float doorChance = 1;
    
    internal void ShowFirstDoor()
    {
        for (int i = 0; i < potentialDoors.Length; i++)
        {
            if (i == 0)
            {
                // Index 0 is forced visible and every other variant hidden; an empty array leaves
                // nothing shown.
                potentialDoors[i].TryShow(bForce:true);
            }
            else
            {
                potentialDoors[i].Hide();
            }
        }
    }
    public void Randomize(System.Random random)
    {
        SpaceRescueDungeonRoom room = GetComponentInParent<SpaceRescueDungeonRoom>();
        bool bFirstRoom = false;
        // A null room means no parent room component was found, and depth 0 marks the first room.
        if (room && room.GetDepth() == 0)
        {
            bFirstRoom = true;
        }
        if (connectedRoom || bFirstRoom)
        {
            //If there is a door then leave a wall blank
            bool bConnectedRoomIsFirst = connectedRoom && connectedRoom.GetDepth() == 0;

            if (wall != null)
                wall.SetVisible(false);

            if (potentialDoors == null || potentialDoors.Length == 0)
                return;

            foreach (SpaceRescueDungeonDoorData door in potentialDoors)
            {
                door.Hide();
            }
            // && binds tighter than ||, so this reads (!IsParent() && !bConnectedRoomIsFirst) ||
            // bFirstRoom: a door in the first room always tries to show a variant, while a
            // parent-side door, or one leading back to the first room, leaves every variant
            // hidden.
            if (!IsParent() && !bConnectedRoomIsFirst || bFirstRoom)
            {
                //Find a door
                int start = random.Next(0, potentialDoors.Length);
                for (int i = 0; i < potentialDoors.Length; i++)
                {
                    // Starting at a random index and wrapping tries each variant exactly once; for
                    // example, with 3 variants and start 2 the order is 2, 0, 1. If none accepts,
                    // the slot stays open with no wall and no door.
                    start = start % potentialDoors.Length;
                    if (potentialDoors[start].TryShow(false))
                        return;

                    start++;
                }
            }
        }
        else
        {
            //Display a wall
            if (wall != null)
            {
                wall.SetVisible(true);
                wall.RandomizeWalls(random);
            }
            if (potentialDoors != null)
            {
                foreach (SpaceRescueDungeonDoorData door in potentialDoors)
                {
                    door.Hide();
                }
            }
        }
    }

    private SpaceRescueDungeonRoom connectedRoom;
    private bool bIsParent;

    public void SetConnectedRoom(ISpaceRescueDungeonRoom connectedRoom)
    {
        // The as cast stores null for any room that implements the interface but is not this
        // concrete class.
        this.connectedRoom = connectedRoom as SpaceRescueDungeonRoom;
    }

    public ISpaceRescueDungeonRoom GetConnectedRoom()
    {
        return connectedRoom;
    }

    public void SetIsParent(bool bIsParent)
    {
        this.bIsParent = bIsParent;
    }

    public bool IsParent()
    {
        return bIsParent;
    }

    public bool IsConnectedToARoom()
    {
        // Unity's implicit bool conversion also treats a destroyed room as not connected.
        return connectedRoom;
    }

    public Quaternion GetDoorLocalRotation()
    {
        return transform.localRotation;
    }

    public Vector3 GetDoorPosition()
    {
        // Caches the door's own transform the first time, so later calls skip the check.
        if (!overrideConnection) overrideConnection = transform;
        return overrideConnection.position;
    }

    public Vector3 GetDoorForward()
    {
        if (!overrideConnection) overrideConnection = transform;
        return overrideConnection.forward;
    }

    public ISpaceRescueDungeonRoom GetParentRoom()
    {
        return GetComponentInParent<ISpaceRescueDungeonRoom>();
    }

    public bool IsAllowedToBeADoor(System.Random random)
    {
        // Returning before the draw leaves a seeded Random sequence unchanged when the chance is
        // 1.
        if (doorChance >= 1)
            return true;

        // NextDouble is in [0,1), so a doorChance of 0.3 allows a door on roughly 30% of rolls.
        return doorChance >= random.NextDouble();
    }
}
