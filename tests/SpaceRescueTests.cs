/*
 * Drives the rescue job, its ship generator, rooms, levers, lights, fires, wobblies and docking by
 * running scene scripts. Text loads a rescue script by suffix and Until rebuilds it cut before a
 * marker with extra lines appended; the marker must be in the text or Substring throws. Checks
 * either search the whole output for substrings, which keeps them free of line positions, or read
 * fixed indexes from Lines. Variants edit the script with Replace, so a fragment that is missing
 * leaves the base script unchanged.
 */
using System;
using System.Linq;
using FMODUnity;
using UnityEngine;
using Xunit;

public class SpaceRescueTests
{
    static string Text(string name) => Scene.Script("scenes/space-rescue-" + name + ".txt");

    // The scene text up to (not including) marker, then the extra lines.
    static Scene Until(string text, string marker, string extra) =>
        new Scene(text.Substring(0, text.IndexOf(marker, StringComparison.Ordinal)) + extra);

    /// <summary>
    /// Splits on '\n' alone, without removing carriage returns.
    /// </summary>
    static string[] Lines(Scene scene) => scene.Output.Split('\n');

    [Fact]
    public void JobRunsFromDispenserToPayout()
    {
        var scene = Scene.File("scenes/space-rescue-job.txt");

        // The job summary counts both fires, the one wobbly and the power, and the payout goes to
        // the player.
        Assert.Contains("Fires 2/2, wobblies 1/1, power 0/1", scene.Output);
        Assert.Contains("clothingPrimaryColor=RGBA(1.000, 0.500, 0.000, 1.000)", scene.Output);
        Assert.Contains("jobState=Escape, flamesCount=2, flamesCountOutOf=2, wobbliesCount=1, wobbliesCountOutOf=1, returnPowerToShip=1, returnPowerToShipOutOf=1, bTriggeredUndocking=True", scene.Output);
        Assert.Contains("RescueJob(Clone): Player completed the job\nReward: 16 money to Player", scene.Output);
        // Afterwards the player is at z -50 and has no clothing pieces.
        Assert.Contains("PlayerCharacter.position = (0.00, 0.00, -50.00)\nPlayerCharacter.CharacterCustomize.pieces = []", scene.Output);
    }

    [Fact]
    public void ServerBuildsTheShipOnceSoTheJobLogsNoError()
    {
        // Cutting before the fires lets only setup and generation run, and their output must
        // contain no Error.
        var scene = Until(Text("job"), "# The fires.", "");

        Assert.DoesNotContain("Error", scene.Output);
    }

    [Fact]
    public void JobFailsWhenTheShipHasFewerRescuePointsThanWobblies()
    {
        // Needing two wobbly rescue points while the ship has fewer fails the job before RescueJob
        // is printed.
        var scene = Until(Text("job").Replace("wobblyRescueCount 1", "wobblyRescueCount 2"), "print RescueJob", "");

        Assert.Contains("Player failed the job (There is not enough rescue points)", scene.Output);
    }

    [Fact]
    public void JobFailsForAPlayerWhoRespawns()
    {
        // The respawn request comes right after setup, before any fire is put out.
        var scene = Until(Text("job"), "# The fires.", "call Player.PlayerController.ClientRequestRespawn -1\nrun 0.1");

        Assert.Contains("Player failed the job (Player respawned)", scene.Output);
    }

    [Fact]
    public void TimeRunningOutBeforeTheEscapeFailsAndPaysNothing()
    {
        // The timer is set to 1 second just after the objective is added, and the 2-second run
        // lets it expire before the escape.
        var scene = Until(Text("job").Replace("add RescueJob JobMissionObjective", "add RescueJob JobMissionObjective\nset RescueJob.JobMissionTimer.timerSeconds 1"), "# The fires.", "run 2");

        Assert.Contains("Player failed the job (time is up)", scene.Output);
        Assert.DoesNotContain("Reward", scene.Output);
    }

    [Fact]
    public void JobFailsWhenNoShipCanBeGenerated()
    {
        // The mission is built inline, and the generator it uses has none of its room lists set in
        // the script, so no ship can be produced.
        var scene = new Scene("object Gen\nadd Gen SpaceRescueDungeonGenerator\nobject Needs Gen\nadd Needs SpaceRescueDungeonGeneratorRequirementSettings\n"
            + "object Mission\nadd Mission SpaceRescueJobMission\nset Mission.SpaceRescueJobMission.generator @Gen.SpaceRescueDungeonGenerator\nplayer Player\nrun 0.02\n"
            + "call Mission.SpaceRescueJobMission.StartJob null [@Player.PlayerController]\nrun 0.1");

        Assert.Contains("Player failed the job (Generation failed to generate a ship)", scene.Output);
    }

    [Fact]
    public void IntroFadesMovesThePlayersAboardInTurnAndLetsThemGo()
    {
        var lines = Lines(Scene.File("scenes/space-rescue-intro-cutscene.txt"));

        Assert.Equal("Intro.SpaceRescueJobCutscene.controllersInCutscene = [Ann; Bob; Cid; Dee]", lines[0]);
        Assert.Equal("FadeCircleEffect.UIFadeCircleEffect.fadeAmount = 1", lines[2]);
        Assert.Equal(new[] { "(1.00, 100.00, 0.00)", "(2.00, 100.00, 0.00)", "(3.00, 100.00, 0.00)", "(1.00, 100.00, 0.00)" }, lines.Skip(3).Take(4).Select(l => l.Split(" = ")[1]));
        Assert.Equal("FadeCircleEffect.UIFadeCircleEffect.fadeAmount = 0", lines[7]);
        Assert.Equal("Intro.SpaceRescueJobCutscene.controllersInCutscene = []", lines[8]);
        Assert.Equal("Ann.PlayerController.cameraFocus = null", lines[9]);
    }

    [Fact]
    public void IntroWithoutAnAnimationStillMovesThePlayersAboard()
    {
        var scene = new Scene(Text("intro-cutscene").Replace("set Intro.SpaceRescueJobCutscene.animation @Intro.Animation\n", ""));

        Assert.Contains("DeeCharacter.position = (1.00, 100.00, 0.00)", scene.Output);
        Assert.Contains("controllersInCutscene = []", scene.Output);
    }

    [Fact]
    public void GeneratorBuildsTheFirstLayoutThatMeetsItsRequirements()
    {
        var scene = Scene.File("scenes/space-rescue-ship-generation.txt");

        // The first seed already meets the requirements, so one iteration is enough.
        Assert.Contains("seedIterations = 1\n", scene.Output);
        // The children list fixes both the rooms built and their order.
        Assert.Contains("children=[Needs; Bridge(Clone); Engine(Clone); Cabin(Clone); Cabin(Clone)]", scene.Output);
        // The engine is one step from the bridge: x 8 and depth 1.
        Assert.Contains("Engine(Clone).position = (8.00, 0.00, 0.00)\nEngine(Clone).SpaceRescueDungeonRoom.depth = 1", scene.Output);
        Assert.Contains("Cabin(Clone).position = (-8.00, 0.00, -0.00)", scene.Output);
    }

    [Theory]
    [InlineData("minRequiredRooms 4", "minRequiredRooms 5")]
    [InlineData("maxRoomCount 1", "maxRoomCount 0")]
    public void GeneratorGivesUpAfterAThousandSeedsWithoutAValidLayout(string setting, string unmeetable)
    {
        // With settings that cannot be met the seed counter reaches 1001 and Gen keeps only Needs
        // as its child.
        var scene = Until(Text("ship-generation").Replace(setting, unmeetable), "print Engine", "");

        Assert.Contains("seedIterations = 1001", scene.Output);
        Assert.Contains("Gen = active=True position=(0.00, 0.00, 0.00) children=[Needs]", scene.Output);
    }

    [Fact]
    public void RoomLimitGrowsByTheRoomMultiplierPerExtraPlayer()
    {
        // Two players with a room limit of 2 and a room multiplier of 1 yield one extra room, and
        // with the per-player requirement set to 0 the minimum stays 3, so three rooms are built.
        var scene = new Scene(Text("ship-generation").Replace("minRequiredRooms 4", "minRequiredRooms 3\nset Needs.SpaceRescueDungeonGeneratorRequirementSettings.perPlayerMultiplier 0")
            .Replace("set $info.playerCount 1", "set $info.playerCount 2\nset Gen.SpaceRescueDungeonGenerator.maxRooms 2\nset Gen.SpaceRescueDungeonGenerator.playerMaxRoomMultiplier 1\nset Gen.SpaceRescueDungeonGenerator.playerMaxDepthMultiplier 0"));

        Assert.Contains("children=[Needs; Bridge(Clone); Engine(Clone); Cabin(Clone)]", scene.Output);
    }

    [Fact]
    public void CorridorsThatLeadNowhereAreRemoved()
    {
        // Every connection tries a corridor, using the cabin as its prefab, and the minimums drop
        // so that a ship of the bridge alone passes.
        var scene = Until(Text("ship-generation").Replace("corridorChance 0", "corridorChance 1").Replace("potentialCorridorsPrefabs []", "potentialCorridorsPrefabs [@Cabin.SpaceRescueDungeonRoom]")
            .Replace("minRequiredRooms 4", "minRequiredRooms 1").Replace("minRoomCount 1", "minRoomCount 0"), "print Engine", "run 0.1\nprint Gen");

        // The corridors lead nowhere and are removed, leaving only the bridge under Gen.
        Assert.EndsWith("Gen = active=True position=(0.00, 0.00, 0.00) children=[Needs; Bridge(Clone)]\n", scene.Output);
    }

    [Fact]
    public void InteriorOpensConnectedDoorsWallsUpTheRestAndPicksItems()
    {
        var lines = Lines(Scene.File("scenes/space-rescue-room-interiors.txt"));

        Assert.Equal(new[] { "False", "False", "True", "False", "False", "True", "False", "True", "False", "True" }, lines.Take(10).Select(l => l.Split("active=")[1].Split(' ')[0]));
        Assert.Equal("Speaker.WobblySoundRoomMultiple.soundRooms = [10001; 10000; 10002]", lines[10]);
    }

    [Fact]
    public void LeverWrongButtonThrowsThePlayerOutAndTheRightOnesPowerTheRoom()
    {
        var lines = Lines(Scene.File("scenes/space-rescue-power-lever.txt"));

        // The wrong button leaves the seat empty and throws the hip along z at 8.53.
        Assert.Equal("Seat.ActionEnterExitInteract.vehicleInfo = {controllersInVehicle=[]}", lines[1]);
        Assert.Equal("Hip.Rigidbody.velocity = (0.00, 0.00, 8.53)", lines[2]);
        Assert.Equal("LeverA.Animation.playing = Pulled", lines[5]);
        Assert.Equal("LeverB.Animation.playing = Pulled", lines[7]);
        Assert.Equal("Seat.SpaceRescueDungeonRoomPower.bPoweredOn = True", lines[8]);
        Assert.EndsWith("children=[]", lines[10]);
    }

    [Fact]
    public void LeverTimeRunningOutAfterTheFirstPullFailsAndDropsTheLever()
    {
        // After the first pull the 5-second wait runs the time out: the seat empties and the lever
        // plays Dropped.
        var scene = Until(Text("power-lever"), "# The wrong button", "press Quicktime_Event_04\nrun 0.2\nrelease Quicktime_Event_04\nrun 5\nprint Seat.ActionEnterExitInteract.vehicleInfo\nprint LeverA.Animation.playing");

        Assert.EndsWith("vehicleInfo = {controllersInVehicle=[]}\nLeverA.Animation.playing = Dropped\n", scene.Output);
    }

    [Fact]
    public void PoweredSeatTakesNoOneIn()
    {
        // Once the seat is powered, interacting with it does not seat the player.
        var scene = new Scene(Text("power-lever") + "\ncall Seat.ActionEnterExitInteract.Interact @Player.PlayerController\nrun 0.2\nprint Seat.ActionEnterExitInteract.vehicleInfo");

        Assert.EndsWith("vehicleInfo = {controllersInVehicle=[]}\n", scene.Output);
    }

    [Fact]
    public void LightsComeOnOnceTheirNearestPowersAreOn()
    {
        var lines = Lines(Scene.File("scenes/space-rescue-room-lights.txt"));

        Assert.Equal("LightB.SpaceRescueDungeonRoomLight.powerAffectingLights = [SeatA; SeatC]", lines[1]);
        Assert.Equal(new[] { "False", "False", "True", "False", "True", "False", "False", "True", "True", "False" }, lines.Skip(2).Take(10).Select(l => l.Split("active=")[1].Split(' ')[0]));
    }

    [Fact]
    public void LightsKeepTheirPowersWhenTheInteriorIsBuiltAgain()
    {
        // Generating RoomC's interior again logs the AddClosestPower error, and the light keeps
        // its earlier power list.
        var scene = new Scene(Text("room-lights").Replace("print LightA", "call Gen.SpaceRescueDungeonGenerator.GenerateInterior [@RoomC.SpaceRescueDungeonRoom] 1\nprint LightA"));

        Assert.Contains("Error: You cannot AddClosestPower when you've already called StartLightSystem", scene.Output);
        Assert.Contains("powerAffectingLights = [SeatA; SeatC]", scene.Output);
    }

    [Fact]
    public void FiresAndAWobblySpawnAndTheDeliveredWobblyIsRescued()
    {
        var lines = Lines(Scene.File("scenes/space-rescue-fires-and-wobblies.txt"));

        Assert.Equal("Gen.SpaceRescueDungeonGenerator.burningFlames = [Flame(Clone); Flame(Clone)]", lines[0]);
        Assert.Equal("Wobbly(Clone) = active=True position=(3.00, 0.00, -3.00) children=[Overalls(Clone); Overalls(Clone); Overalls(Clone)]", lines[2]);
        Assert.Contains("flamesCount=1, flamesCountOutOf=2, wobbliesCount=1", lines[4]);
        Assert.Equal("ShipDock.SpaceRescueWobblyRescuePoint.npc.gameObject.activeSelf = False", lines[3]);
        Assert.Equal("ShipRescued = active=True position=(0.00, 0.00, 0.00) children=[Overalls(Clone); Overalls(Clone); Overalls(Clone)]", lines[6]);
        // After the delivery the wobbly lands under ShipRescued and the generator's list keeps a
        // null entry in its place.
        Assert.Equal("Gen.SpaceRescueDungeonGenerator.wobblies = [null]", lines[7]);
    }

    [Fact]
    public void RescuePointRefusesWhatTheShipDidNotStrand()
    {
        // A kinematic crate stands where the wobbly would be taken, and the script stops before
        // ShipRescued is looked up.
        var scene = Until(Text("fires-and-wobblies").Replace("pos Wobbly(Clone) -3 0 -3", "object Crate\nadd Crate DynamicObject\nadd Crate BoxCollider\nadd Crate Rigidbody\nset Crate.Rigidbody.isKinematic true\npos Crate -3 0 -3"),
            "find ShipRescued", "print ShipDock.SpaceRescueWobblyRescuePoint.npc.gameObject.activeSelf\nprint Gen.SpaceRescueDungeonGenerator.wobblies");

        Assert.Contains("wobbliesCount=0", scene.Output);
        // The crate does not count as rescued: the dock NPC stays hidden and the wobbly stays in
        // the generator's list.
        Assert.EndsWith("activeSelf = False\nGen.SpaceRescueDungeonGenerator.wobblies = [Wobbly(Clone)]\n", scene.Output);
    }

    [Fact]
    public void UsedUpFireRoomsLeaveThePoolSoEveryFireIsLit()
    {
        // Three fires are asked for while the bridge and each cabin offer one spawn point, so
        // every fire must use a different room.
        var scene = new Scene(Text("ship-generation").Replace("prefab Engine", "prefab Flame\nadd Flame BurningFlame\nadd Bridge SpaceRescueDungeonRoomFire\nset Bridge.SpaceRescueDungeonRoomFire.fireSpawnPoints [@BridgeNorth]\nprefab Engine")
            .Replace("object CabinDoor Cabin", "add Cabin SpaceRescueDungeonRoomFire\nset Cabin.SpaceRescueDungeonRoomFire.fireSpawnPoints [@Cabin]\nobject CabinDoor Cabin")
            .Replace("set $info.playerCount 1", "set $info.playerCount 1\nset $info.amountOfFires 3\nset Gen.SpaceRescueDungeonGenerator.burningFlamePrefabs [@Flame.BurningFlame]")
            + "\ncall Gen.SpaceRescueDungeonGenerator.SpawnFires\nprint Gen.SpaceRescueDungeonGenerator.burningFlames");

        // All three flames spawn, so each room that has been used is taken out of the pool.
        Assert.EndsWith("burningFlames = [Flame(Clone); Flame(Clone); Flame(Clone)]\n", scene.Output);
    }

    [Fact]
    public void DockingPlaysForTheJobThenCompletesAndOpensTheDoors()
    {
        var lines = Lines(Scene.File("scenes/space-rescue-docking.txt"));

        // The job is in Docking first, then FireAndRescue once docking completes.
        Assert.Contains("jobState=Docking", lines[1]);
        Assert.Contains("jobState=FireAndRescue", lines[2]);
        Assert.Equal(new[] { "DockDoor.AutomaticDoor.bOpen = False", "DockDoor.AutomaticDoor.bOpen = True" }, lines.Skip(3).Take(2));
        // The docking sequence instance is still playing and the door attaching one-shot has
        // fired.
        Assert.Contains(RuntimeManager.Instances, i => i.Path.EndsWith("DockingSequence") && i.Playing);
        Assert.Contains(RuntimeManager.OneShots, o => o.Path.EndsWith("Docking_DoorAttaching"));
    }

    [Fact]
    public void UndockButtonWorksOnlyArmedAndTheEscapeWaitsForThePlayerInside()
    {
        var lines = Lines(Scene.File("scenes/space-rescue-undock.txt"));

        // The undock button does nothing until armed, then the escape completes only with the
        // player inside.
        Assert.Equal(new[] { "False", "True", "True" }, lines.Take(3).Select(l => l.Split(" = ")[1]));
        Assert.Equal("Mission: Player completed the job", lines[3]);
        Assert.StartsWith("UndockLights = active=True", lines[4]);
    }

    [Fact]
    public void AirlockScreenAndAlarmShowTheObjectivesState()
    {
        var scene = Scene.File("scenes/space-rescue-airlock-screen.txt");

        // Objects are read live: fires done is shown and power not yet done.
        Assert.True(scene["FiresDone"].activeSelf);
        Assert.False(scene["FiresLeft"].activeSelf);
        Assert.False(scene["PowerDone"].activeSelf);
        Assert.Equal(new[] { "True", "False", "False", "True" }, Lines(scene).Skip(3).Take(4).Select(l => l.Split("active=")[1].Split(' ')[0]));
    }

    [Fact]
    public void FlareStopsWhileHeldAndBurnsWhenLetGo()
    {
        var scene = Scene.File("scenes/space-rescue-flare.txt");

        // True, then False while the flare is held, then True after it is let go.
        Assert.Equal(new[] { "True", "False", "True" }, Lines(scene).Take(3).Select(l => l.Split(" = ")[1]));
    }
}
