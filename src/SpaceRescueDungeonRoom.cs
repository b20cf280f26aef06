/*
 * A networked dungeon room that exposes its bounds, doors, pose, depth and unique id through
 * ISpaceRescueDungeonRoom. It randomizes its doors and items from a caller-supplied System.Random
 * and sets up its sound rooms. GenerateSoundRoom reads the ids of this room and of each room
 * connected through its doors, so ids and door connections must be set first.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SpaceRescueDungeonRoom : HawkNetworking.HawkNetworkBehaviour, ISpaceRescueDungeonRoom
{
	[SerializeField, HideInInspector] Vector3 center;
	[SerializeField, HideInInspector] Vector3 size;
	[SerializeField] SpaceRescueDungeonDoor[] doors;
	[SerializeField] SpaceRescueDungeonRoomItems items;
	[SerializeField, HideInInspector] WobblySoundRoomMultiple[] soundRoomMultiples;

	int depth;
	int roomUniqueID;

	public static float CollisionMaskTileSize = 0.5f;

	/// <summary>
	/// Draws from the caller's System.Random, so the result follows that generator's sequence; null
	/// door entries are skipped.
	/// </summary>
	public void RandomizeInterior(System.Random random)
	{
		foreach (SpaceRescueDungeonDoor index in doors)
		{
			if (index)
			{
                index.Randomize(random);
            }
		}
		
		if (items)
		{
			items.Randomize(random);
		}
	}

	/// <summary>
	/// Scratch list shared by all rooms; it is cleared at the end of GenerateSoundRoom so each call
	/// starts empty.
	/// </summary>
	static List<SoundRoom> CacheSoundRooms = new List<SoundRoom>();
	public void GenerateSoundRoom()
    {
        // This room's id goes first, followed by the ids of the rooms its doors connect to, each
        // cast directly to a SoundRoom value.
        CacheSoundRooms.Add((SoundRoom)GetRoomUniqueID());

		foreach (SpaceRescueDungeonDoor index in doors)
		{
			if (index.GetConnectedRoom() is SpaceRescueDungeonRoom roomB && roomB)
			{
                CacheSoundRooms.Add((SoundRoom)roomB.GetRoomUniqueID());
            }
        }

		SoundRoom[] finalSoundRooms = CacheSoundRooms.ToArray();
		
        foreach (var index in soundRoomMultiples)
        {
            index.SetSoundRooms(finalSoundRooms);
        }

        // Only when the room has sound-room multiples are its children implementing
        // IWobblySoundRoomChangeable, including inactive ones, set to this room's own sound room.
        var ourSoundRoom = (SoundRoom)roomUniqueID;
		if (soundRoomMultiples != null && soundRoomMultiples.Length > 0)
		{
			var soundRoomChangeables = GetComponentsInChildren<IWobblySoundRoomChangeable>(true);
			foreach (var index in soundRoomChangeables)
			{
				index.SetSoundRoom(ourSoundRoom);
			}
		}

		CacheSoundRooms.Clear();
	}

	public void SetRoomUniqueID(int roomUniqueID)
	{
		this.roomUniqueID = roomUniqueID;
	}

	public int GetRoomUniqueID()
	{
		return roomUniqueID;
	}

	public Vector3 GetRoomPosition()
	{
		return transform.position;
	}

	ISpaceRescueDungeonDoor[] ISpaceRescueDungeonRoom.GetDungeonDoors()
	{
		return doors;
	}

	public Quaternion GetRoomRotation()
	{
		return transform.rotation;
	}

	public string GetRoomName()
	{
		return name;
	}

	public Vector3 GetSize()
	{
		return size;
	}

	public Vector3 GetCenter()
	{
		return center;
	}

	public int GetDepth()
	{
		return depth;
	}

	public void SetDepth(int depth)
	{
		this.depth = depth;
	}
	
	/// <summary>
	/// Returns null with index -1 when there are no doors; otherwise it returns a uniformly chosen
	/// door along with its array index.
	/// </summary>
	ISpaceRescueDungeonDoor ISpaceRescueDungeonRoom.GetRandomDoor(System.Random random, out int index)
	{
		index = -1;
		if (doors != null && doors.Length > 0)
		{
			var doorIndex = random.Next(0, doors.Length);
			index = doorIndex;
			return doors[doorIndex];
		}
		return null;
	}
}
