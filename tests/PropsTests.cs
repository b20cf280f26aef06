/*
 * Plays scripted scenes for each prop through Scene and checks what they printed, plus a few live
 * objects and the recorded FMOD sounds. Each scene print has the form "Object.Component.member =
 * value", and most tests pick lines out of the output by their position. Some tests play a scene
 * file as is. Others build a script inline, or edit a scene file's text before playing it, to
 * reach a case the file does not cover. Scene's constructor already fails the test when the runner
 * reports any error, so a scene that only has to run without errors needs no further check.
 */
using System.Linq;
using FMODUnity;
using UnityEngine;
using Xunit;

public class PropsTests
{
    /// <summary>
    /// Splits on '\n' only, so lines[i] is the i-th printed line; the exact Equal checks hold only
    /// if the runner ends lines without '\r'.
    /// </summary>
    static string[] Lines(Scene scene) => scene.Output.Split('\n');

    [Fact]
    public void MansionRampOpensOnlyOnceUnlockedAndClosesWhenTheLastPlayerLeaves()
    {
        var lines = Lines(Scene.File("scenes/props-mansion-ramp.txt"));

        Assert.Equal("Ramp.Animation.playing = null", lines[0]);
        Assert.Equal("Ramp.Animation.playing = Open", lines[1]);
        Assert.Equal("Board.Transform.eulerAngles = (30.00, 0.00, 0.00)", lines[2]);
        Assert.Equal("Ramp.Animation.playing = Close", lines[3]);
    }

    [Fact]
    public void MissileToyFliesOnItsFuelThenExplodes()
    {
        var scene = Scene.File("scenes/props-missile-toy.txt");
        var missile = scene["Missile"];

        // Above 100 units up shows the fuel carried the missile a long way before it exploded and
        // its object was switched off.
        Assert.True(missile.transform.position.y > 100f);
        Assert.False(missile.activeSelf);
    }

    [Fact]
    public void OriginalMissileToyIsOnlyReplacedOnItsShelf()
    {
        // This missile is built at (10,0,0) without any shelf, and Explode is called directly on
        // it.
        var scene = new Scene("object Missile\nadd Missile Rigidbody\nset Missile.Rigidbody.useGravity false\nadd Missile WorldDynamicObject\nadd Missile SpaceMissileToy\n"
            + "object Nozzle Missile\nset Missile.SpaceMissileToy.centerOfMass @Nozzle\npos Missile 10 0 0\nrun 0.1\ncall Missile.SpaceMissileToy.Explode null\nrun 0.5");

        Assert.Equal(new Vector3(10f, 0f, 0f), scene["Missile"].transform.position);
        // FindObjectsOfType counts only active components, so exactly two active SpaceMissileToy
        // must exist after the explosion, while the missile itself has not moved.
        Assert.Equal(2, Object.FindObjectsOfType<SpaceMissileToy>().Length);
    }

    [Fact]
    public void PhotoRobotShowsAndPrintsThePicture()
    {
        var scene = Scene.File("scenes/props-photo-robot.txt");
        var lines = Lines(scene);
        // The photo's texture is read from the renderer's property block rather than its material,
        // so the block is filled before the check.
        var block = new MaterialPropertyBlock();
        GameObject.Find("Photo(Clone)").GetComponent<MeshRenderer>().GetPropertyBlock(block);

        // The render texture is assigned when the photo is shown, at print 1, and cleared again by
        // print 4, after the print.
        Assert.Equal("Robot.SpacePhotoRobot.renderTexture = Robot_Photo", lines[1]);
        Assert.NotNull(block.GetTexture(Shader.PropertyToID("_MainTex")));
        Assert.Equal("Robot.SpacePhotoRobot.renderTexture = null", lines[4]);
    }

    [Fact]
    public void DroopingDripSlowsAndColoursOnlyWhileThePlayerIsUnderIt()
    {
        var lines = Lines(Scene.File("scenes/props-drooping-drip.txt"));

        // Time scale 1, then 0.1 while the player is under the drip along with a green tint, then
        // back to 1 once the player has left.
        Assert.EndsWith("= 1", lines[0]);
        Assert.EndsWith("= 0.1", lines[1]);
        Assert.EndsWith("RGBA(0.000, 1.000, 0.000, 1.000)", lines[2]);
        Assert.EndsWith("= 1", lines[3]);
    }

    [Fact]
    public void LotusBlursAndTintsThePlayersCameraForAWhile()
    {
        var lines = Lines(Scene.File("scenes/props-lotus.txt"));

        // The tint and blur appear on the player's camera, then the lotus effect component is
        // gone, and after it the tint component.
        Assert.Equal("Camera.ImageEffect_Tint.tint = RGBA(1.000, 0.000, 1.000, 1.000)", lines[0]);
        Assert.Equal("Camera.ImageEffect_Blur.iterations = 3", lines[1]);
        Assert.Equal("Camera.SpacePlant_LotusEffect = null", lines[2]);
        Assert.Equal("Camera.ImageEffect_Tint = null", lines[3]);
    }

    [Fact]
    public void SpaceCactusKnocksOutAndPushesPlayersAwayAndUpOnce()
    {
        var scene = Scene.File("scenes/props-space-cactus.txt");
        var velocity = GameObject.Find("Hip").GetComponent<Rigidbody>().velocity;

        Assert.Contains("bRagdoll = True", scene.Output);
        // A negative x and a positive y mean the push went away from the cactus and upward.
        Assert.True(velocity.x < 0f && velocity.y > 0f);
        // One push of pushForce 10, slowed a little by the body's drag since.
        Assert.InRange(velocity.magnitude, 9f, 10f);
    }

    [Fact]
    public void FlipperRagdollsAndTurnsThePaddleToTheTargetPose()
    {
        var lines = Lines(Scene.File("scenes/props-flipper.txt"));

        Assert.Equal("Flipper.Animation.playing = Flip", lines[0]);
        Assert.EndsWith("= True", lines[1]);
        Assert.Equal("Paddle.Transform.eulerAngles = (0.00, 0.00, 45.00)", lines[2]);
    }

    [Fact]
    public void FlipperIgnoresTriggerColliders()
    {
        // Both the pad and the zone are trigger colliders, so the only contact in this scene is
        // trigger against trigger.
        var scene = new Scene("object Flipper\nadd Flipper SpacePlayAreaFlipper\nadd Flipper Animation\nobject Pad Flipper\nadd Pad BoxCollider\nset Pad.BoxCollider.isTrigger true\nadd Pad ColliderTriggerEvent\n"
            + "new flip AnimationClip\nset $flip.name \"Flip\"\nset $flip.length 0.5\nset Flipper.Animation.clips [$flip]\nset Flipper.SpacePlayAreaFlipper.animation @Flipper\nset Flipper.SpacePlayAreaFlipper.flipClip $flip\n"
            + "set Flipper.SpacePlayAreaFlipper.triggerEvent @Pad\nobject Zone\nadd Zone SphereCollider\nset Zone.SphereCollider.isTrigger true\nrun 0.2");

        // A flip set off by the zone would still be playing at 0.2 s, because the clip is 0.5 s
        // long.
        Assert.False(scene["Flipper"].GetComponent<Animation>().isPlaying);
    }

    [Fact]
    public void HolesWallPlaysTheTouchedHoleWithItsSound()
    {
        var scene = Scene.File("scenes/props-holes-wall.txt");

        Assert.Contains("Hole.Animation.playing = Pop", scene.Output);
        // Exactly one pop sound is expected, however long the touch lasts.
        Assert.Single(RuntimeManager.OneShots, s => s.Path == "event:/hole_pop");
    }

    [Fact]
    public void HolesWallDropsTouchesInTheFirstHalfSecond()
    {
        // string.Replace drops every "run 1\n" line, so the touch falls inside the first half
        // second and the hole never plays.
        var script = Scene.Script("scenes/props-holes-wall.txt").Replace("run 1\n", "");
        var scene = new Scene(script);

        Assert.Contains("Hole.Animation.playing = null", scene.Output);
    }

    [Fact]
    public void SpinningCageTurnsWithItsSoundUntilStopped()
    {
        var scene = Scene.File("scenes/props-spinning-cage.txt");
        var sound = RuntimeManager.Instances.Single(i => i.Path == "event:/cage_loop");

        // The cage is at 90 degrees of yaw exactly twice in the printed output, and its looping
        // sound was started, then cued and released when the cage stopped.
        Assert.Equal(2, scene.Output.Split('\n').Count(l => l == "Cage.Transform.eulerAngles = (0.00, 90.00, 0.00)"));
        Assert.True(sound.Started);
        Assert.True(sound.CueTriggered && sound.Released);
    }

    [Fact]
    public void PositivityRobotSaysItsDialogAfterTheDelay()
    {
        var lines = Lines(Scene.File("scenes/props-positivity-robot.txt"));

        // Nothing is said before the delay; the dialog appears once the delay has passed.
        Assert.EndsWith("= null", lines[0]);
        Assert.EndsWith("= Keep smiling", lines[1]);
    }

    [Fact]
    public void ShipEstateRampPlaysOnlyTheClipsThatChangeItsState()
    {
        var lines = Lines(Scene.File("scenes/props-ship-estate-ramp.txt"));

        // The second "Close" shows that a request for the state the ramp is already in started no
        // new clip.
        Assert.Equal(new[] { "null", "Close", "Close", "Open" }, lines.Take(4).Select(l => l.Split(" = ")[1]));
    }

    [Fact]
    public void SpecialPlanetSwapsWhileThePlayersCameraIsInItsZone()
    {
        var values = Lines(Scene.File("scenes/props-special-planet.txt")).Take(6).Select(l => l.Split(" = ")[1]);

        // Whether the planet shows, as the player's camera enters, stays in and leaves its zone.
        Assert.Equal(new[] { "True", "False", "False", "True", "True", "False" }, values);
    }

    [Fact]
    public void ToyMalletSnapsIntoTheHandAndFlingsWhatItHits()
    {
        var scene = Scene.File("scenes/props-toy-mallet.txt");

        Assert.Contains("bHolding = True", scene.Output);
        Assert.Contains("Crate.Rigidbody.velocity = (0.00, 0.00, 12.00)", scene.Output);
        // One hit leaves exactly one BaseParticle in the world.
        Assert.Single(Object.FindObjectsOfType<BaseParticle>());
    }

    [Fact]
    public void ToyMalletNotHeldHitsNothing()
    {
        // Removing the grab and its print leaves the mallet never held, and the crate is moved to
        // z 20, away from the swing.
        var script = Scene.Script("scenes/props-toy-mallet.txt").Replace("call RightHand.RagdollHandJoint.ForceGrab @Mallet\n", "").Replace("print Mallet.SpaceToyMallet.bHolding\n", "");
        var scene = new Scene(script.Replace("pos Crate 0 0 0", "pos Crate 0 0 20"));

        Assert.Equal(Vector3.zero, scene["Crate"].GetComponent<Rigidbody>().velocity);
    }

    [Fact]
    public void TurtleAppearsOnceTheBundleIsCompleteAndRewardsTheLocalPlayer()
    {
        var scene = Scene.File("scenes/props-turtle-easter-egg.txt");
        // The head clothing the local player has unlocked; exactly one item must be there after
        // the reward.
        var unlocked = scene["Player"].GetComponent<PlayerController>().GetPlayerPersistentData().WardrobeData.GetUnlockedClothingData(ClothingSelectionType.Head);

        Assert.Contains("Turtle(Clone).Animator.stateName = Intro", scene.Output);
        // A second Turtle(Clone) would mean the turtle spawned again after the bundle was
        // completed.
        Assert.Single(Object.FindObjectsOfType<GameObject>(), g => g.name == "Turtle(Clone)");
        Assert.Single(unlocked);
    }
}
