/*
 * Runs the cube delivery dialogue scene and the arcade cabinet scenes from example/scenes, then
 * checks what they print. A few tests also call components or the network layer directly. Text
 * finds a scene, Variant applies checked search-and-replace edits before building the Scene, and
 * Printed pulls the values printed for one path, in order, for the assertions to compare. Theories
 * pass pairs of old and new text into Variant to run the same scene with one thing changed, such
 * as a removed requirement or a disabled hook.
 */
using System;
using System.IO;
using System.Linq;
using HawkNetworking;
using UnityEngine;
using Xunit;

/// <summary>The cube delivery dialogue and the arcade cabinets (G-Force, Speedway, Worm Boppers, beat-score hooks).</summary>
public class ArcadeTests
{
    internal static string Text(string scene)
    {
        // Climbs parent folders from the test output directory to the one holding Program.sln,
        // then reads from example/scenes under it.
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(dir.FullName, "Program.sln")))
            dir = dir.Parent;
        return File.ReadAllText(Path.Combine(dir.FullName, "example", "scenes", scene));
    }

    /// <summary>A scene file with some of its lines changed: pairs of old and new text.</summary>
    internal static Scene Variant(string scene, params string[] edits)
    {
        string text = Text(scene);
        // edits is read in pairs, with the old text at an even index and its replacement right
        // after it. An odd count makes edits[i + 1] throw on the last entry.
        for (int i = 0; i < edits.Length; i += 2)
        {
            // Checking that the old text is present makes a stale edit fail the test instead of
            // running the unchanged scene. Replace then changes every occurrence, not just the
            // first.
            Assert.Contains(edits[i], text);
            text = text.Replace(edits[i], edits[i + 1]);
        }

        return new Scene(text);
    }

    /// <summary>What the scene printed for a path, in order.</summary>
    internal static string[] Printed(Scene scene, string path) =>
        scene.Output.Split('\n').Where(l => l.StartsWith(path + " = ")).Select(l => l.Substring(path.Length + 3).TrimEnd('\r')).ToArray();

    [Fact]
    public void DeliveredCubePlaysTheDialogueCutsceneAndSetsTheVariable()
    {
        var scene = Scene.File("scenes/cube-delivery-dialogue.txt");

        // The camera focuses on Delivery while the cutscene runs and goes back to null afterwards.
        Assert.Equal(new[] { "Delivery", "null" }, Printed(scene, "Player.PlayerController.cameraFocus"));
        Assert.Equal("Wave", Printed(scene, "Robot.Animator.stateName").Single());
        Assert.Equal("[[cubeDelivered, 1]]", Printed(scene, "Mission.WorldMission.variables").Single());
        // Assert.False uses the Unity object's bool conversion, which is false once the cube has
        // been destroyed.
        Assert.False(scene["Cube"]);
    }

    [Theory]
    [InlineData("set Cube.DynamicObject.assetId \"redCube\"", "set Cube.DynamicObject.assetId \"blueCube\"")]
    [InlineData("add Cube BoxCollider", "add Cube BoxCollider\nset Cube.BoxCollider.isTrigger true")]
    [InlineData("set $delivery.missionDialogs [$data]", "set $delivery.missionDialogs []")]
    public void CubeIsNotDeliveredWhenNotAcceptedOrOnlyATriggerOrWithoutDialogues(string line, string changed)
    {
        // Each case also deletes the "print Cube" command from the scene.
        var scene = Variant("cube-delivery-dialogue.txt", line, changed, "print Cube\n", "");

        Assert.True(scene["Cube"]);
        Assert.Equal("[]", Printed(scene, "Mission.WorldMission.variables").Single());
    }

    [Fact]
    public void DeliveryIndexFromTheNetworkOutOfRangeSkipsTheDialogueButEndsTheCutscene()
    {
        // Calls PlayCutscene with index 5, as if the network had sent it, and moves the cube to
        // x=30 so that no normal delivery happens.
        var scene = Variant("cube-delivery-dialogue.txt", "run 1\n", "run 0.1\ncall Delivery.CubeMissionDeliveryDialogue.PlayCutscene 5 0\nrun 1\n",
            "pos Cube 3 3 0", "pos Cube 30 3 0");

        Assert.Equal("", Printed(scene, "Robot.Animator.stateName").Single());
        Assert.Equal("[]", Printed(scene, "Mission.WorldMission.variables").Single());
        // The camera focus still returns to null at the end, even though the dialogue was skipped.
        Assert.Equal("null", Printed(scene, "Player.PlayerController.cameraFocus").Last());
    }

    [Fact]
    public void GForceRideScoresTheWholeSecondsLastedAndSendsThePlayerToTheExit()
    {
        var scene = Scene.File("scenes/arcade-gforce.txt");

        Assert.Equal("View", Printed(scene, "Player.PlayerController.cameraFocus").Single());
        // The score text shows 4, the whole seconds the ride lasted.
        Assert.Equal("4", Printed(scene, "Cabinet.TextMeshPro.text").Single());
        Assert.Equal(new[] { "True", "False" }, Printed(scene, "Cabinet.GForceArcadeGame.bOccupied"));
        Assert.Equal("[]", Printed(scene, "Cabinet.GForceArcadeGame.uiInstances").Last());
        // After the ride the character is placed at the exit, (8, 0, 0).
        Assert.Equal("(8.00, 0.00, 0.00)", Printed(scene, "Player.PlayerController.playerCharacter.transform.position").Single());
        // The ride's sound instance is left with its GForce parameter at -1.
        Assert.Contains("[GForce, -1]", Printed(scene, "Cabinet.GForceArcadeGame.instance.State.Parameters").Single());
    }

    [Fact]
    public void GForceGameGivesTheCameraBackToThePlayer()
    {
        // Adds a print after the 9 s run to show that the focus is back to null.
        var scene = Variant("arcade-gforce.txt", "run 9\n", "run 9\nprint Player.PlayerController.cameraFocus\n");

        Assert.Equal(new[] { "View", "null" }, Printed(scene, "Player.PlayerController.cameraFocus"));
    }

    [Fact]
    public void GForceGameWaitsForTheCabinetsAnimationEvent()
    {
        // Without the animation event the game never starts: the score stays at 0 and the cabinet
        // stays occupied.
        var scene = Variant("arcade-gforce.txt", "call Cabinet.GForceArcadeGame.AnimationEvent_EnteredGameState\n", "");

        Assert.Equal("0", Printed(scene, "Cabinet.TextMeshPro.text").Single());
        Assert.Equal(new[] { "True", "True" }, Printed(scene, "Cabinet.GForceArcadeGame.bOccupied"));
    }

    [Fact]
    public void GForceCabinetTakesOnePlayerAtATime()
    {
        // Rival interacts with the seat while Player holds it. Rival's camera never gets a focus,
        // and Player's score is unchanged.
        var scene = Variant("arcade-gforce.txt", "player Player\n", "player Player\nplayer Rival\n",
            "call Cabinet.GForceArcadeGame.AnimationEvent", "call Seat.ActionInteractBasic.Interact @Rival\nprint Rival.PlayerController.cameraFocus\ncall Cabinet.GForceArcadeGame.AnimationEvent");

        Assert.Equal("null", Printed(scene, "Rival.PlayerController.cameraFocus").Single());
        Assert.Equal("4", Printed(scene, "Cabinet.TextMeshPro.text").Single());
    }

    [Fact]
    public void SpeedwayRideDodgesByLaneAndScoresTheSecondsAfterTheStartUpDelay()
    {
        var scene = Scene.File("scenes/arcade-speedway.txt");

        // The bike is at lane x=6 and then at x=5. The score reads 3 and then 4, the music returns
        // to the idle event, and no bullet clones remain.
        Assert.Equal(new[] { "(6.00, 0.00, 0.00)", "(5.00, 0.00, 0.00)" }, Printed(scene, "Bike.position"));
        Assert.Equal(new[] { "3", "4" }, Printed(scene, "Cabinet.TextMeshPro.text"));
        Assert.Equal("False", Printed(scene, "Cabinet.SpeedwayArcadeGame.bOccupied").Single());
        Assert.Equal("(8.00, 0.00, 0.00)", Printed(scene, "Player.PlayerController.playerCharacter.transform.position").Single());
        Assert.Equal("event:/Arcade/SpeedwayIdle", Printed(scene, "Cabinet.SpeedwayArcadeGame.musicInstance.State.Path").Single());
        Assert.DoesNotContain(UnityEngine.Object.FindObjectsOfType<GameObject>(), g => g.name == "Bullet(Clone)");
    }

    [Fact]
    public void SpeedwayBikeStopsAtEitherEndOfTheLanes()
    {
        string text = Text("arcade-speedway.txt");
        // Cuts the script before the seat interaction. Two moves of +1 end at x=6 and three of -1
        // end at x=4, so the bike stops at those two lane ends.
        text = text.Substring(0, text.IndexOf("call Seat")) + "call Cabinet.SpeedwayArcadeGame.ServerMoveBike 1\ncall Cabinet.SpeedwayArcadeGame.ServerMoveBike 1\nprint Bike.position\n"
            + "call Cabinet.SpeedwayArcadeGame.ServerMoveBike -1\ncall Cabinet.SpeedwayArcadeGame.ServerMoveBike -1\ncall Cabinet.SpeedwayArcadeGame.ServerMoveBike -1\nprint Bike.position\n";
        var scene = new Scene(text);

        Assert.Equal(new[] { "(6.00, 0.00, 0.00)", "(4.00, 0.00, 0.00)" }, Printed(scene, "Bike.position"));
    }

    [Fact]
    public void SpeedwayWithoutBulletsRidesOn()
    {
        // With an empty bullet list the cabinet stays occupied, and the score keeps counting up to
        // 6.
        var scene = Variant("arcade-speedway.txt", "bulletPrefabs [bullet]", "bulletPrefabs []");

        Assert.Equal("True", Printed(scene, "Cabinet.SpeedwayArcadeGame.bOccupied").Single());
        Assert.Equal("6", Printed(scene, "Cabinet.TextMeshPro.text").Last());
    }

    [Fact]
    public void WormBoppersWhackScoresAndAWormLeftStandingEndsTheGame()
    {
        var scene = Scene.File("scenes/arcade-worm-boppers.txt");

        // Both prints of the score read 1, one successful whack. A worm left standing empties the
        // seat, switches the music from the game event to the idle event, starts the fail sound
        // and turns the lights off.
        Assert.Equal(new[] { "1", "1" }, Printed(scene, "Cabinet.TextMeshPro.text"));
        Assert.Equal("[]", Printed(scene, "Seat.ActionEnterExitInteract.vehicleInfo.controllersInVehicle").Single());
        Assert.Equal(new[] { "event:/Arcade/WormGame", "event:/Arcade/WormIdle" }, Printed(scene, "Cabinet.WormBoppersArcade.musicInstance.State.Path"));
        Assert.Contains(FMODUnity.RuntimeManager.Instances, i => i.Path == "event:/Arcade/WormFail");
        Assert.False(scene["Lights"].activeSelf);
    }

    [Fact]
    public void WhackingAnEmptyHoleFailsAtOnce()
    {
        // Running only 0.5 s makes the whack land before any worm is up, so the score stays at 0
        // and the seat is emptied.
        var scene = Variant("arcade-worm-boppers.txt", "run 2.4\n", "run 0.5\n");

        Assert.Equal(new[] { "0", "0" }, Printed(scene, "Cabinet.TextMeshPro.text"));
        Assert.Equal("[]", Printed(scene, "Seat.ActionEnterExitInteract.vehicleInfo.controllersInVehicle").Single());
    }

    [Fact]
    public void InteractIsRefusedWhileTheWormBoppersGameHoldsItOff()
    {
        string text = Text("arcade-worm-boppers.txt");
        string interact = "pos PlayerCharacter 5 0 1\npress Interact\nrun 0.1\nrelease Interact\nrun 0.1\nprint Seat.ActionEnterExitInteract.vehicleInfo.controllersInVehicle\n";
        // The first interact seats Player, and the second during the game is refused, so Player is
        // still there. After 8 s the game has ended and the seat is empty, and the last interact
        // seats Player again.
        var scene = new Scene(text.Substring(0, text.IndexOf("call Seat")) + interact + interact + "run 8\nprint Seat.ActionEnterExitInteract.vehicleInfo.controllersInVehicle\n" + interact);

        Assert.Equal(new[] { "[Player]", "[Player]", "[]", "[Player]" }, Printed(scene, "Seat.ActionEnterExitInteract.vehicleInfo.controllersInVehicle"));
    }

    [Fact]
    public void WormModelIndexOutOfRangeShowsNothing()
    {
        string text = Text("arcade-worm-boppers.txt");
        // Model index 5 is out of range, so the active model is null and the worm is hidden. Index
        // 0 selects Miner.
        var scene = new Scene(text.Substring(0, text.IndexOf("call Seat")) + "call Hole.WormBoppersArcadeWorm.ClientSetModel_Internal true 5\nprint Hole.WormBoppersArcadeWorm.activeModel\n"
            + "call Hole.WormBoppersArcadeWorm.ClientSetModel_Internal false 0\nprint Hole.WormBoppersArcadeWorm.activeModel\n");

        Assert.Equal(new[] { "null", "Miner" }, Printed(scene, "Hole.WormBoppersArcadeWorm.activeModel"));
        Assert.False(scene["Worm"].activeSelf);
    }

    [Fact]
    public void WormBoppersScoreIsTakenOnlyFromTheSeatedDriver()
    {
        string text = Text("arcade-worm-boppers.txt");
        var scene = new Scene(text.Substring(0, text.IndexOf("call Seat")));
        var arcade = scene["Cabinet"].GetComponent("WormBoppersArcade");
        // Reads the private RPC id by reflection, then sends a score of 7 to the server while no
        // driver is seated. The score text stays empty.
        byte rpc = (byte)arcade.GetType().GetField("RPC_SERVER_SET_SCORE", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(arcade);

        ((HawkNetworkBehaviour)arcade).networkObject.SendRPC(rpc, RPCRecievers.Server, 7);

        Assert.Equal("", scene["Cabinet"].GetComponent<TMPro.TextMeshPro>().text);
    }

    [Fact]
    public void BeatingTheWormBoppersScoreSetsTheMissionVariable()
    {
        var scene = Scene.File("scenes/arcade-beat-score.txt");

        // Variables print as name and value pairs: arcadeOpen is set by the scene, and
        // beatWormBoppers is set by the hook.
        Assert.Equal("[[arcadeOpen, 1]; [beatWormBoppers, 1]]", Printed(scene, "Mission.WorldMission.variables").Single());
    }

    [Theory]
    [InlineData("call Mission.WorldMission.SetVariable \"arcadeOpen\" 1\n", "")]
    [InlineData("call Seat", "active Hook false\ncall Seat")]
    public void BeatScoreHookDoesNothingWithoutItsRequirementsOrWhenDisabled(string line, string changed)
    {
        // One case drops the call that sets arcadeOpen, and the other deactivates Hook before the
        // seat is used.
        var scene = Variant("arcade-beat-score.txt", line, changed);

        Assert.DoesNotContain("beatWormBoppers", Printed(scene, "Mission.WorldMission.variables").Single());
    }

    [Fact]
    public void BeatingTheSpeedwayScoreSetsTheMissionVariable()
    {
        // Adds a mission and a speedway hook with a beat score of 4. The unchanged speedway run
        // reaches a score of 4, so the setter stores 1 in beatSpeedway.
        var scene = Variant("arcade-speedway.txt", "player Player\n", "player Player\nobject Mission\nadd Mission WorldMission\n"
            + "set Mission.WorldMission.missionGUIDStr \"9d2c7a61-4e0b-4f3a-8c5d-1e2f3a4b5c6d\"\nnew beaten MissionCommonVarSetter\n"
            + "set $beaten.missionGUIDStr \"9d2c7a61-4e0b-4f3a-8c5d-1e2f3a4b5c6d\"\nset $beaten.variableGUIDStr \"beatSpeedway\"\n"
            + "object Hook\nadd Hook MissionComponentSpacerSpeedwayBeatScore\n"
            + "set Hook.MissionComponentSpacerSpeedwayBeatScore.beatScore 4\nset Hook.MissionComponentSpacerSpeedwayBeatScore.completedVarSetters [$beaten]\n");
        var mission = scene["Mission"].GetComponent<WorldMission>();

        Assert.Equal(1, mission.GetVariable("beatSpeedway"));
    }
}
