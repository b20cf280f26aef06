/*
 * Runs scene scripts for the alien transporter, the orb puzzles, the key holder, the slide screen,
 * the wheel and the sliding level sequence, then checks what each scene printed. Most tests load a
 * scene file from example/scenes and change its text before running it, using Replace to add unmet
 * requirements or alter timings and Before to cut the script short. Assertions read printed lines
 * by index, parse positions out of them, look up components by object name, and count the FMOD
 * one-shots and instances that RuntimeManager collects. Checks by index rely on the exact order of
 * prints in each scene file, so editing those scripts can shift the expected indexes.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using FMODUnity;
using UnityEngine;
using Xunit;

public class AlienTransporterTests
{
    const string OrbSound = "event:/Objects_Space/AlienTestsMission/Objects_Space_AlienTests_OrbPuzzle_Orb";
    /// <summary>
    /// Made by appending a suffix to the orb event path, so any change to OrbSound also changes
    /// this path.
    /// </summary>
    const string LockInSound = OrbSound + "_LockIn";
    const string CompleteSound = "event:/Objects_Space/AlienTestsMission/Objects_Space_AlienTests_OrbPuzzle_PuzzleComplete";
    const string PartSound = "event:/Objects_Space/AlienTestsMission/Objects_Space_AlienTests_OrbPuzzle_PuzzlePartComplete";
    /// <summary>
    /// Script fragment that creates a requirement tied to a mission GUID and a requirements list
    /// holding it. Tests insert it before the player line and assign $needs to a component's
    /// requirements field, which their names and assertions treat as unmet.
    /// </summary>
    const string Unmet = "new need MissionCommonComponentRequirement\nset $need.missionGUIDStr \"0b7d5c1e-2f4a-4e1b-9c3d-5a6b7c8d9e0f\"\n"
        + "new needs MissionCommonComponentRequirements\nset $needs.requirements [$need]\n";

    /// <summary>
    /// Climbs parent folders from the test output directory until one contains Program.sln, then
    /// reads the named file under example/scenes in that folder.
    /// </summary>
    static string Script(string name)
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(dir.FullName, "Program.sln")))
            dir = dir.Parent;
        return File.ReadAllText(Path.Combine(dir.FullName, "example", "scenes", name));
    }

    // The script up to (not including) the first line that starts with the given text.
    static string Before(string script, string line) => script.Substring(0, script.IndexOf("\n" + line) + 1);

    /// <summary>
    /// Keeps the output lines that begin with start, in print order. For example, with "Orb(Clone)"
    /// index 0 is the first print of the orb, index 1 the second, and so on.
    /// </summary>
    static string[] Lines(Scene scene, string start) => scene.Output.Split('\n').Where(l => l.StartsWith(start)).ToArray();

    static Vector3 Position(string line)
    {
        // Captures the three numbers in the first "position=(x, y, z)" of the line. The pattern
        // allows a minus sign and a decimal point, and float.Parse reads them with the current
        // culture.
        var m = Regex.Match(line, @"position=\(([-\d.]+), ([-\d.]+), ([-\d.]+)\)");
        return new Vector3(float.Parse(m.Groups[1].Value), float.Parse(m.Groups[2].Value), float.Parse(m.Groups[3].Value));
    }

    /// <summary>
    /// Compares paths for equality, so plays of OrbSound are not counted under LockInSound even
    /// though the two share a prefix.
    /// </summary>
    static int Played(string path) => RuntimeManager.OneShots.Count(o => o.Path == path);

    [Fact]
    public void TransporterBeamsThePlayerOffAndTheDoorGivesThemANewCharacterAtItsExit()
    {
        // P gets in with an Interact press and presses again during the wait: gameplay input is off, so P stays in.
        var lines = Scene.File("scenes/alien-transporter-beam.txt").Output.Split('\n');

        // Output order: the beam starts, P's input is locked, P's character is removed, then after
        // index 3, which is not checked, the chunk lock is taken, the new character appears at
        // x=40, and the locks are released.
        Assert.Equal("Beam.ParticleSystem.isPlaying = True", lines[0]);
        Assert.Equal("P.PlayerControllerInputManager.gameplayInputLocks = [Transporter]", lines[1]);
        Assert.Equal("P.PlayerController.playerCharacter = null", lines[2]);
        Assert.Equal("Transporter.WorldKeepChunkLoadedLock = Transporter", lines[4]);
        Assert.Equal("P.PlayerController.playerCharacter = PCharacter", lines[5]);
        Assert.Equal(new Vector3(40f, 0f, 0f), Position(lines[6]));
        Assert.Equal("P.PlayerControllerInputManager.gameplayInputLocks = []", lines[7]);
        Assert.Equal("P.PlayerController.respawnLocks = []", lines[8]);
        Assert.Equal("Transporter.WorldKeepChunkLoadedLock = null", lines[9]);
        // Q's ride in the one seat beams Q alone.
        Assert.Equal("Q.PlayerController.playerCharacter = null", lines[10]);
        Assert.Equal("P.PlayerController.playerCharacter = PCharacter", lines[11]);
    }

    [Fact]
    public void TransporterLetsNoLocalPlayerInWhoseRequirementsAreNotMet()
    {
        // The requirement is put on interactRequirements before the player line, so it is already
        // in place when P first tries to get in.
        var script = Script("alien-transporter-beam.txt").Replace("player P", Unmet + "set Transporter.AlienTransporter.interactRequirements $needs\nplayer P");
        var scene = new Scene(script);

        Assert.Contains("Beam.ParticleSystem.isPlaying = False", scene.Output);
        // No line anywhere shows a character being removed, and the seat holds zero controllers.
        Assert.DoesNotContain("playerCharacter = null", scene.Output);
        Assert.Equal(0, scene["Transporter"].GetComponent<ActionEnterExitInteract>().GetControllersInVehicleCount());
    }

    [Fact]
    public void TransporterSkipsTheDialogWhenItsRequirementsAreNotMet()
    {
        // A 20 s dialog would keep the player away past the end; unmet, the door is asked at once.
        var script = Script("alien-transporter-beam.txt").Replace("set $line.seconds 2", "set $line.seconds 20")
            .Replace("player P", Unmet + "set Transporter.AlienTransporter.dialogRequirements $needs\nplayer P");
        var lines = new Scene(script).Output.Split('\n');

        // The same indexes as the unchanged run still hold, so the new character and its exit
        // position come out even though the dialog would last 20 s.
        Assert.Equal("P.PlayerController.playerCharacter = PCharacter", lines[5]);
        Assert.Equal(new Vector3(40f, 0f, 0f), Position(lines[6]));
    }

    [Fact]
    public void PointingPullsTheOrbTowardTheHandAndLettingGoHoldsItThere()
    {
        var scene = Scene.File("scenes/alien-transporter-point-pull.txt");
        // Index 0 is the orb's spawn point, indexes 1 and 2 are taken while it is pulled, and
        // index 3 is taken after release.
        var orb = Lines(scene, "Orb(Clone)").Select(Position).ToArray();
        var hand = Lines(scene, "RightHand");

        Assert.Equal(new Vector3(0f, 1f, 4f), orb[0]);
        // Each pulled print is closer on z than the one before, moving from 4 toward the hand.
        Assert.True(orb[1].z < orb[0].z && orb[2].z < orb[1].z);
        Assert.Equal(orb[2], orb[3]);
        // While pointing, the hand carries the HandFX and Line children. After release it has
        // none.
        Assert.EndsWith("children=[HandFX(Clone); Line(Clone)]", hand[0]);
        Assert.EndsWith("children=[]", hand[1]);
        // Single throws unless exactly one orb sound instance was created. That instance must be
        // stopped and must have kept a positive Speed parameter.
        var sound = RuntimeManager.Instances.Single(i => i.Path == OrbSound);
        Assert.True(sound.Stopped && sound.Parameters["Speed"] > 0f);
    }

    [Fact]
    public void TheCameraSeesTheOrbInViewGlowSelectedAndBrighterWhilePulled()
    {
        // Reads the renderer's MaterialPropertyBlock, so it sees an _Emission value set per
        // renderer and not one set on the shared material.
        float Emission(Scene scene)
        {
            var block = new MaterialPropertyBlock();
            scene["Orb(Clone)"].GetComponent<Renderer>().GetPropertyBlock(block);
            return block.GetFloat(Shader.PropertyToID("_Emission"));
        }

        var script = Script("alien-transporter-point-pull.txt");
        // When the script is cut at release the orb is still pulled and glows at 2.5. The full
        // script ends after release, with emission back at 1.
        Assert.Equal(2.5f, Emission(new Scene(Before(script, "release"))));
        Assert.Equal(1f, Emission(new Scene(script)));
    }

    [Fact]
    public void NoOrbSpawnsForAPlayerWhoIsNotAtThePuzzlesMissionStage()
    {
        var script = Script("alien-transporter-point-pull.txt").Replace("player P", Unmet + "set Selector.AlienTransporterBallSelectorPuzzle.puzzleSpawnRequirements $needs\nplayer P");
        // Cutting at the first print leaves only the setup and the run in which an orb would
        // spawn.
        var scene = new Scene(Before(script, "print"));

        Assert.Null(scene["Orb(Clone)"]);
    }

    [Fact]
    public void TheOrbGoesWhenTheLastPlayerLeavesTheArea()
    {
        // Moves the only character to x=30 and runs one more second so that the area sees it
        // leave.
        var scene = new Scene(Before(Script("alien-transporter-point-pull.txt"), "print") + "pos PCharacter 30 0 0\nrun 1");

        Assert.Null(scene["Orb(Clone)"]);
        // The puzzle must also drop its reference to the ball, not only the scene object.
        Assert.Null(scene["Puzzle"].GetComponent<AlienTransporterBallPuzzle>().GetBallInstance());
    }

    [Fact]
    public void OrbInTheHoleIsLockedInAndTheKeyHolderRevealsTheKey()
    {
        var scene = Scene.File("scenes/alien-transporter-hole-key.txt");
        var lines = scene.Output.Split('\n');

        // The orb snaps to the hole's spot. The print at index 4 repeats this position, showing
        // the orb has not moved after the key is shown.
        Assert.Equal(new Vector3(0.1f, 1.1f, 2.6f), Position(lines[0]));
        Assert.Equal("Puzzle.AlienTransporterBallPuzzle.bIsBallLocked = True", lines[1]);
        Assert.EndsWith("children=[]", lines[2]);
        Assert.Equal("KeyHolder.Animation.playing = Show", lines[3]);
        Assert.Equal(Position(lines[0]), Position(lines[4]));
        Assert.Equal("Mission.WorldMission.variables = [[keyShown, 1]]", lines[5]);
        // The key ends up raised above y 1.5.
        Assert.True(Position(lines[6]).y > 1.5f);
        Assert.Equal(1, Played(LockInSound));
        Assert.Equal(1, Played(CompleteSound));
    }

    [Fact]
    public void ALockedOrbIsNotPulledAgain()
    {
        var scene = new Scene(Script("alien-transporter-hole-key.txt")
            + "release Character_Point_Right\nrun 0.1\npress Character_Point_Right\nrun 1\nprint Orb(Clone)\nprint RightHand");
        var lines = scene.Output.Trim().Split('\n');

        // Trim removes the trailing newline so that ^1 and ^2 are the RightHand and orb prints
        // appended at the end of the script.
        Assert.Equal(new Vector3(0.1f, 1.1f, 2.6f), Position(lines[^2]));
        Assert.EndsWith("children=[]", lines[^1]);
    }

    [Fact]
    public void HoleIgnoresAnythingButItsOwnOrb()
    {
        // A DynamicObject placed exactly where the orb locks, with gravity off so that it stays in
        // the hole.
        var crate = "object Crate\npos Crate 0.1 1.1 2.6\nadd Crate Rigidbody\nset Crate.Rigidbody.useGravity false\nadd Crate DynamicObject\nadd Crate BoxCollider\n";
        // The script is cut before the first press, so the orb is never pulled and only the crate
        // sits at the hole.
        var scene = new Scene(Before(Script("alien-transporter-hole-key.txt").Replace("player P", crate + "player P"), "press"));

        Assert.False(scene["Puzzle"].GetComponent<AlienTransporterBallPuzzle>().IsBallLocked());
        // No one-shot of any kind plays, neither the lock-in sound nor the completion sound.
        Assert.Empty(RuntimeManager.OneShots);
        Assert.False(scene["KeyHolder"].GetComponent<Animation>().isPlaying);
    }

    [Fact]
    public void KeyHolderAppliesNothingWithNoPlayerNearAndSpawnsNoKeyWithoutASpawnPoint()
    {
        // Keeps the script up to the hole, moves the key holder 40 units away, and drops its key
        // spawn transform assignment.
        var script = Before(Script("alien-transporter-hole-key.txt"), "object Hole").Replace("pos KeyHolder 3 0 3", "pos KeyHolder 40 0 0")
            .Replace("set KeyHolder.AlienTransporterBallPuzzleKeyHolder.keySpawnTransform @KeySpawn\n", "");
        // Calls ServerSpawnKey directly and then waits 1.5 s before printing the mission
        // variables.
        var scene = new Scene(script + "player P\nrun 0.1\ncall KeyHolder.AlienTransporterBallPuzzleKeyHolder.ServerSpawnKey\nrun 1.5\nprint Mission.WorldMission.variables");

        Assert.Contains("Mission.WorldMission.variables = []", scene.Output);
        Assert.Null(scene["Key(Clone)"]);
    }

    [Fact]
    public void OrbLeftOnTheCompleteNodeLightsTheScreenWhichSendsThePlayerToTheSpawnAndRevealsTheKey()
    {
        var scene = Scene.File("scenes/alien-transporter-slide-screen.txt");
        var lines = scene.Output.Split('\n');

        // The orb is printed once at a z below 2.5, and then exactly at (0, 1, 2.5).
        Assert.True(Position(lines[1]).z < 2.5f);
        Assert.Equal(new Vector3(0f, 1f, 2.5f), Position(lines[2]));
        Assert.StartsWith("LightOn = active=True", lines[3]);
        Assert.StartsWith("LightOff = active=False", lines[4]);
        // The player character is moved to the spawn point at (0, 0, -3).
        Assert.Equal(new Vector3(0f, 0f, -3f), Position(lines[5]));
        Assert.Equal("KeyHolder.Animation.playing = Show", lines[6]);
        // The wheel turns 90 degrees about y, and its sound plays once.
        Assert.Equal("Wheel.Transform.eulerAngles = (0.00, 90.00, 0.00)", lines[7]);
        Assert.Equal(1, Played(LockInSound));
        Assert.Equal(1, Played(CompleteSound));
        Assert.Equal(1, Played("event:/wheel"));
    }

    [Fact]
    public void OrbLetGoBeforeTheCompleteNodeSlidesBackToTheStartAndTheLightStaysOff()
    {
        // Releasing after 0.3 s instead of 1 s lets go of the orb before it reaches the complete
        // node.
        var scene = new Scene(Script("alien-transporter-slide-screen.txt").Replace("run 1\nrelease", "run 0.3\nrelease"));
        var lines = scene.Output.Split('\n');

        Assert.Equal(new Vector3(0f, 1f, 4f), Position(lines[2]));
        Assert.StartsWith("LightOn = active=False", lines[3]);
        // The key holder plays no animation, which prints as null.
        Assert.Equal("KeyHolder.Animation.playing = null", lines[6]);
    }

    [Fact]
    public void WheelDoesNotTurnWithTheOrbOnItNorAgainWhileTurning()
    {
        // Puts the orb on the DynamicObject layer, using the layer number Unity gives that name.
        // The next line moves the wheel under the orb's position.
        var orbLayer = "add Orb MeshRenderer\nset Orb.layer " + LayerMask.NameToLayer("DynamicObject");
        var onOrb = new Scene(Script("alien-transporter-slide-screen.txt").Replace("add Orb MeshRenderer", orbLayer).Replace("pos Wheel 5 0 2", "pos Wheel 0 0 3"));
        // Steps the character from x=5 to 9 and back within 0.2 s, so a second trigger comes while
        // the first turn is still running. The angle still ends at 90, not 180.
        var twice = new Scene(Script("alien-transporter-slide-screen.txt").Replace("pos PCharacter 5 0 0\n", "pos PCharacter 5 0 0\nrun 0.1\npos PCharacter 9 0 0\nrun 0.1\npos PCharacter 5 0 0\n"));

        Assert.Contains("Wheel.Transform.eulerAngles = (0.00, 0.00, 0.00)", onOrb.Output);
        Assert.Contains("Wheel.Transform.eulerAngles = (0.00, 90.00, 0.00)", twice.Output);
    }

    [Fact]
    public void SlideNodeHoldsOneOccupantThatOnlyAForcedClaimReplacesAndOnlyTheOccupantFrees()
    {
        var node = new GameObject("Node").AddComponent<AlienTransporterBallPuzzleSlideNode>();
        var a = new GameObject("A").AddComponent<StandButton>();
        var b = new GameObject("B").AddComponent<StandButton>();

        // a claims the empty node. After that, b is refused and cannot free a's place. A forced
        // claim lets b replace a. Then a cannot free the node but b can, which leaves it empty so
        // a can claim it again.
        Assert.True(node.CanOccupySpace(a));
        Assert.False(node.CanOccupySpace(b));
        Assert.False(node.RemoveFromSpace(b));
        Assert.True(node.CanOccupySpace(b, true));
        Assert.False(node.RemoveFromSpace(a));
        Assert.True(node.RemoveFromSpace(b));
        Assert.True(node.CanOccupySpace(a));
    }

    [Fact]
    public void SlidingLevelsComeInOrderAndAfterTheLastTheKeyShowsAndTheFirstComesBack()
    {
        var lines = Scene.File("scenes/alien-transporter-sliding-sequence.txt").Output.Split('\n');

        // Level1 spawns and the index moves to 1. Level2 spawns, and solving it, the last level,
        // wraps the index to 0, shows the key and spawns Level1 again.
        Assert.EndsWith("currentPuzzle = Level1(Clone)", lines[0]);
        Assert.EndsWith("puzzleIndex = 1", lines[1]);
        Assert.EndsWith("currentPuzzle = Level2(Clone)", lines[2]);
        Assert.EndsWith("puzzleIndex = 0", lines[3]);
        Assert.Equal("KeyHolder.Animation.playing = Show", lines[4]);
        Assert.EndsWith("currentPuzzle = Level1(Clone)", lines[5]);
        // The part-complete sound plays once, for the first level, and the complete sound plays
        // once, for the whole sequence.
        Assert.Equal(1, Played(PartSound));
        Assert.Equal(1, Played(CompleteSound));
    }

    [Fact]
    public void ComingBackIntoTheRoomStartsTheSequenceOver()
    {
        var script = Script("alien-transporter-sliding-sequence.txt");
        // Keeps everything before the first press that follows the first puzzleIndex in the
        // script, so only the first level has been solved.
        var firstSolved = script.Substring(0, script.IndexOf("press", script.IndexOf("puzzleIndex")));
        // The character leaves to x=30 and comes back, then solves one level again. An index of 1
        // means the sequence restarted at Level1 instead of going on to Level2.
        var scene = new Scene(firstSolved + "pos PCharacter 30 0 0\nrun 0.5\npos PCharacter 0 0 0\nrun 1\n"
            + "press Character_Point_Right\nrun 1\nrelease Character_Point_Right\nrun 0.5\nprint Handler.AlienTransporterBallSelectorPuzzleSlidingHandler.puzzleIndex");

        // No complete sound plays, since the sequence never reaches its last level.
        Assert.EndsWith("puzzleIndex = 1", scene.Output.Trim());
        Assert.Equal(0, Played(CompleteSound));
    }

    [Fact]
    public void HandlerDestroysASpawnThatIsNoSlidingPuzzle()
    {
        // The only prefab in the sequence is a crate that has a DynamicObject but no sliding
        // puzzle. Once the player is in the room, the handler is expected to destroy the spawned
        // clone and leave currentPuzzle null.
        var scene = new Scene("prefab Crate crate\nadd Crate DynamicObject\nobject Room\nadd Room BoxCollider\nset Room.BoxCollider.isTrigger true\nadd Room WobblyPlayerCharacterTrigger\n"
            + "object Handler\nadd Handler AlienTransporterBallSelectorPuzzleSlidingHandler\nset Handler.AlienTransporterBallSelectorPuzzleSlidingHandler.puzzlesInOrderPrefabs [crate]\n"
            + "set Handler.AlienTransporterBallSelectorPuzzleSlidingHandler.area @Room\nset Handler.AlienTransporterBallSelectorPuzzleSlidingHandler.puzzleSpawnTransform @Handler\n"
            + "player P\nrun 0.5\nprint Handler.AlienTransporterBallSelectorPuzzleSlidingHandler.currentPuzzle");

        Assert.Contains("currentPuzzle = null", scene.Output);
        Assert.Null(scene["Crate(Clone)"]);
    }
}
