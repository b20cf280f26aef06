/*
 * Drives scripted crashed-craft scenes and checks what they printed or left behind. Each test
 * loads a scene script in one of three ways: as written, through Scene.Edited with (old, new) text
 * pairs, or filtered line by line. It then asserts on the printed values of a path or on objects
 * still in the scene. The assertions treat Printed as one entry per print of a path, in script
 * order, so each array compares the state at successive points of the script. Edited variants only
 * work while the replaced text appears exactly in the scene file.
 */
using System.Linq;
using FMODUnity;
using UnityEngine;
using Xunit;

public class CrashedCraftTests
{
    /// <summary>
    /// Reuses the ArcadeTests helper so printed lines are read the same way in every test class.
    /// </summary>
    static string[] Printed(Scene scene, string path) => ArcadeTests.Printed(scene, path);


    [Fact]
    public void StartingTheReaderDialogPlaysTheSparksAtTheReader()
    {
        var scene = Scene.File("scenes/crashed-craft-key-card-sparks.txt");

        // One sparks clone, active at (4, 1, 0) with no children, and its particle system is
        // already playing when printed.
        Assert.Equal(new[] { "active=True position=(4.00, 1.00, 0.00) children=[]" }, Printed(scene, "Sparks(Clone)"));
        Assert.Equal(new[] { "True" }, Printed(scene, "Sparks(Clone).ParticleSystem.isPlaying"));
    }

    [Fact]
    public void CoffeeRobotSpawnsOneDrinkAtTheTrayOnItsDialogLine()
    {
        var scene = Scene.File("scenes/crashed-craft-coffee-robot.txt");

        // Two prints of the spawner list: empty before the dialog line and a single Tea clone
        // after it. The clone then sits at the tray position (1, 1, 0).
        Assert.Equal(new[] { "[]", "[Tea(Clone)]" }, Printed(scene, "Robot.DynamicObjectLimitSpawner.spawned"));
        Assert.Equal(new Vector3(1, 1, 0), scene["Tea(Clone)"].transform.position);
    }

    [Fact]
    public void CoffeeRobotWithoutATrayOrDrinksSpawnsNothing()
    {
        // Each edit removes one prerequisite, first the tray transform and then the whole drink
        // list. Both prints must stay empty in each variant.
        foreach (var edit in new[] { ("spawnTransform @Tray", "spawnTransform null"), ("[coffee; tea; soup]", "[]") })
        {
            var scene = Scene.Edited("crashed-craft-coffee-robot.txt", edit);

            Assert.Equal(new[] { "[]", "[]" }, Printed(scene, "Robot.DynamicObjectLimitSpawner.spawned"));
        }
    }

    [Fact]
    public void EngineCoreDischargeIsScaledByItsSpeedAndGoneAfterItsDuration()
    {
        var scene = Scene.File("scenes/crashed-craft-engine-core-discharge.txt");

        // At the scene's velocity of 20 the discharge is printed once, at scale 2 on every axis.
        Assert.Equal("(2.00, 2.00, 2.00)", Printed(scene, "Discharge(Clone).Transform.localScale").Single());
        // Keeps only the text from "children" onward, so position and active state do not affect
        // the comparison.
        var children = Printed(scene, "Core").Select(l => l.Substring(l.IndexOf("children"))).ToArray();
        // Four Core prints trace the discharge's lifetime: no child, then the clone at two points,
        // then no child once its duration is over.
        Assert.Equal(new[] { "children=[]", "children=[Discharge(Clone)]", "children=[Discharge(Clone)]", "children=[]" }, children);
    }

    [Fact]
    public void SlowEngineCoreDischargesAtFullSizeAndOneWithoutABodyNever()
    {
        // Dropping the velocity from 20 to 4 leaves the discharge at unit scale, against 2 at
        // velocity 20.
        var slow = Scene.Edited("crashed-craft-engine-core-discharge.txt", ("velocity (20,0,0)", "velocity (4,0,0)"));
        Assert.Equal("(1.00, 1.00, 1.00)", Printed(slow, "Discharge(Clone).Transform.localScale").Single());

        // Removes every script line that mentions a Rigidbody or the discharge clone, leaving a
        // Core with no body. Every Core print must then end with an empty child list.
        var script = string.Join("\n", Scene.Script("scenes/crashed-craft-engine-core-discharge.txt").Split('\n')
            .Where(l => !l.Contains("Rigidbody") && !l.Contains("Discharge(Clone)")));
        var noBody = new Scene(script);
        Assert.All(Printed(noBody, "Core"), l => Assert.EndsWith("children=[]", l));
    }

    [Fact]
    public void ElevatorDoorIsOpenWhileMovingAndAtFloorOneOnly()
    {
        var scene = Scene.File("scenes/crashed-craft-engine-core-elevator.txt");

        // Five prints of the door flag: closed, open at the next three points, then closed again.
        Assert.Equal(new[] { "False", "True", "True", "True", "False" }, Printed(scene, "Door.AutomaticDoubleDoor.bOpen"));
        // The right door panel starts one unit out on x and is back at its origin by the second
        // print.
        Assert.Equal(new[] { "(1.00, 0.00, 0.00)", "(0.00, 0.00, 0.00)" }, Printed(scene, "DoorRight.Transform.localPosition"));
    }

    [Fact]
    public void EngineCoreFoundCutsceneHoldsOnlyThePlayersInTheRadiusOnce()
    {
        var scene = Scene.File("scenes/crashed-craft-engine-core-found.txt");

        // The first print holds a single entry, the player Near with its cutscene. The second
        // print is empty, so nobody is held a second time.
        Assert.Equal(new[] { "[[Near (PlayerController), WorldMissionManager+PlayerCutscene]]", "[]" },
            Printed(scene, "WorldMissionManager.WorldMissionManager.cutscenes"));
    }

    [Fact]
    public void EngineCoreFoundCutsceneNotSelfTriggeredLogsAndPlaysNothing()
    {
        // Replaces the SELF_TRIGGER mode with 1 and removes the manager print. The error text must
        // be logged and no WorldMissionManager may remain.
        var scene = Scene.Edited("crashed-craft-engine-core-found.txt", ("cutsceneMode SELF_TRIGGER", "cutsceneMode 1"),
            ("print WorldMissionManager.WorldMissionManager.cutscenes", ""));

        Assert.Contains("Error: Cutscene must be set to SELF_TRIGGER Cutscene", scene.Output);
        Assert.Null(UnityEngine.Object.FindObjectOfType<WorldMissionManager>());
    }

    [Fact]
    public void LeversInOrderReleaseTheCoreAndTimingOutResetsThem()
    {
        var scene = Scene.File("scenes/crashed-craft-engine-core-levers.txt");

        // Across three prints the first lever goes from not interactable, to interactable, to not
        // interactable again.
        Assert.Equal(new[] { "False", "True", "False" }, Printed(scene, "Lever1.ActionInteractLever.bInteractable"));
        // The player's camera is focused on CoreCamera during the look-at and cleared afterwards.
        Assert.Equal(new[] { "CoreCamera", "null" }, Printed(scene, "P.PlayerController.cameraFocus"));
        // After the levers are pulled in order, the machine animator's state integer ends at 3.
        Assert.Equal(3, scene["Machine"].GetComponent<Animator>().GetInteger("state"));
        // The timer sound's alarm parameter reads 0 at the first print and 1 at the second.
        Assert.Equal(new[] { "[[Shipwreck_EngineCoreAlarm, 0]]", "[[Shipwreck_EngineCoreAlarm, 1]]" },
            Printed(scene, "System.SpaceCraftDamaged_EngineCoreSystem.timerSoundInstance.State.Parameters"));
        // Gathers every FMOD instance started on the alarm event path. There are two, holding
        // parameter values 2 and 3, and both have been stopped.
        var alarms = RuntimeManager.Instances.Where(i => i.Path == "event:/engine_core/alarm").ToArray();
        Assert.Equal(new[] { 2f, 3f }, alarms.Select(a => a.Parameters["Shipwreck_EngineCoreAlarm"]));
        Assert.All(alarms, a => Assert.True(a.Stopped));
        // The released core clone ends at (0, 1, 5). The lights animator has lights-off set and
        // flashing cleared, and the barrier is deactivated.
        Assert.Equal(new Vector3(0, 1, 5), scene["Core(Clone)"].transform.position);
        var lights = scene["Lights"].GetComponent<Animator>();
        Assert.True(lights.GetBool("tLightsOff"));
        Assert.False(lights.GetBool("bLightsFlashing"));
        Assert.False(scene["Barrier"].activeSelf);
    }

    [Fact]
    public void LeverPuzzleAlarmLoopsOnlyWithALocalPlayerInTheRoom()
    {
        // Moves the player's character to z 40 and removes the timer print. No alarm instance is
        // ever created and the camera is never focused, yet the lights still turn off.
        var scene = Scene.Edited("crashed-craft-engine-core-levers.txt", ("player P", "player P\npos PCharacter 0 0 40"),
            ("print System.SpaceCraftDamaged_EngineCoreSystem.timerSoundInstance.State.Parameters", ""));

        Assert.DoesNotContain(RuntimeManager.Instances, i => i.Path == "event:/engine_core/alarm");
        Assert.Equal(new[] { "null", "null" }, Printed(scene, "P.PlayerController.cameraFocus"));
        Assert.True(scene["Lights"].GetComponent<Animator>().GetBool("tLightsOff"));
    }

    [Fact]
    public void SecondPullDuringTheLookAtDoesNotRestartIt()
    {
        // Replaces the final half-second wait with a longer wait, a second pull of the same lever,
        // and one more second, so the camera print comes after the re-pull.
        var scene = new Scene(Scene.Script("scenes/crashed-craft-engine-core-levers.txt")
            .Replace("run 0.5\nprint P.PlayerController.cameraFocus", "run 1.5\ncall Lever1.ActionInteractLever.Interact @P\nrun 1\nprint P.PlayerController.cameraFocus"));

        // The first camera print is already null, and the first animator print shows state 2.
        Assert.Equal("null", Printed(scene, "P.PlayerController.cameraFocus").First());
        Assert.Equal(new[] { "[[state, 2]]" }, Printed(scene, "Machine.Animator.parameters").Take(1));
    }
}
