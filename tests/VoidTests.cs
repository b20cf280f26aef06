/*
 * Runs scene scripts and checks the text each run prints, mostly line by line. Lines splits a
 * scene's Output on newlines, so tests that index into it depend on the order of the print
 * commands in each script. Changed loads a script's text with Scene.Script, applies text
 * replacements, and builds a Scene from the result. This is how variant tests reuse a base script.
 * One theory also checks Unity's live objects with GameObject.Find after a run.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class VoidTests
{
    const string Boss = "scenes/void-plant-boss.txt";

    static string[] Lines(Scene scene) => scene.Output.Split('\n');

    /// <summary>
    /// The replacements are applied in order, each to the text the previous one produced.
    /// string.Replace changes every occurrence, and a 'from' that is not in the script leaves the
    /// text unchanged without any error. An empty 'to' deletes the matched text.
    /// </summary>
    static Scene Changed(string file, params (string from, string to)[] changes) =>
        new Scene(changes.Aggregate(Scene.Script(file), (script, c) => script.Replace(c.from, c.to)));

    [Fact]
    public void AxeAnimatesNearPlayersAndOnceTriggeredKillsAndBreaksWhatItHits()
    {
        var lines = Lines(Scene.File("scenes/void-axe-trap.txt"));

        // Each of the first five lines reads "name = value", and Split(" = ")[1] keeps only the
        // value.
        Assert.Equal(new[] { "False", "True", "Swing", "True", "True" }, lines.Take(5).Select(l => l.Split(" = ")[1]));
        Assert.StartsWith("Broken = active=True", lines[5]);
    }

    [Fact]
    public void AxeThatWasNotTriggeredIsHarmless()
    {
        // Dropping the sparks print shifts the later lines, so this test uses Contains rather than
        // line indexes.
        var scene = Changed("scenes/void-axe-trap.txt", ("call Axe.SpaceVoidAxeTrap.ServerTrigger", ""), ("print Sparks(Clone).ParticleSystem.isPlaying", ""));

        Assert.Contains("PCharacter.PlayerCharacter.bDead = False", scene.Output);
        Assert.Contains("Broken = active=False", scene.Output);
    }

    [Fact]
    public void CrystalsStruckInTheCodesOrderDropTheFloorAndVanishTheDoor()
    {
        var lines = Lines(Scene.File("scenes/void-crystal-puzzle.txt"));

        Assert.Equal("Puzzle.SpaceVoidCrystalPuzzle.currentInput = []", lines[0]);
        Assert.Equal("Puzzle.SpaceVoidCrystalPuzzle.currentInput = [A; C]", lines[1]);
        Assert.StartsWith("Shot = active=False", lines[2]);
        Assert.Equal("B.Animation.playing = Ring", lines[3]);
        // The fifth line holds comma-separated fields, and the second field is parsed as a number.
        // For example, "0, -6.5, 0" gives -6.5, which passes because it is below -5.
        Assert.True(float.Parse(lines[4].Split(", ")[1]) < -5f);
        Assert.StartsWith("Door = active=False", lines[5]);
    }

    [Fact]
    public void CrystalCodeStartsOverAfterAFiveSecondGap()
    {
        // This inserts a five-second wait before the pickaxe moves to strike the second crystal.
        var scene = Changed("scenes/void-crystal-puzzle.txt", ("pos Pickaxe 10 0 0\nrun 1", "run 5\npos Pickaxe 10 0 0\nrun 1"));

        // A then, 5 s on, C: the input restarts at C, which is not the code's first, and is cleared.
        Assert.Equal("Puzzle.SpaceVoidCrystalPuzzle.currentInput = []", Lines(scene)[1]);
        Assert.StartsWith("Door = active=True", Lines(scene)[5]);
    }

    [Fact]
    public void DartTrapFiresAndADartThatHitsAPlayerKillsThem()
    {
        var lines = Lines(Scene.File("scenes/void-dart-trap.txt"));

        Assert.Equal("Trap.Animation.playing = Fire", lines[0]);
        Assert.Equal("Darts.ParticleSystem.isPlaying = True", lines[1]);
        Assert.Equal("PCharacter.PlayerCharacter.bDead = True", lines[2]);
    }

    [Fact]
    public void DartTrapHoldsFireWhileItsDartsFly()
    {
        // The darts are started before the trigger, so the trap sees them already in flight.
        var scene = Changed("scenes/void-dart-trap.txt", ("call Trap.SpaceVoidDartTrap.ServerTrigger", "call Darts.BaseParticle.Play null\ncall Trap.SpaceVoidDartTrap.ServerTrigger"));

        Assert.Contains("Trap.Animation.playing = null", scene.Output);
    }

    [Fact]
    public void ShipChunksStayWhilePlayersAreNearAndGoHalfASecondAfterTheLastLeaves()
    {
        var lines = Lines(Scene.File("scenes/void-keep-ships-spawned.txt"));

        // Splitting on "active=" and then on the first space keeps just the flag. For example,
        // "Wreck = active=True x" gives "True".
        Assert.Equal(new[] { "False", "True", "True", "False" }, lines.Take(4).Select(l => l.Split("active=")[1].Split(' ')[0]));
    }

    [Fact]
    public void ShipChunksComeOnForAPlayerAlreadyInsideAtStart()
    {
        // Removing the move to 30 0 0 leaves the player where it spawned for the first check.
        var scene = Changed("scenes/void-keep-ships-spawned.txt", ("player P\npos PCharacter 30 0 0\nrun 0.1\nprint Wreck", "player P\nrun 0.1\nprint Wreck"));

        Assert.StartsWith("Wreck = active=True", Lines(scene)[0]);
    }

    [Fact]
    public void PlantBlobCrossFadesToItsClipWhenTriggered()
    {
        var lines = Lines(Scene.File("scenes/void-plant-blob.txt"));

        Assert.Equal(new[] { "False", "Wobble", "False" }, lines.Take(3).Select(l => l.Split(" = ")[1]));
    }

    [Fact]
    public void PlantBossTrapsAMovingPlayerWhileAngryAndSleepsForGood()
    {
        var lines = Lines(Scene.File(Boss));

        Assert.Equal(new[] { "False", "True" }, lines.Take(2).Select(l => l.Split(" = ")[1]));
        Assert.Equal("Head.Animator.parameters = [[bAngry, True]; [tAttack, False]]", lines[2]);
        Assert.StartsWith("Trap(Clone) = active=True", lines[3]);
        Assert.Equal(new[] { "True", "TrapView" }, lines.Skip(4).Take(2).Select(l => l.Split(" = ")[1]));
        Assert.Equal("Head.Animator.parameters = [[bAngry, True]; [tAttack, True]]", lines[6]);
        Assert.Equal("Head.Animator.parameters = [[bAngry, False]; [tAttack, False]]", lines[7]);
        Assert.Equal("Head.Animator.parameters = [[bAngry, False]; [tAttack, False]; [tSleep, True]]", lines[8]);
        Assert.StartsWith("Exit = active=False", lines[9]);
    }

    /// <summary>
    /// Each row swaps one line. With an empty 'to', that line is deleted. The third row adds a
    /// knockout before the player moves.
    /// </summary>
    [Theory]
    [InlineData("axis Vertical 1", "")]
    [InlineData("set Ground.layer World", "")]
    [InlineData("axis Vertical 1", "call PCharacter.RagdollController.Knockout\naxis Vertical 1")]
    [InlineData("call Head.SpaceVoidPlantBossAnimation.AnimationEvent_InAngryMode", "")]
    public void PlantBossSparesAPlayerWhoStandsStillHasNoGroundIsDownOrBeforeItsAngryPose(string from, string to)
    {
        // The Trap(Clone) print is removed as well. The assertion below then checks through
        // GameObject.Find that no clone exists after the run.
        var scene = Changed(Boss, (from, to), ("print Trap(Clone)\n", ""));

        Assert.Contains("PCharacter.PlayerCharacter.bDead = False", scene.Output);
        Assert.Null(GameObject.Find("Trap(Clone)"));
    }

    [Fact]
    public void AsleepPlantBossNeverTurnsAngryAgain()
    {
        // The boss is put to sleep before the player moves to the origin, so it has already slept
        // when the player arrives.
        var scene = Changed(Boss, ("pos PCharacter 0 0 0\n", "call Head.SpaceVoidPlantBossSleep.ServerSleep 10\npos PCharacter 0 0 0\n"), ("print Trap(Clone)\n", ""));

        Assert.DoesNotContain("bAngry, True", scene.Output);
        Assert.Contains("PCharacter.PlayerCharacter.bDead = False", scene.Output);
    }

    [Fact]
    public void VineBarrierOpensWhenPutToSleepAndClosesThirtySecondsAfterTheLastSleep()
    {
        var lines = Lines(Scene.File("scenes/void-vine-barrier.txt"));

        Assert.Equal(new[] { "Open", "True", "False", "Close" }, lines.Take(4).Select(l => l.Split(" = ")[1]));
    }

    [Fact]
    public void VineTrapSpringsOnAPlayerAndTellsTheServersListeners()
    {
        var lines = Lines(Scene.File("scenes/void-vine-trap-trigger.txt"));

        Assert.Equal(new[] { "False", "Snap", "Wobble" }, lines.Take(3).Select(l => l.Split(" = ")[1]));
    }

    [Fact]
    public void VineTrapIgnoresATriggerCollider()
    {
        // The player's move is replaced by a new object whose collider is marked as a trigger.
        var scene = Changed("scenes/void-vine-trap-trigger.txt", ("pos PCharacter 0 -1 0", "object Beam\nadd Beam BoxCollider\nset Beam.BoxCollider.isTrigger true"));

        Assert.Contains("Trap.Animation.playing = null", scene.Output);
        Assert.Contains("Blob.Animation.playing = null", scene.Output);
    }
}
