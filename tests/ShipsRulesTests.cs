/*
 * Checks the ship, disguise, black hole, museum and race components one rule or error path at a
 * time. Each test builds a small scene inline, often from the DrivenShip or Disguise prefixes
 * followed by its own lines, and reads back prints, transforms and the FMOD sounds recorded during
 * the run. Enter waits a second and then seats Player in the ship, so input given after it reaches
 * the ship. The last test sends network messages through their own Serialize and Deserialize by
 * reflection and checks that the fields come back unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FMODUnity;
using HawkNetworking;
using UnityEngine;
using Xunit;

/// <summary>The rules and error paths the ships, black hole, museum, race and concealment jobs rest on.</summary>
public class ShipsRulesTests
{
    // A ship a player has got into, gears up, standing at the origin.
    const string DrivenShip = "player Player\npos PlayerCharacter 50 0 0\nobject Ship\nset Ship.layer Vehicle\nadd Ship Rigidbody\nset Ship.Rigidbody.useGravity false\nadd Ship BoxCollider\n"
        + "add Ship HawkTransformSync\nadd Ship PlayerSpaceShip\nadd Ship ActionEnterExitInteract\nadd Ship PlayerSpaceShipInput\nadd Ship PlayerSpaceShipStun\n"
        + "set Ship.PlayerSpaceShipStun.hullRenderers []\n";

    /// <summary>
    /// The one second wait comes before the interact so the ship is fully set up before a player
    /// gets in.
    /// </summary>
    const string Enter = "run 1\ncall Ship.ActionEnterExitInteract.Interact @Player\nrun 0.1\n";

    /// <summary>
    /// Removes '\r', takes the given output line and returns what follows " = "; a line without " =
    /// " makes the index throw.
    /// </summary>
    static string Print(Scene scene, int line) => scene.Output.Replace("\r", "").Split('\n')[line].Split(" = ")[1];

    [Fact]
    public void CrystalShipJumpsOncePerPressAndNotDuringAWarp()
    {
        var scene = new Scene(DrivenShip + "add Ship PlayerSpaceShipWarp\nadd Ship CrystalShipMovement\nset Ship.CrystalShipMovement.bGearsDownOnStart false\nset Ship.CrystalShipMovement.teleportSuccessfulOneshot \"ok\"\n"
            + "set Ship.CrystalShipMovement.teleportFailedOneshot \"no\"\n" + Enter + "axis VehicleAccelerate 1\npress VehicleBoost\nrun 1\nrelease VehicleBoost\nrun 0.2\n"
            + "call Ship.PlayerSpaceShipWarp.ServerWarp 500 true\npress VehicleBoost\nrun 0.2");

        // The failed sound comes last, from the press made during the warp.
        Assert.Equal(new[] { "ok", "ok", "no" }, RuntimeManager.OneShots.Select(s => s.Path));
        // Holding boost for a whole second still gives one jump, so z lands between 100 and 150
        // and not at several hundred.
        Assert.InRange(scene["Ship"].transform.position.z, 100f, 150f);
    }

    [Fact]
    public void CrystalShipJumpCarriesEachRiderOnce()
    {
        var scene = new Scene(DrivenShip + "set Ship.ActionEnterExitInteract.seats 2\nadd Ship PlayerSpaceShipWarp\nadd Ship CrystalShipMovement\n"
            + "set Ship.CrystalShipMovement.bGearsDownOnStart false\nplayer Rider\n" + Enter + "call Ship.ActionEnterExitInteract.Interact @Rider\nrun 0.1\naxis VehicleAccelerate 1\npress VehicleBoost\nrun 0.1");

        // Both hips end at exactly z 100; a rider carried twice would be at 200.
        Assert.Equal(new[] { 100f, 100f }, new[] { "PlayerCharacter/Hip", "RiderCharacter/Hip" }.Select(hip => scene[hip].transform.position.z));
    }

    [Fact]
    public void ShipStunWithinATenthOfASecondOfTheLastIsIgnored()
    {
        var scene = new Scene(DrivenShip + "run 1\ncall Ship.PlayerSpaceShipStun.ServerStun (0,0,0) 5\ncall Ship.PlayerSpaceShipStun.ServerStun (0,0,0) 1\nrun 2\n"
            + "print Ship.PlayerSpaceShipStun.bIsStunned");

        // If the second stun's shorter value had replaced the first's 5, the ship would not still
        // be stunned after 2 s.
        Assert.Equal("True", Print(scene, 0));
    }

    [Fact]
    public void StunBlastSparesTheShipCarryingIt()
    {
        var scene = new Scene(DrivenShip + "object Blast Ship\nadd Blast SpaceBaseParticleVehicleStun\nrun 1\ncall Blast.SpaceBaseParticleVehicleStun.Play null\nrun 0.1\n"
            + "print Ship.PlayerSpaceShipStun.bIsStunned");

        Assert.Equal("False", Print(scene, 0));
    }

    [Fact]
    public void WarpNeedsGearsUpAndThrottleUnlessForcedAndLoweringTheGearsEndsIt()
    {
        var scene = new Scene(DrivenShip + "add Ship PlayerSpaceShipMovement\nadd Ship PlayerSpaceShipWarp\n" + Enter
            + "call Ship.PlayerSpaceShipWarp.ServerWarp 50 false\nprint Ship.PlayerSpaceShipWarp.bIsWarping\n"
            + "call Ship.PlayerSpaceShipWarp.ServerWarp 50 true\nprint Ship.PlayerSpaceShipWarp.bIsWarping\n"
            + "run 0.5\ncall Ship.PlayerSpaceShipMovement.ServerSetGearsDown false\ncall Ship.PlayerSpaceShipMovement.ServerSetGearsDown true\nprint Ship.PlayerSpaceShipWarp.bIsWarping");

        // Without throttle the unforced warp is refused, the forced one starts, and lowering the
        // gears ends it.
        Assert.Equal(new[] { "False", "True", "False" }, Enumerable.Range(0, 3).Select(i => Print(scene, i)));
        // Beyond z 5 shows the forced warp moved the ship during the 0.5 s before the gears came
        // down.
        Assert.True(scene["Ship"].transform.position.z > 5f);
    }

    [Fact]
    public void ShipWithNoPilotKeepsItsHeading()
    {
        var scene = new Scene(DrivenShip + "add Ship PlayerSpaceShipMovement\nset Ship.Transform.rotation (0,90,0)\nrun 1");

        // With nobody having entered, the ship's 90 degree yaw holds to within a degree over a
        // second.
        Assert.InRange(scene["Ship"].transform.eulerAngles.y, 89f, 91f);
    }

    [Fact]
    public void ChaseCameraTakesMouseInputToTheLeftWhileRecentring()
    {
        var scene = new Scene(DrivenShip + "add Ship PlayerSpaceShipMovement\nadd Ship PlayerSpaceShipWarp\nobject Cam Player\nadd Cam GameplayCamera\nobject ShipCam Ship\nadd ShipCam SpaceCameraFocusShip\n" + Enter
            + "run 3\naxis LookDeltaX -2\nrun 0.5\nprint ShipCam.SpaceCameraFocusShip.rotationEulers");

        // A yaw of 310 is 50 degrees to the left of 0, showing that the mouse input was taken in
        // while the camera recentred.
        Assert.Equal("(20.00, 310.00, 0.00)", Print(scene, 0));
    }

    [Fact]
    public void WorldBoundLeavesDriverlessShipsAndRemovesOtherVehicles()
    {
        var scene = new Scene(DrivenShip + "set Ship.Rigidbody.velocity (0,0,10)\nobject Rover\npos Rover 10 0 0\nadd Rover Rigidbody\nset Rover.Rigidbody.useGravity false\n"
            + "set Rover.Rigidbody.velocity (0,0,10)\nadd Rover BoxCollider\nadd Rover PlayerVehicle\n"
            + "object Bound\npos Bound 0 0 10\nadd Bound BoxCollider\nset Bound.BoxCollider.isTrigger true\nset Bound.BoxCollider.size (100,100,1)\nadd Bound SpaceWorldBound\nrun 1.5\n"
            + "print Ship.PlayerSpaceShipWorldBound\nprint Rover.PlayerVehicle");

        // The ship shows no world bound component while the rover's PlayerVehicle is gone; both
        // were driven into the bound at z 10.
        Assert.Equal(new[] { "null", "null" }, new[] { Print(scene, 0), Print(scene, 1) });
        // Unity's bool conversion on the component shows the ship is still there after crossing
        // the bound.
        Assert.True(scene["Ship"].GetComponent<PlayerSpaceShip>());
    }

    [Fact]
    public void CharacterTouchingTheWorldWallIsRespawned()
    {
        // The player walks forward into the wall at z 3 and is expected back at the spawn point at
        // z -30.
        var scene = new Scene("player Player\nobject Spawn\npos Spawn 0 0 -30\nadd Spawn PlayerCharacterSpawnPoint\nobject Wall\npos Wall 0 1 3\nadd Wall BoxCollider\nadd Wall SpaceWorldBound\n"
            + "run 0.1\naxis Vertical 1\nrun 1");

        // The third argument compares to one decimal place, so small settling around -30 still
        // passes.
        Assert.Equal(-30f, scene["Player"].GetComponent<PlayerController>().GetPlayerCharacter().transform.position.z, 1);
    }

    // A disguise the server gives to Player: its scene, to be followed by the test's own lines.
    const string Disguise = "player Player\nobject Disguise\nadd Disguise Rigidbody\nset Disguise.Rigidbody.useGravity false\nadd Disguise CameraFocusFrog\n"
        + "add Disguise PlayerConcealment\nadd Disguise PlayerConcealmentInput\nadd Disguise PlayerConcealmentMovement\nnew text LocalizedString\nset Disguise.PlayerConcealment.turnBackText $text\n"
        + "run 0.1\ncall Disguise.PlayerConcealment.ServerAssignPlayerController @Player\n";

    [Fact]
    public void DisguiseKeepsItsFirstPlayer()
    {
        // A second player and then null are assigned after Player; neither may replace the first.
        var scene = new Scene(Disguise + "player Other\ncall Disguise.PlayerConcealment.ServerAssignPlayerController @Other\n"
            + "call Disguise.PlayerConcealment.ServerAssignPlayerController null\nrun 0.5\nprint Disguise.PlayerConcealment.playerController");

        Assert.Equal("Player", Print(scene, 0));
    }

    [Fact]
    public void DisguiseWhosePlayerLeavesVanishes()
    {
        // Destroying Player's network object must take the disguise with it within the following
        // second.
        var scene = new Scene(Disguise + "run 0.02\ncall Player.HawkNetworkObject.Destroy\nrun 1");

        // Unity's bool conversion is false for a destroyed object, so this checks that the
        // disguise is gone.
        Assert.False(scene["Disguise"]);
    }

    [Fact]
    public void DisguiseWithItsMovementSwitchedOffStaysPut()
    {
        // Forward input after the movement component is disabled must leave the disguise exactly
        // at the origin.
        var scene = new Scene(Disguise + "run 0.5\nset Disguise.PlayerConcealmentMovement.enabled false\naxis Vertical 1\nrun 1");

        Assert.Equal(Vector3.zero, scene["Disguise"].transform.position);
    }

    [Fact]
    public void DisguiseInWaterTurnsBack()
    {
        // Adding a collider to the disguise starts its overlap with the water trigger, which makes
        // it turn back and disappear.
        var scene = new Scene(Disguise + "run 0.5\nobject Pond\nadd Pond BoxCollider\nset Pond.BoxCollider.isTrigger true\nadd Pond Water\nadd Disguise BoxCollider\nrun 0.1");

        Assert.False(scene["Disguise"]);
    }

    [Fact]
    public void TrailerBumpsAndRagdollHitsAreNoCrash()
    {
        // The trailer hits a wall and then a body on the Ragdoll layer; Scene already fails the
        // test on any runner error.
        var scene = new Scene("object Hover\nadd Hover PlayerSpaceHovercraft\nobject Trailer Hover\nadd Trailer Rigidbody\nset Trailer.Rigidbody.useGravity false\nadd Trailer BoxCollider\n"
            + "add Trailer LineRenderer\nadd Trailer PlayerSpaceHovercraftSound\nadd Trailer PlayerSpaceHovercraftTrailer\nset Trailer.PlayerSpaceHovercraftTrailer.lineRenderer @Trailer.LineRenderer\n"
            + "object Wall\npos Wall 0 0 -3\nadd Wall BoxCollider\nobject Body\npos Body 3 0 0\nset Body.layer Ragdoll\nadd Body BoxCollider\n"
            + "run 0.1\nset Trailer.Rigidbody.velocity (0,0,-2)\nrun 1\nset Trailer.Rigidbody.velocity (20,0,0)\nrun 0.5");

        // No sound instances may be left behind after the hits.
        Assert.Empty(RuntimeManager.Instances);
    }

    [Fact]
    public void BlackHoleLetsKinematicBodiesBe()
    {
        var scene = new Scene("object Hole\nadd Hole SpaceBlackHoleForce\nadd Hole SpaceBlackHole\nobject Pull Hole\nadd Pull RigidbodyTriggerEvent\n"
            + "object Teleport Hole\nadd Teleport BoxCollider\nset Teleport.BoxCollider.isTrigger true\nadd Teleport ColliderTriggerEvent\nobject Calm Hole\nadd Calm WobblyPlayerCharacterTrigger\n"
            + "object Exit\npos Exit 100 0 0\nset Hole.SpaceBlackHoleForce.forceTrigger @Pull.RigidbodyTriggerEvent\nset Hole.SpaceBlackHole.teleportTrigger @Teleport.ColliderTriggerEvent\n"
            + "set Hole.SpaceBlackHole.disableInputTrigger @Calm.WobblyPlayerCharacterTrigger\nset Hole.SpaceBlackHole.spawnPoints [@Exit]\n"
            + "object Post\nadd Post Rigidbody\nset Post.Rigidbody.isKinematic true\nadd Post BoxCollider\nadd Post MeshRenderer\nrun 0.5");

        // The kinematic post sits inside the pull and the teleport trigger but must not be moved
        // to the exit at x 100.
        Assert.Equal(Vector3.zero, scene["Post"].transform.position);
    }

    [Fact]
    public void MuseumMoneyAskedForWithoutItsKeeperPaysNothing()
    {
        // The money bag is requested with no keeper in the scene.
        var scene = new Scene("object Rewards\nadd Rewards RewardManager\nobject Jar\nadd Jar SpaceMuseumDailyMoney\nset Jar.SpaceMuseumDailyMoney.moneySpawnTransform @Jar\n"
            + "object Ready\nadd Ready SpaceMuseumDailyMoneyPredicate\nrun 0.1\ncall Jar.SpaceMuseumDailyMoney.ClientRequestMoneyBag\nrun 0.1\nprint Rewards.RewardManager.moneyDropped");

        // Nothing is paid, and the predicate stays false.
        Assert.Equal("0", Print(scene, 0));
        Assert.False(scene["Ready"].GetComponent<SpaceMuseumDailyMoneyPredicate>().IsTrue());
    }

    [Fact]
    public void MiniBlackHoleDoorWithoutAMissionLetsNobodyThrough()
    {
        // The player starts at z -5, outside the door, and is then moved into it at z 0.
        var scene = new Scene("player Player\npos PlayerCharacter 0 -1 -5\nobject Inside\npos Inside 100 0 0\nobject Door\nadd Door BoxCollider\nset Door.BoxCollider.isTrigger true\n"
            + "add Door TransitionDoor\nset Door.TransitionDoor.exitTransform @Inside\nadd Door SpaceMuseumMiniBlackHoleTransitionDoor\n"
            + "set Door.SpaceMuseumMiniBlackHoleTransitionDoor.transitionDoor @Door.TransitionDoor\nset Door.SpaceMuseumMiniBlackHoleTransitionDoor.artifactsRequired []\n"
            + "run 0.1\npos PlayerCharacter 0 -1 0\nrun 0.1");

        // Being let through would move the player to the exit at x 100.
        Assert.Equal(0f, scene["Player"].GetComponent<PlayerController>().GetPlayerTransform().position.x);
    }

    [Fact]
    public void RaceCourseSpawnsOnceAndGoesOnce()
    {
        // A Destroy before any spawn, a second Spawn and a second Destroy must all pass without
        // errors.
        var scene = new Scene("prefab Ring ring\nadd Ring DynamicObject\nobject Point\nnew course SpaceShipRaceObjectSpawner\nset $course.prefab ring\nset $course.spawnPoints [@Point]\n"
            + "call $course.Destroy\ncall $course.Spawn\ncall $course.Spawn\nrun 0.1\nprint Ring(Clone)\ncall $course.Destroy\ncall $course.Destroy\nrun 0.1");

        Assert.StartsWith("active=True", Print(scene, 0));
        // Had the repeated Spawn made a second ring, it would still be found after Destroy.
        Assert.DoesNotContain(UnityEngine.Object.FindObjectsOfType<GameObject>(), g => g.name == "Ring(Clone)");
    }

    [Fact]
    public void SpeedBoostLeavesShipsNotOnTheRace()
    {
        var scene = new Scene(DrivenShip + "add Ship PlayerSpaceShipMovement\nobject Ring\npos Ring 0 0 5\nadd Ring BoxCollider\nset Ring.BoxCollider.isTrigger true\n"
            + "add Ring SpaceShipRaceJobSpeedBoost\nset Ring.SpaceShipRaceJobSpeedBoost.speedBoostSound \"boost\"\n" + Enter + "set Ship.Rigidbody.velocity (0,0,10)\nrun 1");

        // A ship that is not on the race gets no boost sound, and drag takes its speed below the
        // 10 it was given.
        Assert.Empty(RuntimeManager.OneShots);
        Assert.True(scene["Ship"].GetComponent<Rigidbody>().velocity.z < 10f);
    }

    [Fact]
    public void WireMessagesComeBackAsTheyWereSent()
    {
        Assert.Equal(90f, (float)Get(RoundTrip("SpacePortCannonInputData", ("cameraX", 1f), ("cameraY", 90f), ("bFire", true)), "cameraY"));
        Assert.Equal(-1f, (float)Get(RoundTrip("SpaceHovercraftInput", ("acceleration", 1f), ("sideMovement", -1f), ("cameraY", 180f)), "sideMovement"));
        // Equal here allows a difference in the first decimal place.
        Assert.Equal(180f, (float)Get(RoundTrip("ConcealmentInput", ("side", 1f), ("cameraY", 180f), ("bJump", true)), "cameraY"), 1);
        Assert.Equal(new Vector3(0, 2, 0), (Vector3)Get(RoundTrip("SpaceProjectileData", ("position", Vector3.one), ("rotation", Quaternion.Euler(0, 90, 0)), ("velocity", new Vector3(0, 2, 0))), "velocity"));

        var type = typeof(PlayerVehicle).Assembly.GetType("SpaceBlackHoleMessage");
        // Two fresh instances of the message type, one sent and one filled from its bytes.
        IHawkMessage sent = (IHawkMessage)Activator.CreateInstance(type), received = (IHawkMessage)Activator.CreateInstance(type);
        ((List<uint>)Get(sent, "characterNetworkids")).AddRange(new uint[] { 7, 300 });
        received.Deserialize(sent.SerializeNonAlloc());
        Assert.Equal(new uint[] { 7, 300 }, (List<uint>)Get(received, "characterNetworkids"));
    }

    static object Get(object message, string field) => message.GetType().GetField(field).GetValue(message);

    /// <summary>
    /// Sets the given fields on a new message, writes it into a HawkNetWriter and reads the bytes
    /// into a second instance through the Deserialize overload that takes a HawkNetReader.
    /// </summary>
    static object RoundTrip(string typeName, params (string field, object value)[] fields)
    {
        var type = typeof(PlayerVehicle).Assembly.GetType(typeName);
        object sent = Activator.CreateInstance(type), received = Activator.CreateInstance(type);
        foreach (var (field, value) in fields)
            type.GetField(field).SetValue(sent, value);
        var writer = new HawkNetWriter();
        type.GetMethod("Serialize").Invoke(sent, new object[] { writer });
        type.GetMethod("Deserialize", new[] { typeof(HawkNetReader) }).Invoke(received, new object[] { new HawkNetReader(writer.ToArray()) });
        // Only bool fields are checked here; the caller checks the other values on the returned
        // message.
        foreach (var (field, value) in fields.Where(f => f.value is bool))
            Assert.Equal(value, type.GetField(field).GetValue(received));
        return received;
    }
}
