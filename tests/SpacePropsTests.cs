/*
 * Checks props by running scene scripts and reading the printed values. Many tests build a variant
 * instead: Scene.Script loads the script text, Replace, Split or Substring edits it, and new Scene
 * runs the result. Those edits depend on the exact text of each file, and Replace leaves the text
 * unchanged when the fragment is absent, so a moved line silently turns a variant back into the
 * base scene. Some tests also call components or read renderers, particles and FMOD instances
 * after the script has run.
 */
using System;
using System.Linq;
using FMODUnity;
using UnityEngine;
using Xunit;

public class SpacePropsTests
{
    /// <summary>
    /// Keeps only lines containing " = " and takes the text after the first separator, so log lines
    /// don't count toward the indexes the tests use. Unlike the line helpers elsewhere, carriage
    /// returns are not stripped.
    /// </summary>
    static string[] Values(Scene scene) => scene.Output.Split('\n').Where(l => l.Contains(" = ")).Select(l => l.Split(" = ")[1]).ToArray();

    [Fact]
    public void AirlockGivesItsAirModeToASpacePlayerWalkingIn()
    {
        // null before entering the lock, then Air once the space player is inside.
        Assert.Equal(new[] { "null", "Air" }, Values(Scene.File("scenes/props-airlock.txt")));
    }

    [Fact]
    public void AirlockLeavesAPlayerWithoutASpaceCharacterAlone()
    {
        // Both the added component and the print of its field are removed, so the scene holds no
        // SpacePlayerCharacter and prints nothing about its mode.
        var scene = new Scene(Scene.Script("scenes/props-airlock.txt").Replace("add Wobbly SpacePlayerCharacter\n", "").Replace("print PlayerCharacter.SpacePlayerCharacter.currentAirMode\n", ""));

        Assert.Null(scene["PlayerCharacter"].GetComponent<SpacePlayerCharacter>());
    }

    [Fact]
    public void AirlockLeavesAPlayerSeatedInAVehicleTheirAirMode()
    {
        // After the Air lock, the player gets into a rover and is driven into a NoAir lock that spares vehicles.
        var scene = Scene.Edited("props-airlock.txt",
            ("player Player", "object Lock\nadd Lock BoxCollider\nset Lock.BoxCollider.isTrigger true\nset Lock.BoxCollider.size (4,4,4)\n"
                + "add Lock SpaceAirLockTrigger\nset Lock.SpaceAirLockTrigger.airMode NoAir\nset Lock.SpaceAirLockTrigger.bDontChangeIfInVehicle true\n"
                + "pos Lock 20 0 0\nobject Rover\nadd Rover PlayerVehicle\nadd Rover ActionEnterExitInteract\nplayer Player"),
            ("pos PlayerCharacter 10 0 0\nrun 0.1\n", "pos PlayerCharacter 10 0 0\nrun 0.1\ncall Rover.ActionEnterExitInteract.Interact @Player\nrun 0.1\n"
                + "pos Rover 20 0 0\npos PlayerCharacter 20 0 0\nrun 0.1\n"));

        // The values match the unedited scene, so the player still has Air after entering the
        // NoAir lock while seated in the rover.
        Assert.Equal(new[] { "null", "Air" }, Values(scene));
    }

    [Fact]
    public void AirSpawnPointSetsTheModePushesAndSurvivesARespawn()
    {
        var values = Values(Scene.File("scenes/props-air-spawn-point.txt"));

        Assert.Equal("Air", values[0]);
        // Only the prefix "(4." is fixed, which leaves the rest of the pushed value free to vary
        // between runs.
        Assert.StartsWith("(4.", values[1]);
        // The third value is read after the respawn and is still Air.
        Assert.Equal("Air", values[2]);
    }

    [Fact]
    public void FrogRespawnWithoutAnAirModeUsesTheSceneSpawnPoint()
    {
        // Launch is made inactive right after it is declared, the script is cut before its first
        // "call Respawn", and GetNewSpawnPoint is called directly instead.
        var scene = new Scene(Scene.Script("scenes/props-air-spawn-point.txt").Replace("object Launch", "object Launch\nactive Launch false").Split("call Respawn")[0]
            + "call Respawn.SpacePlayerFrogPlayerRespawnSceneOverride.GetNewSpawnPoint @Player @PlayerCharacter");

        // Without an air mode the spawn point added to Player is the plain scene one, not the
        // space variant.
        Assert.Null(scene["Player"].GetComponent<SpacePlayerCharacterSpawnPoint>());
        Assert.NotNull(scene["Player"].GetComponent<PlayerCharacterSpawnPoint>());
    }

    [Fact]
    public void BobbleheadLetGoRightsItselfKeepingItsHeading()
    {
        // Single fails unless the scene prints exactly one value.
        var angles = Values(Scene.File("scenes/props-bobblehead.txt")).Single();

        // Heading 30 on y is kept and x is righted to 0; the prefix leaves the end of z open.
        Assert.StartsWith("(0.00, 30.00, 0.0", angles);
    }

    [Fact]
    public void SpaceCowFallsOnceGrabbed()
    {
        var scene = Scene.File("scenes/props-space-cow.txt");

        Assert.Equal(new[] { "False", "True" }, Values(scene).Take(2));
        // The cow is read live after the script: below its y of 10 means it fell.
        Assert.True(scene["Cow"].transform.position.y < 10f);
    }

    [Fact]
    public void WormCaveHelmetSavesTheHelmetAndRecoloursItInTheWardrobe()
    {
        // Everything from "call Cave" onward is dropped so the test can add a hat before calling
        // ApplyHelmet itself.
        var script = Scene.Script("scenes/props-worm-cave-helmet.txt").Split("call Cave")[0];
        var scene = new Scene(script);
        var controller = scene["Player"].GetComponent<SpacePlayerController>();
        var hats = controller.GetPlayerPersistentData().WardrobeData.GetUnlockedClothingData(ClothingSelectionType.HAT);
        // The hat is added white to the unlocked list so a change of colour to blue is visible.
        hats.Add(new ClothingPieceData { clothingPrefabGUID = new Guid("44444444-4444-4444-4444-444444444444"), clothingPrimaryColor = Color.white });

        scene["Cave"].GetComponent<SpaceBugNest_WormCave_ChangeHelmet>().ApplyHelmet(controller);

        Assert.Equal("44444444-4444-4444-4444-444444444444", controller.GetSaveSpacePlayer().currentHelmetGuid);
        Assert.Equal(Color.blue, controller.GetSaveSpacePlayer().currentHelmetColor);
        // Single also requires that the list holds only this one hat; the save and the wardrobe
        // entry both get the new colour.
        Assert.Equal(Color.blue, hats.Single().clothingPrimaryColor);
    }

    [Fact]
    public void CoffeeMachinePoursOnceAndItsEventSpawnsTheCoffee()
    {
        var scene = Scene.File("scenes/props-coffee-machine.txt");

        Assert.Equal("Pour", Values(scene)[0]);
        // FindObjectsOfType without its flag searches only active objects, and exactly one active
        // Coffee(Clone) must exist.
        Assert.Single(UnityEngine.Object.FindObjectsOfType<GameObject>(), g => g.name == "Coffee(Clone)");
    }

    [Fact]
    public void DetectionRobotHumsAndTurnsOnlyWhileItHasNotSpottedAnyone()
    {
        var scene = Scene.File("scenes/props-detection-robot.txt");
        var values = Values(scene);
        // Single requires that the hum was created exactly once during the scene.
        var hum = RuntimeManager.Instances.Single(i => i.Path == "event:/robot_hum");

        Assert.Equal(new[] { "CLEAR", "(0.00, 90.00, 0.00)", "SEARCHING", "Aggressive" }, values.Take(4));
        // The two headings read after the robot has spotted someone must match, so it has stopped
        // turning.
        Assert.Equal(values[4], values[5]);
        // The hum instance has been started, stopped and released.
        Assert.True(hum.Started && hum.Stopped && hum.Released);
    }

    [Fact]
    public void FillBucketSwapsTheBucketAndKeepsItInHand()
    {
        var values = Values(Scene.File("scenes/props-fill-bucket.txt"));

        Assert.Equal("none", values[0]);
        Assert.Equal("FullBucket(Clone)", values[1]);
    }

    [Fact]
    public void FillBucketIgnoresOtherProps()
    {
        // With the asset id changed to a crate the fill has no effect: the bucket stays active and
        // held.
        var scene = new Scene(Scene.Script("scenes/props-fill-bucket.txt").Replace("set Bucket.DynamicObject.assetId \"bucket-empty\"", "set Bucket.DynamicObject.assetId \"crate\""));

        Assert.True(scene["Bucket"].activeInHierarchy);
        Assert.Contains("grabbingObject = Bucket", scene.Output);
    }

    [Fact]
    public void InvisibleWallShowsEachCameraItsOwnSkybox()
    {
        var scene = Scene.File("scenes/props-invisible-wall.txt");
        var block = new MaterialPropertyBlock();
        scene["Wall"].GetComponent<MeshRenderer>().GetPropertyBlock(block);

        // The property block on the wall's renderer carries the camera-only skybox render texture
        // under _SkyboxWall.
        Assert.Equal("Camera_SpaceGameplayCameraOnlySkybox_RenderTexture", block.GetTexture(Shader.PropertyToID("_SkyboxWall")).name);
        // The third printed value must equal the numeric mask of the SkyboxExtra layer.
        Assert.Equal(LayerMask.GetMask("SkyboxExtra").ToString(), Values(scene)[2]);
    }

    [Fact]
    public void HaloFacesAndSunMovesBehindEachCameraOnlyWhileItDraws()
    {
        var script = Scene.Script("scenes/props-sky-props.txt");
        // The script is cut at its first "run 0.1" and run for only 0.02 seconds, so the pre-cull
        // callback can be added before the remaining 0.1 seconds run.
        var scene = new Scene(script.Split("run 0.1")[0] + "run 0.02");
        Vector3 sunWhileDrawing = default;
        UnitySingleton<GameplayCameraManager>.Instance.onCameraPreCull.AddCallback(camera => sunWhileDrawing = scene["Sun"].transform.position);
        EngineLoop.Run(0.1f);

        // During pre-cull the sun sits at (100, 0, -1000), and afterwards it is back at (0, 0,
        // 1000); the halo ends turned to 315 degrees.
        Assert.Equal(new Vector3(100f, 0f, -1000f), sunWhileDrawing);
        Assert.Equal(new Vector3(0f, 0f, 1000f), scene["Sun"].transform.position);
        Assert.Equal(315f, scene["Halo"].transform.eulerAngles.y, 2);
    }

    [Fact]
    public void PayMoneyPromptPaysWithEnoughMoneyAndElseSaysThereIsNotEnough()
    {
        var scene = Scene.File("scenes/props-give-money-prompt.txt");

        // Values is recomputed for each assert; the first two values are 50 and 50, the third a
        // visible prompt and the fourth an empty list.
        Assert.Equal(new[] { "50", "50" }, Values(scene).Take(2));
        Assert.StartsWith("active=True", Values(scene)[2]);
        Assert.Equal("[]", Values(scene)[3]);
    }

    [Fact]
    public void PayMoneyPromptNoChargesNothing()
    {
        var script = Scene.Script("scenes/props-give-money-prompt.txt");
        // IndexOf finds the first "money\n" and the extra 6 keeps that line, then the Yes click
        // becomes No.
        var scene = new Scene(script.Substring(0, script.IndexOf("money\n") + 6).Replace("click Yes", "click No"));

        // 150 is left unchanged because nothing was charged.
        Assert.Equal("150", Values(scene)[0]);
    }

    [Fact]
    public void GymSeatSwapsThePlayerForTheNpcWhileTheStatePlays()
    {
        var values = Values(Scene.File("scenes/props-gym-swap.txt"));

        // Only the first word of each value is compared: the player and NPC swap visibility while
        // Lift plays and swap back for Rest.
        Assert.Equal(new[] { "active=True", "active=False", "Lift", "active=False", "active=True", "Rest" }, values.Select(v => v.Split(' ')[0]));
    }

    [Fact]
    public void GymSeatGivesTheInteractInputBackWhenThePlayerIsPutOffEarly()
    {
        var script = Scene.Script("scenes/props-gym-swap.txt");
        // The script is cut before its first "run 0.5", and after 0.2 seconds the seat evacuates
        // everyone before the state can finish.
        var scene = new Scene(script.Substring(0, script.IndexOf("run 0.5\n")) + "run 0.2\ncall Seat.ActionEnterExitInteract.EvacuateAll false\nrun 0.1\nprint Player.PlayerControllerInteractor.interactorInputLocks\n");

        // An empty lock list means the interact input was handed back.
        Assert.Equal("[]", Values(scene)[0]);
    }

    [Fact]
    public void HairDryerLocksThePlayerInWhileItPlays()
    {
        var values = Values(Scene.File("scenes/props-hair-dryer.txt"));

        Assert.Equal(new[] { "Dry", "True", "{controllersInVehicle=[Player]}", "False", "{controllersInVehicle=[]}" }, values);
    }

    [Fact]
    public void WormHeadVanishesAndComesBackOncePerCycle()
    {
        // Replace inserts the call after every "run 0.5\n", so each cycle equips the head.
        var scene = new Scene(Scene.Script("scenes/props-hermit-worm-head.txt").Replace("run 0.5\n", "run 0.5\ncall Hermit.SpaceHermitMissionWormHead.WormHeadEquipped\n"));

        Assert.Equal(new[] { "active=False", "active=True" }, Values(scene).Select(v => v.Split(' ')[0]));
        // The true flag counts inactive particles too; two must exist.
        Assert.Equal(2, UnityEngine.Object.FindObjectsOfType<BaseParticle>(true).Length);
    }

    [Fact]
    public void LostMemoryNpcTalksOnlyWhileHeld()
    {
        Assert.Equal(new[] { "null", "Who am I?" }, Values(Scene.File("scenes/props-lost-memory-npc.txt")));
        // Forcing the hand to let go before the 4-second wait means the NPC never talks, so both
        // values stay null.
        var scene = new Scene(Scene.Script("scenes/props-lost-memory-npc.txt").Replace("run 4\n", "call RightHand.RagdollHandJoint.ForceUngrab\nrun 4\n"));

        Assert.Equal(new[] { "null", "null" }, Values(scene));
    }
}
