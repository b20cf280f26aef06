/*
 * Tests the alien test puzzles end to end. Each test builds a scene, either from a script file
 * under scenes/, from inline script text, or from a file changed by Scene.Edited with (old, new)
 * text pairs. The script runs, then the test checks three things: the printed Output, the objects
 * still alive, and the FMOD one-shots and instances that RuntimeManager records. Output lines are
 * snapshots printed during the run, while scene[...] and FindObjectsOfType show the final state.
 * RuntimeManager's lists and FindObjectsOfType are global, so the assertions rely on each new
 * Scene starting from cleared state; two scenes built in one test show this.
 */
using System.IO;
using System.Linq;
using FMODUnity;
using TMPro;
using UnityEngine;
using Xunit;

public class AlienTestTests
{

    /// <summary>
    /// Gives false when the object no longer exists or was never made (Unity's bool conversion of a
    /// destroyed or null object), and also when it or any parent is inactive.
    /// </summary>
    static bool Active(Scene scene, string name) => scene[name] && scene[name].activeInHierarchy;

    [Fact]
    public void GravityBallLevelsRunInOrderThenSwapTheDoorForTheReward()
    {
        var scene = Scene.File("scenes/alien-test-gravity-balls.txt");

        // These lines are mid-run snapshots. Level2 printed active and inactive at the end means
        // it was turned on and later off again, so the levels advanced in order. Gate must no
        // longer exist at all.
        Assert.Contains("Level1 = active=False", scene.Output);
        Assert.Contains("Level2 = active=True", scene.Output);
        Assert.False(Active(scene, "Level2"));
        Assert.False(Active(scene, "Door"));
        Assert.True(Active(scene, "Reward"));
        Assert.False(scene["Gate"]);
    }

    [Fact]
    public void OnlyItsOwnBallCompletesAnEntryAndABallInADeathZoneRespawns()
    {
        // Pit has no pos line, so it sits at the origin under Spawn (0,2,0), and the ball dropped
        // from there reaches it within the 0.7 s run. Crate falls into Win at x 5, but it is not
        // this entry's ball.
        var scene = new Scene(@"prefab Ball ball
add Ball DynamicObject
add Ball Rigidbody
add Ball SphereCollider
prefab Boom
add Boom BaseParticle
object Particles
add Particles ParticleManager
object Room
add Room AlienSecretGravityPuzzleBall
add Room AlienSecretGravityPuzzle4BallPuzzle
set Room.AlienSecretGravityPuzzle4BallPuzzle.puzzleBall @Room.AlienSecretGravityPuzzleBall
object Spawn
pos Spawn 0 2 0
object Pit
add Pit BoxCollider
set Pit.BoxCollider.isTrigger true
add Pit ColliderTriggerEvent
object Win
pos Win 5 0 0
add Win BoxCollider
set Win.BoxCollider.isTrigger true
add Win ColliderTriggerEvent
object Crate
pos Crate 5 2 0
add Crate DynamicObject
add Crate Rigidbody
add Crate BoxCollider
new data AlienSecretGravityPuzzleBallData
set $data.ballPrefab ball
set $data.ballSpawnTransform @Spawn
set $data.winZone @Win.ColliderTriggerEvent
set $data.destroyFXPrefab @Boom.BaseParticle
set Room.AlienSecretGravityPuzzleBall.ballDatas [$data]
set Room.AlienSecretGravityPuzzleBall.deathZones [@Pit.ColliderTriggerEvent]
run 0.7
print $data.bCompleted
print Particles");

        // Exactly one Ball(Clone) above y 0.5 means the ball that hit Pit was replaced at the
        // spawn, not duplicated. The Boom(Clone) under Particles is its destroy effect. bCompleted
        // staying False shows that Crate entering Win does not count.
        var ball = Assert.Single(Object.FindObjectsOfType<DynamicObject>(), d => d.name == "Ball(Clone)");
        Assert.True(ball.transform.position.y > 0.5f);
        Assert.Contains("$data.bCompleted = False", scene.Output);
        Assert.Contains("children=[Boom(Clone)]", scene.Output);
    }

    [Fact]
    public void GravitySwitchTurnsTheAreaGravityButNotThePlayers()
    {
        var scene = Scene.File("scenes/alien-test-gravity-switch.txt");

        // The switch's own renderer shows the down material. Block staying above y 1 while Dummy
        // falls below -10 shows the area's gravity changed for one and not the other.
        Assert.Equal("Down", scene["Switch"].GetComponent<MeshRenderer>().sharedMaterial.name);
        Assert.True(scene["Block"].transform.position.y > 1f);
        Assert.True(scene["Dummy"].transform.position.y < -10f);
    }

    [Fact]
    public void GravitySwitchWithoutAnAreaOnlySwapsItsMaterial()
    {
        // No area is set on the switch, so pressing it can only swap the renderer's material to
        // $down.
        var scene = new Scene("new down Material null\nset $down.name \"Down\"\nobject Switch\nadd Switch MeshRenderer\nadd Switch AlienSecretGravityPuzzleBallGravitySwitch\n"
            + "set Switch.AlienSecretGravityPuzzleBallGravitySwitch.downMaterial $down\nset Switch.AlienSecretGravityPuzzleBallGravitySwitch.renderer @Switch.MeshRenderer\n"
            + "run 0.1\ncall Switch.AlienSecretGravityPuzzleBallGravitySwitch.ButtonPressed");

        Assert.Equal("Down", scene["Switch"].GetComponent<MeshRenderer>().sharedMaterial.name);
    }

    [Fact]
    public void AntiGravityGeneratorWeldsToTheGroundThenUndeploys()
    {
        var scene = Scene.File("scenes/alien-test-anti-gravity.txt");

        // Printed mid-run: the generator settled at y 0.51, joined by a ConfigurableJoint, with
        // the field at full size 15. The later asserts check the end state: field off and joint
        // removed.
        Assert.Contains("Generator.position = (0.00, 0.51, 0.00)", scene.Output);
        Assert.Contains("Generator.ConfigurableJoint = Generator", scene.Output);
        Assert.Contains("Field.Transform.localScale = (15.00, 15.00, 15.00)", scene.Output);
        Assert.False(Active(scene, "Field"));
        Assert.Null(scene["Generator"].GetComponent<ConfigurableJoint>());
        // Exactly one deploy sound is expected for the whole run.
        Assert.Single(RuntimeManager.OneShots, s => s.Path == "event:/generator/deploy");
    }

    [Fact]
    public void AntiGravityGeneratorDeploysOnceAndOnlyWithGroundBelow()
    {
        var again = "call Handle.ActionInteractBasic.Interact @P\nrun 1\n";
        // After the first interact and 1 s wait, the edit adds a second interact 0.1 s later and
        // then the original step again. Still one deploy sound and a field of 15 show that
        // interacting again does not redeploy.
        var twice = Scene.Edited("alien-test-anti-gravity.txt", (again, again + "call Handle.ActionInteractBasic.Interact @P\nrun 0.1\n" + again));
        Assert.Single(RuntimeManager.OneShots, s => s.Path == "event:/generator/deploy");
        Assert.Contains("Field.Transform.localScale = (15.00, 15.00, 15.00)", twice.Output);

        // At y 3 the generator has no ground close below. It stays at 3, the field keeps scale 0
        // and no deploy sound plays.
        var high = Scene.Edited("alien-test-anti-gravity.txt", ("pos Generator 0 0.8 0", "pos Generator 0 3 0"));
        Assert.Contains("Generator.position = (0.00, 3.00, 0.00)", high.Output);
        Assert.Contains("Field.Transform.localScale = (0.00, 0.00, 0.00)", high.Output);
        Assert.Empty(RuntimeManager.OneShots);
    }

    [Fact]
    public void MovingBlockLoopsWhileMovingAndItsStopTriggerEndsIt()
    {
        var scene = Scene.File("scenes/alien-test-moving-block.txt");

        // The loop sound is printed as playing while the block moves. The single instance must end
        // with its cue triggered and released.
        Assert.Contains("loopInstance.State.Playing = True", scene.Output);
        var loop = Assert.Single(RuntimeManager.Instances);
        Assert.True(loop.CueTriggered && loop.Released);
    }

    [Fact]
    public void MovingBlockWithoutStopTriggerEndsItsLoopOnceItStops()
    {
        // Four edits: (0,2,0) becomes zero, the block gets drag 5 so it comes to rest, the stop
        // trigger reference is removed, and the print reads the whole State. The loop must still
        // start, trigger its cue and be released once the block stops.
        var scene = Scene.Edited("alien-test-moving-block.txt", ("(0,2,0)", "(0,0,0)"), ("add Block Rigidbody\n", "add Block Rigidbody\nset Block.Rigidbody.drag 5\n"),
            ("set Block.AlienSecretGravityPuzzleMovingBlock.stopSoundColliderTrigger @Stop.ColliderTriggerEvent", ""), (".State.Playing", ".State"));

        var loop = Assert.Single(RuntimeManager.Instances);
        Assert.True(loop.Started && loop.CueTriggered && loop.Released);
    }

    [Fact]
    public void PlatformInTheDeathAreaDiesAndResetsItsSection()
    {
        var scene = Scene.File("scenes/alien-test-moving-platform.txt");

        // The Boom effect shows the platform died. P2's character is reactivated and P1's is moved
        // to the section's spawn (-6, 0, -6), and the slot's collision object is back at the
        // origin.
        Assert.Contains("children=[Boom(Clone)]", scene.Output);
        Assert.Contains("P2Character = active=True position=(-6.00, 0.00, -6.00)", scene.Output);
        Assert.Contains("P1.PlayerController.playerCharacter.transform.position = (-6.00, 0.00, -6.00)", scene.Output);
        Assert.Contains("$platformSlot.instance.collisionEvent.transform.position = (0.00, 0.00, 0.00)", scene.Output);
        // One platform and one DynamicObject remaining means the dead platform was replaced, not
        // added to.
        Assert.Single(Object.FindObjectsOfType<AlienSecretGravityPuzzleMovingPlatform>());
        Assert.Single(Object.FindObjectsOfType<DynamicObject>());
    }

    [Fact]
    public void PlatformAtItsEndRestartsTenSecondsLaterRespawningPlayersOnce()
    {
        // Bringing PlatformEnd from z 14 to z 5 makes the platform reach its end early in the run.
        // The handler counts every server spawn from here on.
        var scene = Scene.Edited("alien-test-moving-platform.txt", ("pos PlatformEnd 0 0 14", "pos PlatformEnd 0 0 5"));
        var first = Object.FindObjectOfType<AlienSecretGravityPuzzleMovingPlatform>();
        int spawns = 0;
        foreach (var controller in Object.FindObjectsOfType<PlayerController>())
            controller.onServerPlayerSpawned += (c, character) => spawns++;

        // EngineLoop.Run carries on past the script. At 7 s the first platform still exists; by 11
        // s it has been destroyed and replaced by exactly one new platform.
        EngineLoop.Run(7f);
        Assert.True(first);
        EngineLoop.Run(4f);
        Assert.False(first);
        Assert.Single(Object.FindObjectsOfType<AlienSecretGravityPuzzleMovingPlatform>());
        // Two spawns in all across the PlayerControllers; a third would mean a player was
        // respawned twice.
        Assert.Equal(2, spawns);
    }

    [Fact]
    public void DeathAreaKillsPlayersAndVanishesPropsButNotTriggers()
    {
        // Pit is a trigger at the origin. Crate at z 0.5 overlaps it with a solid collider, Ghost
        // overlaps only with a trigger collider, and the player's character stands at y -1.
        var scene = new Scene("object Pit\nadd Pit BoxCollider\nset Pit.BoxCollider.isTrigger true\nadd Pit AlienSecretGravityPuzzleDeathArea\n"
            + "object Crate\npos Crate 0 0 0.5\nadd Crate DynamicObject\nadd Crate BoxCollider\n"
            + "object Ghost\nadd Ghost DynamicObject\nadd Ghost BoxCollider\nset Ghost.BoxCollider.isTrigger true\n"
            + "player P\npos PCharacter 0 -1 0\nrun 1");

        // The prop is removed, the trigger-only object is left alone and the player is killed, not
        // removed.
        Assert.False(scene["Crate"]);
        Assert.True(scene["Ghost"]);
        Assert.True(scene["PCharacter"].GetComponent<PlayerCharacter>().IsDead());
    }

    [Fact]
    public void SectionResetRemovesPropsForGoodButSkipsIgnoredOnes()
    {
        // The section's area is a 10 box around the origin with no object spawns. Both props start
        // inside it, and the restart is called after 0.1 s so that they are set up first.
        var scene = new Scene("object Section\nadd Section AlienSecretGravityPuzzle_Section\nadd Section BoxBounds\nset Section.BoxBounds.size (10,10,10)\n"
            + "set Section.AlienSecretGravityPuzzle_Section.sectionArea [@Section.BoxBounds]\nset Section.AlienSecretGravityPuzzle_Section.objectSpawns []\n"
            + "object Crate\nadd Crate DynamicObject\nadd Crate BoxCollider\nadd Crate RespawnPropWhenDestroyed\n"
            + "object Kept\nadd Kept AlienSecretGravityPuzzle_SectionIgnoreReset\nadd Kept DynamicObject\nadd Kept BoxCollider\n"
            + "run 0.1\ncall Section.AlienSecretGravityPuzzle_Section.ServerRestart\nrun 1");

        // The crate stays gone even though it has RespawnPropWhenDestroyed; the object marked to
        // be ignored survives. No Error may appear in the output.
        Assert.False(scene["Crate"]);
        Assert.True(scene["Kept"]);
        Assert.DoesNotContain("Error", scene.Output);
    }

    [Fact]
    public void BarrierRemovesPropsAndVehiclesOnly()
    {
        var scene = Scene.File("scenes/alien-test-barrier.txt");

        // Props and vehicles are removed or deactivated by the barrier, but the player's character
        // stays active.
        Assert.False(Active(scene, "Crate"));
        Assert.False(Active(scene, "Rover"));
        Assert.True(Active(scene, "PCharacter"));
    }

    [Fact]
    public void GravityPuzzleAreaPlaysDeathThenSpawnEffects()
    {
        var scene = Scene.File("scenes/alien-test-death-fx.txt");

        // The death effect comes before the spawn effect under Particles. The fourth printed line
        // must show the death timers empty again.
        Assert.Contains("children=[DeathFX(Clone); SpawnFX(Clone)]", scene.Output);
        Assert.EndsWith("timeSinceCharacterDied = []", scene.Output.Split('\n')[3].Trim());
    }

    [Fact]
    public void GravityPuzzleAreaGivesNoSpawnEffectToALateRespawn()
    {
        // The kill changes from Kill 0 to Kill 3, and the wait before printing Particles grows
        // from 0.5 s to 3.5 s.
        var scene = Scene.Edited("alien-test-death-fx.txt", ("Kill 0", "Kill 3"), ("run 0.5\nprint Particles", "run 3.5\nprint Particles"));

        // Only the death effect may appear. The second-to-last printed line, after trailing blank
        // lines are trimmed, must show the timers cleared.
        Assert.Contains("children=[DeathFX(Clone)]", scene.Output);
        Assert.EndsWith("timeSinceCharacterDied = []", scene.Output.TrimEnd().Split('\n')[^2].Trim());
    }

    [Fact]
    public void IQTestPassesWithTheRightCountEachRound()
    {
        // P steps on the pad in rounds 1 and 2 and Q in round 3; each step must count.
        var scene = Scene.File("scenes/alien-test-iq-test.txt");

        // Pad1 is printed both hidden and shown during the run. The label ends at 3, and the
        // second and third lights plus the prize are on at the end.
        Assert.Contains("Pad1 = active=False", scene.Output);
        Assert.Contains("Pad1 = active=True", scene.Output);
        Assert.Equal("3", scene["Label1"].GetComponent<TextMeshPro>().text);
        Assert.Contains("Lit2 = active=True", scene.Output);
        Assert.True(Active(scene, "Lit3") && Active(scene, "Prize"));
        // Passing removes both the wall and the starting alien.
        Assert.False(Active(scene, "Wall") || Active(scene, "StartAlien"));
    }

    [Fact]
    public void IQTestWrongCountGoesBackToTheFirstRound()
    {
        // Instead of stepping on the pad, P presses the button with a count of 2, and Q no longer
        // steps on it. The wrong count must send the test back to level 0.
        var scene = Scene.Edited("alien-test-iq-test.txt", ("run 7\npos PCharacter 0 0 5", "run 7\ncall IQ.AlienSecretIQTest_Balls.OnButtonPressed 2\nrun 1.1\nprint IQ.AlienSecretIQTest_Balls.levelIndex"),
            ("pos QCharacter 0 0 5", ""));

        Assert.Contains("IQ.AlienSecretIQTest_Balls.levelIndex = 0", scene.Output);
        // Going back leaves no light or prize on and brings the starting alien back.
        Assert.False(Active(scene, "Lit1") || Active(scene, "Prize"));
        Assert.True(Active(scene, "StartAlien"));
    }

    [Fact]
    public void IQTestRoundOfNoOrbsShowsNone()
    {
        // Both rounds' orb ranges become Min 0 and Max 1. The test expects a round with no orbs,
        // where zero is the right answer.
        var scene = Scene.Edited("alien-test-iq-test.txt", ("Min 3", "Min 0"), ("Max 4", "Max 1"), ("Min 2", "Min 0"), ("Max 3", "Max 1"));

        Assert.Contains("spawnedBalls.Count = 0", scene.Output);
        Assert.Contains("correctNumber = 0", scene.Output);
    }

    [Fact]
    public void TestDoorLetsPlayersThroughOnceTheTestIsPassed()
    {
        var scene = Scene.File("scenes/alien-test-door.txt");

        // The door's third material starts as Locked. The player's body is held back at z 5 before
        // the test is passed.
        Assert.Contains("[Frame; Frame; Locked]", scene.Output);
        Assert.Contains("playerBody.transform.position = (0.00, 1.00, 5.00)", scene.Output);
        // After passing, material slot 2 becomes Open, the locked sign goes off, and the body gets
        // through to z 20.
        Assert.Equal("Open", scene["Door"].GetComponent<MeshRenderer>().sharedMaterials[2].name);
        Assert.False(Active(scene, "SignLocked"));
        Assert.Contains("playerBody.transform.position = (0.00, 0.00, 20.00)", scene.Output);
    }

    [Fact]
    public void TestDoorWithoutARendererStillGatesButShowsNothing()
    {
        // With the renderer reference removed, the door still holds the player at z 5 and lets
        // them through later. Both signs stay on because nothing switches them.
        var scene = Scene.Edited("alien-test-door.txt", ("set Door.AlienSecretTestDoor.doorRenderer @Door.MeshRenderer", ""));

        Assert.Contains("playerBody.transform.position = (0.00, 1.00, 5.00)", scene.Output);
        Assert.Contains("playerBody.transform.position = (0.00, 0.00, 20.00)", scene.Output);
        Assert.True(Active(scene, "SignOpen") && Active(scene, "SignLocked"));
    }

    [Fact]
    public void AlienHeadsFaceEachCameraUntilSwitchedOff()
    {
        var scene = Scene.File("scenes/alien-test-look-at.txt");

        // Printed mid-run: each head turns toward a camera, one along +x and the other at about 30
        // degrees off -z.
        Assert.Contains("Head1.Transform.forward = (1.00, 0.00, 0.00)", scene.Output);
        Assert.Contains("Head2.Transform.forward = (0.86, 0.00, -0.51)", scene.Output);
        // At the end Head1 no longer turns toward the camera and points along -z.
        Assert.Equal(new Vector3(0f, 0f, -1f), scene["Head1"].transform.forward);
    }
}
