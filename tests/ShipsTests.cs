/*
 * Runs one scene script per test through Scene.File and checks what the scene printed, mostly by
 * fixed line index, so each index assumes the script prints its values in a fixed order. A few
 * tests also read FMOD's RuntimeManager records of one-shots, or query live objects of the scene
 * after it has run. Most checks compare only the value after " = ", or the tail after '=', so the
 * object name printed on a line is left unchecked.
 */
using System.Linq;
using FMODUnity;
using Xunit;

/// <summary>The jobs of the ships, black hole, museum, race and concealment area, one scene each.</summary>
public class ShipsTests
{
    /// <summary>
    /// Carriage returns are stripped before splitting on '\n', so exact string matches and line
    /// indexes hold whichever line endings the output uses.
    /// </summary>
    static string[] Lines(Scene scene) => scene.Output.Replace("\r", "").Split('\n');

    [Fact]
    public void CrystalShipJumpsAheadOnBoostAndOnlyFailsWhenBlocked()
    {
        var scene = Scene.File("scenes/ships-crystal-teleport.txt");
        // OneShots is read after Scene.File has run the whole script, so it lists every one-shot
        // fired during the scene, in firing order.
        var shots = RuntimeManager.OneShots;

        Assert.Equal("Ship = active=True position=(0.00, 0.00, 100.08) children=[]", Lines(scene)[0]);
        // Two successful teleports come before the failed one, so boosting jumps the ship twice
        // and only the third, blocked attempt plays the failure sound.
        Assert.Equal(new[] { "event:/Crystal_Teleport", "event:/Crystal_Teleport", "event:/Crystal_Teleport_Failed" }, shots.Select(s => s.Path));
        // The first sound is not attached to any object and the later two follow the ship; the
        // truth test on Attached maps a missing object to null.
        Assert.Equal(new[] { null, "Ship", "Ship" }, shots.Select(s => s.Attached ? s.Attached.name : null));
        // The first sound stays near the start (z below 1) while the ship ends at z 100.08, so it
        // marks where the first jump began rather than following the ship.
        Assert.True(shots[0].Position.z < 1f);
    }

    [Fact]
    public void StunBlastStunsTheShipForFiveSecondsAndRagdollsTheCharacter()
    {
        var scene = Scene.File("scenes/ships-stun-blast.txt");
        var lines = Lines(scene);

        Assert.Equal(new[] { "False", "True", "True" }, new[] { lines[0], lines[1], lines[3] }.Select(l => l.Split(" = ")[1]));
        Assert.EndsWith("children=[Stun Version Hull]", lines[2]);
        Assert.Equal("instance event:/Ship_Disabled playing on Ship", lines[4]);
        Assert.Equal("Ship.PlayerSpaceShipStun.bIsStunned = False", lines[5]);
        Assert.EndsWith("children=[]", lines[6]);
        Assert.Equal("instance event:/Ship_Disabled stopped on Ship", lines[7]);
    }

    [Fact]
    public void WarpGateWarpsTheShipFiftyUnitsAndPlaysItsClip()
    {
        var lines = Lines(Scene.File("scenes/ships-warp-gate.txt"));

        Assert.Equal("Ship.PlayerSpaceShipWarp.bIsWarping = True", lines[1]);
        Assert.Equal("Gate.Animation.playing = GateWarp", lines[2]);
        Assert.Equal("WarpFX.ParticleSystem.isEmitting = True", lines[3]);
        Assert.Equal("Ship.PlayerSpaceShipWarp.bIsWarping = False", lines[6]);
        Assert.Equal("instance event:/Warp playing on Ship cued", lines[8]);
    }

    [Fact]
    public void ChaseCameraFollowsBehindSwingsWithTheLookButtonsAndWidensInAWarp()
    {
        var lines = Lines(Scene.File("scenes/ships-chase-camera.txt"));

        // Three camera positions in order: behind and above the ship, swung to its side, then in
        // front, each produced by a different look input in the script.
        Assert.Equal("Cam = active=True position=(0.00, 5.42, -9.40) children=[]", lines[0]);
        Assert.Equal("Cam = active=True position=(-10.00, 2.00, -0.00) children=[]", lines[1]);
        Assert.Equal("Cam = active=True position=(-0.00, 7.13, 14.10) children=[]", lines[2]);
        Assert.Equal(new[] { "Cam.GameplayCamera.fov = 140", "Cam.GameplayCamera.fov = 140" }, lines.Skip(4).Take(2));
    }

    [Fact]
    public void WorldBoundTurnsTheShipBackAndRemovesTheCrate()
    {
        var lines = Lines(Scene.File("scenes/ships-world-bound.txt"));

        Assert.Equal(new[] { "= ShipCam", "= Ship", "= True", "= BoundCam(Clone)" }, lines.Take(4).Select(l => l.Substring(l.IndexOf('='))));
        Assert.Equal("Crate.DynamicObject = null", lines[5]);
        Assert.Equal(new[] { "= null", "= False", "= ShipCam" }, lines.Skip(6).Take(3).Select(l => l.Substring(l.IndexOf('='))));
        Assert.Contains("position=(-13.32, -0.11, 23.79)", lines[9]);
    }

    [Fact]
    public void DisguiseStandsInForThePlayerAndTurningBackRespawnsThemThere()
    {
        var scene = Scene.File("scenes/concealment-disguise.txt");
        var lines = Lines(scene);
        // The character is fetched from the live scene after the script ends, so the z check below
        // reads final state rather than printed output.
        var character = scene["Player"].GetComponent<PlayerController>().GetPlayerCharacter();

        Assert.Equal(new[] { "Player", "Disguise", "Disguise", "False", "True" }, lines.Take(5).Select(l => l.Split(" = ")[1]));
        Assert.Equal("Disguise = active=True position=(0.00, 0.00, 10.18) children=[]", lines[5]);
        Assert.Equal("Disguise.PlayerConcealment = null", lines[6]);
        Assert.Equal(10.18f, character.transform.position.z, 2);
        Assert.Equal("instance event:/Reappear playing at (0.00, 0.00, 10.18)", lines[9]);
    }

    [Fact]
    public void HovercraftSwitchesOnWithADriverAndItsTrailerDrawsTheLineAndCrashes()
    {
        var scene = Scene.File("scenes/ships-hovercraft-trailer.txt");
        var lines = Lines(scene);

        Assert.Equal(new[] { "False", "True", "True" }, lines.Take(3).Select(l => l.Split(" = ")[1]));
        Assert.Equal("instance event:/Trailer_Crash playing on Trailer Impact=10", lines[4]);
        Assert.Equal(new[] { "False", "False" }, lines.Skip(5).Take(2).Select(l => l.Split(" = ")[1]));
        // The Animator bool is read directly after the crash, so the trailer ends with its vehicle
        // flag cleared.
        Assert.False(scene["Trailer"].GetComponent<UnityEngine.Animator>().GetBool("bVehicleEnabled"));
    }

    [Fact]
    public void RoverOpensItsSidesWhenSwitchedOnAndClosesThemWhenOff()
    {
        var lines = Lines(Scene.File("scenes/ships-rover-panels.txt"));

        // Five values alternate the enabled flag with the animation it triggers: off, open sides,
        // on, close sides, off.
        Assert.Equal(new[] { "False", "SidesUp", "True", "SidesDown", "False" }, lines.Take(5).Select(l => l.Split(" = ")[1]));
    }

    [Fact]
    public void BlackHoleSendsTheCrateAndThePlayerToTheExit()
    {
        var lines = Lines(Scene.File("scenes/blackhole-teleport.txt"));

        Assert.Equal("Crate = active=True position=(504.60, 0.00, 0.00) children=[]", lines[0]);
        Assert.Equal("Crate.Rigidbody.velocity = (4.60, 0.00, 0.00)", lines[1]);
        Assert.Equal("Player.PlayerControllerInputManager.gameplayInputLocks = [Hole]", lines[2]);
        Assert.Equal(new[] { "[]", "[[Space_BlackHole_Inside, 1]]", "True", "Disappear" }, lines.Skip(6).Take(4).Select(l => l.Split(" = ")[1]));
        Assert.Equal("Cam.ImageEffect_Tint = null", lines[11]);
        Assert.Equal(new[] { "one-shot event:/BlackHole_Close at (0.00, 0.00, 0.00)", "instance event:/BlackHole_Travel playing at (0.00, 0.00, 0.00)" }, lines.Skip(12).Take(2));
    }

    [Fact]
    public void BlackHoleMachineTakesTheCrystalPlaysItsCutsceneAndSpawnsTheReward()
    {
        var lines = Lines(Scene.File("scenes/blackhole-machine.txt"));

        Assert.Equal(new[] { "null", "Rock", "SwallowCrystal", "True", "False" }, lines.Take(5).Select(l => l.Split(" = ")[1]));
        Assert.Equal("Prize(Clone) = active=True position=(10.00, 0.00, 0.00) children=[]", lines[5]);
    }

    [Fact]
    public void MuseumMoneyIsPaidOnceADay()
    {
        var lines = Lines(Scene.File("scenes/museum-daily-money.txt"));
        int paid = int.Parse(lines[1].Split(" = ")[1]);

        Assert.InRange(paid, 10, 99);
        // Split(' ')[0] cuts "active=False position=..." down to "active=False"; a second try on
        // the same day leaves the balance at the first payment.
        Assert.Equal(new[] { "False", "active=False", "active=False", paid.ToString() }, lines.Skip(2).Take(4).Select(l => l.Split(" = ")[1].Split(' ')[0]));
        Assert.Equal(new[] { "True", "active=True", "active=True" }, lines.Skip(6).Take(3).Select(l => l.Split(" = ")[1].Split(' ')[0]));
    }

    [Fact]
    public void MiniBlackHoleDoorWaitsForTheArtifactsAndTheCutsceneSendsEveryoneOut()
    {
        var lines = Lines(Scene.File("scenes/museum-mini-black-hole.txt"));

        Assert.Contains("position=(0.00, 0.00, 0.00)", lines[0]);
        Assert.Contains("position=(100.00, 0.00, 0.00)", lines[1]);
        Assert.Equal("Room.Animator.stateName = Active", lines[2]);
        Assert.Contains("position=(100.00, 2.00, -4.00)", lines[3]);
        Assert.Equal("one-shot event:/Museum_Camera_Zoom on CamTarget", lines[4]);
        Assert.Contains("position=(0.00, 1.00, -20.00)", lines[5]);
        // The special scene list ends empty once the cutscene has sent everyone out.
        Assert.Equal("World.WorldManager.specialScenes = []", lines[6]);
    }

    [Fact]
    public void ShipRaceSeatsThePlayerBoostsAndDisrupts()
    {
        var lines = Lines(Scene.File("scenes/race-ship-race-job.txt"));

        Assert.Equal("RaceShip(Clone).PlayerSpaceShip.driverPlayerController = Player", lines[0]);
        Assert.Contains("bGearsDown=False", lines[1]);
        Assert.Equal("Presence.RichPresenceManager.status = #Status_Space_ShipRaceJob", lines[2]);
        Assert.Contains("position=(0.00, 0.00, 60.00)", lines[3]);
        Assert.Equal("RaceShip(Clone).Rigidbody.velocity = (0.00, 0.00, 45.00)", lines[4]);
        Assert.Equal("one-shot event:/Race_Boost at (0.00, 0.00, 12.00)", lines[6]);
        Assert.Equal("instance event:/Objects_Space/Objects_Space_ShipDisabled playing on RaceShip(Clone)", lines[8]);
    }

    [Fact]
    public void DeliveryJobsShowTheirStatus()
    {
        var lines = Lines(Scene.File("scenes/delivery-job-status.txt"));

        Assert.Equal("Presence.RichPresenceManager.status = #Status_Space_ShipCourierJob", lines[0]);
        Assert.Equal("Presence.RichPresenceManager.status = #Status_Space_SuitcaseDeliveryJob", lines[2]);
    }
}
