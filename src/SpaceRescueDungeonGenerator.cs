/*
 * Builds a dungeon on the server by placing room prefabs inside a box-shaped map volume, starting
 * from one start room and growing outward breadth-first through each room's doors. Generate tries
 * consecutive seeds, first with lightweight fake rooms that carry only bounds and door data, until
 * every child requirement component accepts the layout. It then rebuilds the accepted seed with
 * real instances, sends the rooms and seed through the network component, randomizes interiors,
 * spreads power to lights and static-batches renderers. spawnedRooms, processingRooms,
 * corridorRooms and actualRooms hold one attempt's state, and ClearRooms resets them before each
 * attempt. SpawnFires and SpawnWobblies later populate rooms that accept them, continuing the
 * random stream left by the final build.
 */
using HawkNetworking;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

[System.Serializable]
[RequireComponent(typeof(SpaceRescueDungeonNetwork))]
public class SpaceRescueDungeonGenerator : HawkNetworkBehaviour
{
    /// <summary>
    /// Supplies start, corridor and regular room prefabs; ClearRooms calls Init on it before every
    /// attempt, and ProcessRoom calls Decrement on the rule behind each regular room it places.
    /// </summary>
    [SerializeField] private SpaceRescueDungeonGeneratorRules generatorRules;
    /// <summary>
    /// The three map sizes form a box centred on this transform in Generate_Internal; a placement
    /// whose shrunk bounds leave this box is rejected by CheckIfFree.
    /// </summary>
    [SerializeField] private float mapSizeWidth = 100;
    [SerializeField] private float mapSizeHeight = 100;
    [SerializeField] private float mapSizeLength = 100;
    /// <summary>
    /// Base cap on non-corridor rooms, raised by player count into maxRoomsAdjusted; corridors
    /// never count toward it.
    /// </summary>
    [SerializeField] private int maxRooms = 100;
    /// <summary>
    /// Base depth limit, raised into maxDepthAdjusted; a room at or beyond the adjusted depth
    /// spawns no children and has its open doors closed.
    /// </summary>
    [SerializeField] private int maxDepth = 20;
    /// <summary>
    /// Per-door chance of trying a corridor instead of a room, only drawn when the parent room is
    /// not itself a corridor.
    /// </summary>
    [SerializeField, Range(0.0f, 1.0f)] private float corridorChance = 0.3f;
    /// <summary>
    /// Fixed seed used when ServerGenerate runs outside play mode, so edit-mode test layouts
    /// repeat.
    /// </summary>
    [SerializeField] private int editorTestSeed;

    [Header("Player Multiplier")]
    [SerializeField] private float playerMaxDepthMultiplier = 1.1f;
    [SerializeField] private float playerMaxRoomMultiplier = 1.1f;

    [SerializeField] private BurningFlame[] burningFlamePrefabs;
    [SerializeField] private DynamicObject[] wobbliesPrefabs;
    [SerializeField] private ClothingScriptableObject overrideClothing;

    [Header("Debugging")]
    [SerializeField] private bool bSimulateOnly = false;
    /// <summary>
    /// Deepest depth reached by ProcessRoom in the current attempt, reset to 0 by ClearRooms.
    /// </summary>
    [SerializeField, HawkReadOnly] private int currentDepth = 0;
    /// <summary>
    /// Number of seeds Generate tried last time; ClearRooms zeroes it during each attempt and
    /// Generate writes the final count afterwards.
    /// </summary>
    [SerializeField, HawkReadOnly] private int seedIterations = 0;

    /// <summary>
    /// Rebuilt at the start of every attempt; before the first generation it has zero size.
    /// </summary>
    private Bounds mapBounds;
    /// <summary>
    /// Recreated from the seed on every attempt and used for every layout choice, so Generate
    /// relies on reseeding with the validated seed to rebuild the layout it accepted.
    /// </summary>
    private System.Random random;
    /// <summary>
    /// SpawnFires and SpawnWobblies count its amounts down as they place objects, so a repeat call
    /// only spawns what is left of those amounts.
    /// </summary>
    private SpaceRescueDungeonGeneratorInfo info;

    /// <summary>
    /// Every room of the current attempt, corridors included, in spawn order; index 0 is the start
    /// room when one was placed, which ServerTeleportPlayers relies on.
    /// </summary>
    private List<ISpaceRescueDungeonRoom> spawnedRooms = new List<ISpaceRescueDungeonRoom>();
    /// <summary>
    /// Queue of rooms whose doors still need processing; rooms are taken from the front and
    /// appended at the back, giving breadth-first growth.
    /// </summary>
    private List<ISpaceRescueDungeonRoom> processingRooms = new List<ISpaceRescueDungeonRoom>();
    /// <summary>
    /// Corridor rooms, used to prevent a corridor from choosing another corridor and to find
    /// dead-end corridors for pruning.
    /// </summary>
    private HashSet<ISpaceRescueDungeonRoom> corridorRooms = new HashSet<ISpaceRescueDungeonRoom>();

    /// <summary>
    /// Non-corridor rooms only; its count is compared with maxRoomsAdjusted before every door is
    /// filled.
    /// </summary>
    private List<ISpaceRescueDungeonRoom> actualRooms = new List<ISpaceRescueDungeonRoom>();
    private int maxRoomsAdjusted;
    private int maxDepthAdjusted;

    /// <summary>
    /// Objects placed by SpawnFires and SpawnWobblies, kept so a repeat spawn or ClearRooms can
    /// remove them.
    /// </summary>
    private List<BurningFlame> burningFlames = new List<BurningFlame>();
    private List<DynamicObject> wobblies = new List<DynamicObject>();

    /// <summary>
    /// Raised at the end of SpawnFires with the flames it placed, which can be an empty array.
    /// </summary>
    public event Action <SpaceRescueDungeonGenerator, BurningFlame[]> onFlamesSpawned;

    /// <summary>
    /// Gathered from child components in ServerGenerate; a layout is valid only if every one of
    /// them accepts it, and any layout is valid when there are none.
    /// </summary>
    private SpaceRescueDungeonGeneratorRequirement[] requirements;

    /// <summary>
    /// Clears generated rooms, flames and wobblies so they do not outlive the generator.
    /// </summary>
    protected override void OnDestroy()
    {
        base.OnDestroy();
        ClearRooms();
    }

    /// <summary>
    /// Adjusts the limits for player count, gathers requirements and runs Generate; in play mode it
    /// returns false without generating on clients. Example: playerCount 0 or 1 gives difficulty 0,
    /// so the base limits apply unchanged.
    /// </summary>
    public bool ServerGenerate(SpaceRescueDungeonGeneratorInfo info)
    {
        this.info = info;

        int difficulty = Mathf.Max(info.playerCount, 1) - 1;
        maxRoomsAdjusted = maxRooms + (int)(difficulty * playerMaxRoomMultiplier);
        maxDepthAdjusted = maxDepth + (int)(difficulty * playerMaxDepthMultiplier);

        requirements = GetComponentsInChildren<SpaceRescueDungeonGeneratorRequirement>();

        if (Application.isPlaying)
        {
            if (networkObject == null || !networkObject.IsServer())
            {
                return false;
            }

            // The tick count is cast to int, keeping only its low 32 bits, so each play session
            // starts from a different seed.
            return Generate((int)System.DateTime.Now.Ticks);
        }
        //Just for Editor Mode (For quick testing rooms)
        else
        {
            return Generate(editorTestSeed);
        }
    }

    /// <summary>
    /// Server-only teardown of everything ClearRooms tracks; clients return immediately.
    /// </summary>
    public void ServerDestroy()
    {
        if (networkObject == null || !networkObject.IsServer())
        {
            return;
        }
        ClearRooms();
    }

    /// <summary>
    /// Teleports every given player through the start room's SpaceRescueDungeonRoomStart component;
    /// does nothing if no room was spawned or the start room lacks that component.
    /// </summary>
    public void ServerTeleportPlayers(List <PlayerController> controllers)
    {
        if (spawnedRooms.Count <= 0 || spawnedRooms[0] == null)
        {
            return;
        }

        // The double negation uses Unity's overloaded bool conversion, so a destroyed start room
        // is treated like a missing one.
        if (spawnedRooms[0] is MonoBehaviour monoBehaviour && !!monoBehaviour)
        {
            SpaceRescueDungeonRoomStart startRoom = monoBehaviour.GetComponent<SpaceRescueDungeonRoomStart>();

            if (!!startRoom)
            {
                foreach (var controller in controllers)
                {
                    startRoom.ServerTeleportCharacter(controller);
                }
            }
        }
    }

    /// <summary>
    /// Runs two passes over the rooms in list order with a generator seeded from the layout seed:
    /// first IDs and interiors, then sound and power propagation. Lighting starts only after every
    /// room has been through RandomizeInterior, so propagation into a neighbour sees that neighbour
    /// after its randomization.
    /// </summary>
    internal void GenerateInterior(List<ISpaceRescueDungeonRoom> rooms, int seed)
    {
        System.Random rnd = new System.Random(seed);

        // IDs are handed out consecutively from 10000 in list order, so the start room gets 10000
        // when it is first in the list.
        int id = 10000;
        foreach (ISpaceRescueDungeonRoom room in rooms)
        {
            if (room is SpaceRescueDungeonRoom srdr && !!srdr)
            {
                srdr.SetRoomUniqueID(id++);
                srdr.RandomizeInterior(rnd);
            }
        }

        List<SpaceRescueDungeonRoomPower> powers = new List<SpaceRescueDungeonRoomPower>();
        foreach (ISpaceRescueDungeonRoom room in rooms)
        {
            if (room is SpaceRescueDungeonRoom srdr && !!srdr)
            {
                powers.Clear();
                srdr.GenerateSoundRoom();
                // The list is cleared and refilled per room so each power source is handled with
                // the room that contains it as the starting room.
                srdr.GetComponentsInChildren(powers);
                foreach (SpaceRescueDungeonRoomPower power in powers)
                {
                    GeneratePowerLighting(power, srdr);
                }
            }
        }

        // Lights are started only after every power source has registered with them.
        foreach (SpaceRescueDungeonRoomLight light in GetComponentsInChildren<SpaceRescueDungeonRoomLight>())
        {
            light.StartLightSystem();
        }
    }

    /// <summary>
    /// A fresh visited set per power source means each source reaches every connected room once,
    /// independent of the other sources.
    /// </summary>
    private void GeneratePowerLighting(SpaceRescueDungeonRoomPower power, SpaceRescueDungeonRoom startRoom)
    {
        HashSet<SpaceRescueDungeonRoom> checkedRooms = new HashSet<SpaceRescueDungeonRoom>();
        GeneratePowerLighting_Internal(power, 0, startRoom, checkedRooms);
    }

    private List<SpaceRescueDungeonRoomLight> lightCache = new List<SpaceRescueDungeonRoomLight>();

    /// <summary>
    /// Depth-first walk across door connections that hands each light in a reached room the power
    /// source and the number of door hops from the source's room: 0 for its own room, 1 for a
    /// direct neighbour, and so on.
    /// </summary>
    private void GeneratePowerLighting_Internal(SpaceRescueDungeonRoomPower power, int depthIndex, SpaceRescueDungeonRoom room, HashSet<SpaceRescueDungeonRoom> checkedRooms)
    {
        if (!room)
        {
            return;
        }

        // Doors link both ways between parent and child, so without this visited check the walk
        // would step straight back into the room it came from.
        if (!checkedRooms.Add(room))
        {
            return;
        }

        lightCache.Clear();
        room.GetComponentsInChildren(lightCache);

        foreach (SpaceRescueDungeonRoomLight light in lightCache)
        {
            light.AddClosestPower(depthIndex, power);
        }

        // The cast selects the interface's GetDungeonDoors, since the walk follows connections
        // through that interface.
        foreach (ISpaceRescueDungeonDoor door in ((ISpaceRescueDungeonRoom)room).GetDungeonDoors())
        {
            SpaceRescueDungeonRoom spaceRescueDungeonRoom = door.GetConnectedRoom() as SpaceRescueDungeonRoom;
            if (!!spaceRescueDungeonRoom)
            {
                GeneratePowerLighting_Internal(power, depthIndex + 1, spaceRescueDungeonRoom, checkedRooms);
            }
        }
    }

    /// <summary>
    /// Tries seeds startSeed, startSeed + 1, and so on, up to 1000 simulated attempts, stopping at
    /// the first layout every requirement accepts. When none pass it returns false and leaves the
    /// last simulated attempt's rooms in the lists.
    /// </summary>
    private bool Generate(int startSeed)
    {
        bool bValid = false;

        const int MaxIterations = 1000;
        int iterations = 0;

        for (; iterations < MaxIterations; iterations++)
        {
            Generate_Internal(startSeed + iterations);
            if (IsAValidRoom(spawnedRooms, actualRooms))
            {
                bValid = true;
                break;
            }
        }

        if (bValid)
        {
            // Play mode always builds the real dungeon; edit mode builds it unless bSimulateOnly
            // is set.
            if (Application.isPlaying || !bSimulateOnly)
            {
                int seed = startSeed + iterations;

                // Rebuilds the validated seed with real instances, replacing the fake rooms left
                // by the simulated pass.
                Generate_Internal(seed, false);

                if (TryGetComponent(out SpaceRescueDungeonNetwork network))
                {
                    // The room list and the seed are sent together after the real rooms exist.
                    network.ServerSendRooms(spawnedRooms, seed);
                }

                GenerateInterior(spawnedRooms, seed);
                // Batching runs last so interior objects placed by GenerateInterior are included.
                StaticBatch();
            }
        }

        // Example: if the third seed passes, iterations is 2 and this records 3; after 1000
        // failures it records 1001.
        seedIterations = iterations + 1;
        return bValid;
    }

    /// <summary>
    /// One full attempt: clear state, reseed, place the start room, grow the layout breadth-first,
    /// then prune corridors that lead nowhere. With bSimulate true every room is a fake room and
    /// nothing is instantiated.
    /// </summary>
    private void Generate_Internal(int seed, bool bSimulate = true)
    {
        ClearRooms();

        random = new System.Random(seed);

        mapBounds = new Bounds(transform.position, new Vector3(mapSizeWidth, mapSizeHeight, mapSizeLength));
        // With no connection door, SpawnRoom places the start room at the map centre with identity
        // rotation.
        ISpaceRescueDungeonRoom prefab = generatorRules.GetRndStartRoom(random);
        if (prefab != null)
        {
            ISpaceRescueDungeonRoom startRoom = SpawnRoom(prefab, null, false, bSimulate);
            if (startRoom != null)
            {
                startRoom.SetDepth(0);
            }
        }

        // Rooms created while processing are appended to the queue, so rooms are handled in order
        // of non-decreasing depth.
        while (processingRooms.Count > 0)
        {
            ISpaceRescueDungeonRoom room = processingRooms[0];
            processingRooms.RemoveAt(0);
            ProcessRoom(room, bSimulate);
        }

        // Iterates a snapshot because DestroyRoom removes entries from corridorRooms. A corridor
        // with fewer than two connected doors has only its parent link or nothing, so it leads
        // nowhere; every neighbour door still pointing at it is cleared before it is destroyed.
        foreach (ISpaceRescueDungeonRoom corridorRoom in corridorRooms.ToArray())
        {
            if (!CheckIfRoomBranches(corridorRoom))
            {
                foreach (ISpaceRescueDungeonDoor door in corridorRoom.GetDungeonDoors())
                {
                    if (door.IsConnectedToARoom())
                    {
                        foreach (ISpaceRescueDungeonDoor connectedRoom in door.GetConnectedRoom().GetDungeonDoors())
                        {
                            if (connectedRoom.GetConnectedRoom() == corridorRoom)
                            {
                                connectedRoom.SetConnectedRoom(null);
                            }
                        }
                    }
                }
                DestroyRoom(corridorRoom);
            }
        }
    }

    /// <summary>
    /// Server- and play-mode-only. Removes previously spawned wobblies, collects rooms whose rescue
    /// component can still take one, then repeatedly picks a random room and a random prefab until
    /// the amount runs out or no room can take more.
    /// </summary>
    public void SpawnWobblies()
    {
        if (wobbliesPrefabs == null || wobbliesPrefabs.Length <= 0)
        {
            return;
        }

        if (!Application.isPlaying || networkObject == null || !networkObject.IsServer())
        {
            return;
        }

        foreach (DynamicObject wobbly in wobblies)
        {
            if (!!wobbly)
            {
                VanishComponent.VanishAndDestroy(wobbly.gameObject);
            }
        }
        wobblies.Clear();

        List<SpaceRescueDungeonRoomRescueWobbly> rooms = new List<SpaceRescueDungeonRoomRescueWobbly>();
        foreach (SpaceRescueDungeonRoom room in spawnedRooms)
        {
            // Searches the whole room hierarchy for the rescue component, while SpawnFires only
            // looks at the room's root object.
            SpaceRescueDungeonRoomRescueWobbly wobbly = room.GetComponentInChildren<SpaceRescueDungeonRoomRescueWobbly>();
            if (!!wobbly && wobbly.CanSpawnWobblies())
            {
                rooms.Add(wobbly);
            }
        }

        while (info.amountOfWobblies > 0 && rooms.Count > 0)
        {
            int roomIndex = random.Next(0, rooms.Count);
            SpaceRescueDungeonRoomRescueWobbly wobblyRoom = rooms[roomIndex];
            int wobblyPrefabIndex = random.Next(0, wobbliesPrefabs.Length);
            DynamicObject spawnedWobbly = wobblyRoom.SpawnWobbly(wobbliesPrefabs[wobblyPrefabIndex]);
            if (!!spawnedWobbly)
            {
                // With an override set, the bodysuit, long-sleeve shirt and pants are randomized
                // from it; otherwise a random-clothes component is added instead.
                if (!!overrideClothing)
                {
                    CharacterCustomize customize = spawnedWobbly.GetComponent<CharacterCustomize>();
                    if (!!customize)
                    {
                        customize.RndClothing(ClothingSelectionType.Bodysuit, overrideClothing);
                        customize.RndClothing(ClothingSelectionType.LongSleeveShirt, overrideClothing);
                        customize.RndClothing(ClothingSelectionType.Pants, overrideClothing);
                    }
                }
                else
                {
                    spawnedWobbly.gameObject.AddComponent<CharacterNPCRandomClothes>();
                }
                wobblies.Add(spawnedWobbly);
            }
            // A room that cannot take more is dropped from the candidates, so the loop never picks
            // it again.
            if (!wobblyRoom.CanSpawnWobblies())
            {
                rooms.RemoveSwapBack(roomIndex);
            }
            // The amount drops on every pass, even when SpawnWobbly returned nothing, so failed
            // spawns still use up the amount and the loop always ends.
            info.amountOfWobblies--;
        }
    }

    /// <summary>
    /// Same pattern as SpawnWobblies for flames: clear old flames, gather rooms that can burn,
    /// place random flame prefabs in random rooms until the amount or the candidates run out, then
    /// raise onFlamesSpawned.
    /// </summary>
    public void SpawnFires()
    {
        if (burningFlamePrefabs == null || burningFlamePrefabs.Length <= 0)
        {
            return;
        }

        if (!Application.isPlaying || networkObject == null || !networkObject.IsServer())
        {
            return;
        }

        foreach (BurningFlame flame in burningFlames)
        {
            if (!!flame)
            {
                VanishComponent.VanishAndDestroy(flame.gameObject);
            }
        }
        burningFlames.Clear();

        List <SpaceRescueDungeonRoomFire> rooms = new List<SpaceRescueDungeonRoomFire>();
        foreach (SpaceRescueDungeonRoom room in spawnedRooms)
        {
            SpaceRescueDungeonRoomFire fireRoom = room.GetComponent<SpaceRescueDungeonRoomFire>();
            if (!!fireRoom && fireRoom.CanSpawnFires())
            {
                rooms.Add(fireRoom);
            }
        }

        while (info.amountOfFires > 0 && rooms.Count > 0)
        {
            int roomIndex = random.Next(0, rooms.Count);
            SpaceRescueDungeonRoomFire fireRoom = rooms[roomIndex];
            int burningFlameIndex = random.Next(0, burningFlamePrefabs.Length);
            BurningFlame spawnedFire = fireRoom.SpawnFire(burningFlamePrefabs[burningFlameIndex]);
            if (!!spawnedFire)
            {
                burningFlames.Add(spawnedFire);
            }
            if (!fireRoom.CanSpawnFires())
            {
                rooms.RemoveSwapBack(roomIndex);
            }
            // Counts down on every pass whether or not a flame appeared, which also guarantees the
            // loop ends.
            info.amountOfFires--;
        }

        onFlamesSpawned?.Invoke(this, burningFlames.ToArray());
    }

    /// <summary>
    /// Fills each open door of one room. A door gets a child only while the room is below the depth
    /// limit and the non-corridor room count is below its cap; that count is rechecked for every
    /// door because each placement can raise it.
    /// </summary>
    private void ProcessRoom(ISpaceRescueDungeonRoom room, bool bSimulate)
    {
        int depth = room.GetDepth();
        bool bForceEnd = depth >= maxDepthAdjusted;

        currentDepth = Mathf.Max(currentDepth, depth);

        // Corridors never roll for a corridor child, so regular generation cannot chain two
        // corridors; only the fallback below can.
        bool bPotentialCorridor = !corridorRooms.Contains(room);

        ISpaceRescueDungeonDoor[] doors = room.GetDungeonDoors();
        for (int i = 0; i < doors.Length; i++)
        {
            bool bReachedRoomLimit = actualRooms.Count >= maxRoomsAdjusted;
            if (!bForceEnd && !bReachedRoomLimit)
            {
                if (doors[i] != null && !doors[i].IsConnectedToARoom() && doors[i].IsAllowedToBeADoor(random))
                {
                    ISpaceRescueDungeonRoom prefab = GetNextPrefab(depth, random, bPotentialCorridor, out bool bCorridor, out SpaceRescueDungeonGeneratorRule rule);
                    if (prefab != null)
                    {
                        // The loop runs while attempts is 0 through 5, giving up to six placement
                        // tries, each with a freshly drawn prefab after a failure.
                        const int MaxAttempts = 5;
                        int attempts = 0;
                        ISpaceRescueDungeonRoom newRoom = null;
                        while (newRoom == null && attempts <= MaxAttempts)
                        {
                            if (prefab != null)
                            {
                                newRoom = SpawnRoom(prefab, doors[i], bCorridor, bSimulate);
                            }

                            attempts++;
                            if (newRoom == null)
                            {
                                prefab = GetNextPrefab(depth, random, bPotentialCorridor, out bCorridor, out rule);
                            }
                        }

                        //Fall back to corridor if fail
                        if (newRoom == null)
                        {
                            // Clearing the rule keeps the fallback corridor from decrementing the
                            // rule of the prefab that failed to fit.
                            rule = null;
                            prefab = generatorRules.GetRndCorridorRoom(random);
                            if (prefab != null)
                            {
                                bCorridor = true;
                                newRoom = SpawnRoom(prefab, doors[i], bCorridor, bSimulate);
                            }
                        }

                        if (newRoom != null)
                        {
                            if (bCorridor)
                            {
                                corridorRooms.Add(newRoom);
                            }
                            else if (rule != null)
                            {
                                // Only regular rooms picked by a rule use it up; corridors never
                                // decrement a rule.
                                rule.Decrement();
                            }
                            newRoom.SetDepth(depth + 1);
                        }

                        doors[i].SetConnectedRoom(newRoom);
                        doors[i].SetIsParent(true);
                    }
                    else
                    {
                        // No prefab means the rules offered nothing here, so the door is closed
                        // and not marked as a parent.
                        doors[i].SetConnectedRoom(null);
                        doors[i].SetIsParent(false);
                    }
                }
            }
            else if (doors[i] != null && !doors[i].IsConnectedToARoom())
            {
                doors[i].SetConnectedRoom(null);
                doors[i].SetIsParent(false);
            }
        }
    }

    /// <summary>
    /// The corridor roll consumes a random draw only when a corridor is allowed, because of the
    /// short-circuit. Example: with corridorChance 0.3, a draw of 0.25 yields a corridor and a draw
    /// of 0.4 asks the rules for a room at this depth.
    /// </summary>
    private ISpaceRescueDungeonRoom GetNextPrefab(int currentDepth, System.Random random, bool bPotentiallyCorridor, out bool bIsPrefabCorridor, out SpaceRescueDungeonGeneratorRule rule)
    {
        rule = null;
        if (bPotentiallyCorridor && random.NextDouble() <= corridorChance)
        {
            bIsPrefabCorridor = true;
            return generatorRules.GetRndCorridorRoom(random);
        }
        else
        {
            bIsPrefabCorridor = false;
            return generatorRules.GetRndRoom(currentDepth, random, out rule);
        }
    }

    /// <summary>
    /// Picks a random door of the prefab, turns the room so that door faces the connection door,
    /// and shifts the room so the two doors meet. It then rejects placements that leave the map or
    /// overlap existing rooms, and finally creates a networked instance, an editor instance or a
    /// fake room and registers it for processing.
    /// </summary>
    private ISpaceRescueDungeonRoom SpawnRoom(ISpaceRescueDungeonRoom roomPrefab, ISpaceRescueDungeonDoor connectionDoor, bool bIsCorridor, bool bSimulateTest = false)
    {
        if (roomPrefab == null)
        {
            return null;
        }

        bool bPlaying = Application.isPlaying;

        Vector3 roomPosition = mapBounds.center;
        Quaternion roomPrefabRotation = Quaternion.identity;

        const int InvalidIndex = -1;
        int outIndex = InvalidIndex;
        MonoBehaviour newRoomPrefabMono = roomPrefab as MonoBehaviour;
        if (connectionDoor != null)
        {
            Vector3 connectedDoorDirection = connectionDoor.GetDoorForward();

            if (!!newRoomPrefabMono)
            {
                // Resetting the prefab's transform makes the door position and rotation read below
                // relative to an unmoved, unrotated room.
                newRoomPrefabMono.transform.position = Vector3.zero;
                newRoomPrefabMono.transform.rotation = Quaternion.identity;
            }

            ISpaceRescueDungeonDoor newRoomDoor = roomPrefab.GetRandomDoor(random, out outIndex);
            if (newRoomDoor == null)
            {
                Debug.LogError("No door found in Room prefab " + roomPrefab.GetRoomName());
                return null;
            }
            // LookRotation of the reversed connection direction is the facing the new door must
            // have; multiplying by the inverse of that door's rotation inside the room turns the
            // whole room so the chosen door ends up with that facing.
            roomPrefabRotation = Quaternion.Inverse(newRoomDoor.GetDoorLocalRotation()) * Quaternion.LookRotation(-connectedDoorDirection, Vector3.up);

            Vector3 doorOffset = roomPrefabRotation * newRoomDoor.GetDoorPosition();
            // Example: with the connection door at (10,0,0) and the rotated door offset at
            // (-5,0,0), the room origin lands at (15,0,0), which puts its door exactly on the
            // connection point.
            roomPosition = connectionDoor.GetDoorPosition() - doorOffset;
        }

        // The fit is checked before anything is created, so a rejected placement leaves no object
        // behind.
        if (!CheckIfFree(roomPosition, roomPrefabRotation, roomPrefab))
        {
            return null;
        }

        ISpaceRescueDungeonRoom roomInstance = null;

        if (!bSimulateTest)
        {
            if (bPlaying)
            {
                roomInstance = HawkNetworkManager.DefaultInstance.InstantiateNetworkPrefab(newRoomPrefabMono.gameObject, roomPosition, roomPrefabRotation) as SpaceRescueDungeonRoom;
                if (roomInstance is SpaceRescueDungeonRoom room && !!room)
                {
                    // Parenting under the generator lets ClearRooms, StaticBatch and the child
                    // searches in GenerateInterior find the room.
                    room.transform.parent = transform;
                }
            }
            else
            {
                GameObject instance = Instantiate(newRoomPrefabMono.gameObject, roomPosition, roomPrefabRotation, transform);
                if (!!instance)
                {
                    // Edit-mode instances and their direct children are marked not editable in the
                    // Inspector.
                    instance.hideFlags |= HideFlags.NotEditable;

                    foreach (Transform child in instance.transform)
                    {
                        child.gameObject.hideFlags |= HideFlags.NotEditable;
                    }
                    roomInstance = instance.GetComponent<ISpaceRescueDungeonRoom>();
                }
            }
        }
        else
        {
            // Simulation uses a fake room that copies the prefab's geometry and doors at this pose
            // without creating a scene object.
            roomInstance = new SpaceRescueDungeonGeneratorFakeRoom(roomPrefab as SpaceRescueDungeonRoom, roomPosition, roomPrefabRotation);
        }

        if (roomInstance != null)
        {
            // outIndex is set only when placing through a connection door, so the start room is
            // skipped. The chosen door links back to the parent and is marked non-parent, making
            // the connection two-way.
            if (outIndex >= 0)
            {
                ISpaceRescueDungeonRoom parentRoom = connectionDoor.GetParentRoom();
                if (parentRoom != null)
                {
                    roomInstance.GetDungeonDoors()[outIndex].SetConnectedRoom(parentRoom);
                    roomInstance.GetDungeonDoors()[outIndex].SetIsParent(false);
                }
            }

            if (!bIsCorridor)
            {
                actualRooms.Add(roomInstance);
            }

            spawnedRooms.Add(roomInstance);
            // Every spawned room is queued, including the start room placed by Generate_Internal.
            processingRooms.Add(roomInstance);
        }

        return roomInstance;
    }

    /// <summary>
    /// Used for pruned corridors: drops the room from the bookkeeping collections and destroys its
    /// object through the network when it has one, otherwise immediately. Fake rooms have no object
    /// and are simply dropped.
    /// </summary>
    private void DestroyRoom(ISpaceRescueDungeonRoom room)
    {
        spawnedRooms.Remove(room);
        processingRooms.Remove(room);
        corridorRooms.Remove(room);

        if (room is SpaceRescueDungeonRoom spaceRescueDungeonRoom && !!spaceRescueDungeonRoom)
        {
            if (spaceRescueDungeonRoom.networkObject != null)
            {
                spaceRescueDungeonRoom.networkObject.Destroy();
            }
            else
            {
                DestroyImmediate(spaceRescueDungeonRoom.gameObject);
            }
        }
    }

    /// <summary>
    /// Returns true once two connected doors are found. The link back to the parent counts, so a
    /// corridor with its parent plus one child is kept, while one with only its parent link is not.
    /// </summary>
    private bool CheckIfRoomBranches(ISpaceRescueDungeonRoom room)
    {
        int childCount = 0;
        foreach (ISpaceRescueDungeonDoor door in room.GetDungeonDoors())
        {
            if (door.IsConnectedToARoom())
            {
                childCount++;
                if (childCount > 1)
                {
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Bounds are axis-aligned, so having both the min and max corners inside the map means the
    /// whole box is inside. Each placement is then compared with every spawned room, skipping only
    /// the room object passed in, which lets OnDrawGizmos check a placed room against the others.
    /// </summary>
    private bool CheckIfFree(Vector3 position, Quaternion rotation, ISpaceRescueDungeonRoom room)
    {
        Bounds roomBounds = CalculateBounds(position, rotation, room);

        if (!mapBounds.Contains(roomBounds.min) || !mapBounds.Contains(roomBounds.max))
        {
            return false;
        }

        foreach (ISpaceRescueDungeonRoom spawnedRoom in spawnedRooms)
        {
            if (spawnedRoom != room)
            {
                Bounds spawnedRoomBounds = CalculateBounds(spawnedRoom.GetRoomPosition(), spawnedRoom.GetRoomRotation(), spawnedRoom);
                bool overlaps = CheckOverlaps(spawnedRoomBounds, roomBounds);
                if (overlaps)
                {
                    return false;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Resets the rules and debug counters, destroys real rooms (network destroy or Destroy in play
    /// mode, DestroyImmediate in edit mode) along with tracked flames and wobblies, then empties
    /// every list. Fake rooms are not MonoBehaviours and disappear when the lists are cleared.
    /// </summary>
    private void ClearRooms()
    {
        generatorRules.Init();
        currentDepth = 0;
        seedIterations = 0;

        foreach (ISpaceRescueDungeonRoom room in spawnedRooms)
        {
            if (room is SpaceRescueDungeonRoom mono && !!mono)
            {
                if (Application.isPlaying)
                {
                    if (mono.networkObject != null)
                    {
                        mono.networkObject.Destroy();
                    }
                    else
                    {
                        Destroy(mono.gameObject);
                    }
                }
                else
                {
                    DestroyImmediate(mono.gameObject);
                }
            } 
        }

        foreach (BurningFlame flame in burningFlames)
        {
            if (!!flame)
            {
                flame.networkObject.Destroy();
            }
        }

        foreach (DynamicObject wobbly in wobblies)
        {
            if (!!wobbly)
            {
                wobbly.networkObject.Destroy();
            }
        }

        burningFlames.Clear();
        processingRooms.Clear();
        spawnedRooms.Clear();
        corridorRooms.Clear();
        wobblies.Clear();
        actualRooms.Clear();
    }

    /// <summary>
    /// Rotates the shrunk size and takes absolute values because rotation can turn components
    /// negative. Example: size (10,4,6) scaled to (9.5,3.8,5.7) and yawed 90 degrees becomes
    /// (5.7,3.8,-9.5), then (5.7,3.8,9.5). The centre offset is rotated and added to the position.
    /// </summary>
    private Bounds CalculateBounds(Vector3 position, Quaternion rotation, ISpaceRescueDungeonRoom room)
    {
        //Slightly lower the overlap size to avoid bounds to collide perfectly while touching
        Vector3 rotatedSize = rotation * (room.GetSize() * 0.95f);
        rotatedSize.x = Math.Abs(rotatedSize.x);
        rotatedSize.y = Math.Abs(rotatedSize.y);
        rotatedSize.z = Math.Abs(rotatedSize.z);

        return new Bounds(position + (rotation * room.GetCenter()), rotatedSize);
    }

    /// <summary>
    /// Bounds.Intersects also reports boxes that only touch, which is why CalculateBounds shrinks
    /// room sizes first.
    /// </summary>
    private bool CheckOverlaps(Bounds a, Bounds b)
    {
        return a.Intersects(b);
    }

    /// <summary>
    /// Checks every requirement against the whole layout, both room lists and the generation info;
    /// a null or empty requirement set accepts any layout.
    /// </summary>
    private bool IsAValidRoom(List<ISpaceRescueDungeonRoom> spawnedRooms, List<ISpaceRescueDungeonRoom> actualRooms)
    {
        if (requirements != null)
        {
            foreach (SpaceRescueDungeonGeneratorRequirement requirement in requirements)
            {
                if (!requirement.IsRequirementsMet(spawnedRooms, actualRooms, info))
                {
                    return false;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Collects every static renderer object under the generator and combines them with the
    /// generator as root; shadows are turned off on all renderers, static or not.
    /// </summary>
    internal void StaticBatch()
    {
        List<GameObject> objectsToCombine = new List<GameObject>();
        foreach (Renderer node in transform.gameObject.GetComponentsInChildren<Renderer>())
        {
            if (node.gameObject.isStatic)
            {
                objectsToCombine.Add(node.gameObject);
            }

            // Disable shadow renderer
            node.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            node.receiveShadows = false;
        }

        StaticBatchingUtility.Combine(objectsToCombine.ToArray(), transform.gameObject);
    }

    #region Debug
    /// <summary>
    /// Returns the live list rather than a copy, so callers see later changes and their changes
    /// affect the generator.
    /// </summary>
    internal List<ISpaceRescueDungeonRoom> GetSpawnedRooms()
    {
        return spawnedRooms;
    }

    internal List<DynamicObject> GetWobblies()
    {
        return wobblies;
    }

    /// <summary>
    /// A fixed seed gives each list position the same colour every frame. A room is drawn red when
    /// CheckIfFree rejects it, meaning it leaves the map or overlaps another room; the map box is
    /// drawn with the size of the last built mapBounds.
    /// </summary>
    private void OnDrawGizmos()
    {
        System.Random rnd = new System.Random(10101);
        foreach (ISpaceRescueDungeonRoom room in spawnedRooms)
        {
            if (room != null)
            {
                Color color = new Color((float)rnd.NextDouble(), (float)rnd.NextDouble(), (float)rnd.NextDouble(), 1);
                Bounds bounds = CalculateBounds(room.GetRoomPosition(), room.GetRoomRotation(), room);
                if (!CheckIfFree(room.GetRoomPosition(), room.GetRoomRotation(), room))
                {
                    color = Color.red;
                }
                DrawRoomBounds(bounds, color);
            }
        }

        Gizmos.color = Color.red * 0.5f;
        Gizmos.DrawWireCube(transform.position, mapBounds.size);
    }

    /// <summary>
    /// Draws the twelve box edges with a duration of 0, so they last one frame and are redrawn on
    /// every gizmo pass.
    /// </summary>
    private void DrawRoomBounds(Bounds b, Color color)
    {
        // Define the 8 corners of the bounding box
        Vector3 p1 = new Vector3(b.min.x, b.min.y, b.min.z); // Bottom front left
        Vector3 p2 = new Vector3(b.max.x, b.min.y, b.min.z); // Bottom front right
        Vector3 p3 = new Vector3(b.max.x, b.min.y, b.max.z); // Bottom back right
        Vector3 p4 = new Vector3(b.min.x, b.min.y, b.max.z); // Bottom back left

        Vector3 p5 = new Vector3(b.min.x, b.max.y, b.min.z); // Top front left
        Vector3 p6 = new Vector3(b.max.x, b.max.y, b.min.z); // Top front right
        Vector3 p7 = new Vector3(b.max.x, b.max.y, b.max.z); // Top back right
        Vector3 p8 = new Vector3(b.min.x, b.max.y, b.max.z); // Top back left

        // Bottom face (xz plane at y = min.y)
        Debug.DrawLine(p1, p2, color, 0); // Bottom front left to bottom front right
        Debug.DrawLine(p2, p3, color, 0); // Bottom front right to bottom back right
        Debug.DrawLine(p3, p4, color, 0); // Bottom back right to bottom back left
        Debug.DrawLine(p4, p1, color, 0); // Bottom back left to bottom front left

        // Top face (xz plane at y = max.y)
        Debug.DrawLine(p5, p6, color, 0); // Top front left to top front right
        Debug.DrawLine(p6, p7, color, 0); // Top front right to top back right
        Debug.DrawLine(p7, p8, color, 0); // Top back right to top back left
        Debug.DrawLine(p8, p5, color, 0); // Top back left to top front left

        // Connect bottom and top faces (vertical lines)
        Debug.DrawLine(p1, p5, color, 0); // Bottom front left to top front left
        Debug.DrawLine(p2, p6, color, 0); // Bottom front right to top front right
        Debug.DrawLine(p3, p7, color, 0); // Bottom back right to top back right
        Debug.DrawLine(p4, p8, color, 0); // Bottom back left to top back left
    }
    #endregion
}

/// <summary>
/// Stands in for a room during simulated attempts, holding the prefab's centre, size, depth and
/// name plus the candidate position and rotation, so placement and overlap checks need no scene
/// object.
/// </summary>
[System.Serializable]
internal class SpaceRescueDungeonGeneratorFakeRoom : ISpaceRescueDungeonRoom
{
    private Vector3 center;
    private Vector3 size;
    private int depth;
    private ISpaceRescueDungeonDoor[] doors;
    private string name;
    private SpaceRescueDungeonRoom roomPrefab;
    private Vector3 position;
    private Quaternion rotation;

    internal SpaceRescueDungeonGeneratorFakeRoom(SpaceRescueDungeonRoom room, Vector3 position, Quaternion rotation)
    {
        roomPrefab = room;
        center = room.GetCenter();
        size = room.GetSize();
        depth = room.GetDepth();
        name = room.GetRoomName();
        this.position = position;
        this.rotation = rotation;

        // Door data is copied while the prefab is temporarily moved to the candidate pose, so the
        // fake doors capture the door state at that pose; the prefab is then put back at the
        // origin.
        ISpaceRescueDungeonDoor[] originalDoors = ((ISpaceRescueDungeonRoom)room).GetDungeonDoors();

        room.transform.position = position;
        room.transform.rotation = rotation;

        doors = new ISpaceRescueDungeonDoor[originalDoors.Length];
        for (int i = 0; i < doors.Length; i++)
        {
            if (originalDoors[i] is SpaceRescueDungeonDoor door && !!door)
            {
                // Only SpaceRescueDungeonDoor entries are copied; any other entry leaves a null
                // slot at the same index, which keeps door indices aligned with the prefab.
                doors[i] = new SpaceRescueDungeonGeneratorFakeDoor(door);
            }
        }

        room.transform.position = Vector3.zero;
        room.transform.rotation = Quaternion.identity;
    }

    public Vector3 GetCenter()
    {
        return center;
    }

    public int GetDepth()
    {
        // Starts as the prefab's depth and is overwritten through SetDepth once the room has been
        // placed.
        return depth;
    }

    public SpaceRescueDungeonRoom GetRoomPrefab()
    {
        return roomPrefab;
    }

    public ISpaceRescueDungeonDoor[] GetDungeonDoors()
    {
        return doors;
    }

    /// <summary>
    /// Returns null with index -1 when there are no doors; SpawnRoom logs an error and rejects the
    /// room in that case. The picked slot can also be null for a door that was not copied.
    /// </summary>
    public ISpaceRescueDungeonDoor GetRandomDoor(System.Random random, out int index)
    {
        index = -1;

        if (doors == null || doors.Length <= 0)
        {
            return null;
        }

        index = random.Next(0, doors.Length);
        return doors[index];
    }

    public string GetRoomName()
    {
        return name;
    }

    public Vector3 GetRoomPosition()
    {
        // Position and rotation are fixed at construction and are what CheckIfFree and the gizmos
        // use for this room.
        return position;
    }

    public Quaternion GetRoomRotation()
    {
        return rotation;
    }

    public Vector3 GetSize()
    {
        return size;
    }

    public void SetDepth(int depth)
    {
        this.depth = depth;
    }
}
