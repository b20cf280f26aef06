/*
 * Tests the mechanic job's item tube, job ship and its animation relay, ship evacuation, vehicle
 * destroyer and tool spawn slot. Tests use scene files and variants edited with (old, new) text
 * pairs. Most assertions compare the sequence of printed values for a path, or count live objects
 * by exact name once the script has finished.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class MechanicTests
{
    /// <summary>
    /// Same shared print helper as the other test classes.
    /// </summary>
    static string[] Printed(Scene scene, string path) => ArcadeTests.Printed(scene, path);

    /// <summary>
    /// Counts only what FindObjectsOfType returns, so inactive objects are excluded.
    /// </summary>
    static int Count(string name) => Object.FindObjectsOfType<GameObject>().Count(g => g.name == name);


    [Fact]
    public void ItemTubeDragsPropsAlongAndLetsAGrabbedOneGoThenStopVanishesAll()
    {
        var scene = Scene.File("scenes/mechanic-item-tube.txt");

        // The bolt clone is printed once, at (1.88, 2, 0) along the tube, with no children.
        Assert.Equal("active=True position=(1.88, 2.00, 0.00) children=[]", Printed(scene, "Bolt(Clone)").Single());
        // The bolt is among the spawned instances, and by the second print the instances list
        // starts empty after the grab.
        Assert.Equal(new[] { "[Bolt(Clone)]" }, Printed(scene, "Tube.SpaceMechanicJobItemTube.spawnedInstances"));
        Assert.StartsWith("[]", Printed(scene, "Tube.SpaceMechanicJobItemTube.instances")[1]);
        // After the tube stops, neither the bolt nor its mover clone remains.
        Assert.Equal(0, Count("Bolt(Clone)"));
        Assert.Equal(0, Count("PhyscisMover_Bolt(Clone)"));
    }

    [Fact]
    public void ItemTubeSendsWantedItemsFromItsQueueAndVanishesPropsPastTheLastNode()
    {
        // Adds a Gear prefab, queues it before starting the tube and runs for 24 seconds. The grab
        // and stop steps are replaced.
        var scene = Scene.Edited("mechanic-item-tube.txt",
            ("prefab Bolt bolt", "prefab Gear gear\nadd Gear DynamicObject\nadd Gear Rigidbody\nprefab Bolt bolt"),
            ("call Tube.SpaceMechanicJobItemTube.ServerStartItemTube", "call Tube.SpaceMechanicJobItemTube.AddToItemQueue gear\ncall Tube.SpaceMechanicJobItemTube.ServerStartItemTube\nrun 24"),
            ("call RightHand", "#"), ("call Tube.SpaceMechanicJobItemTube.ServerStopItemTube", "#"));

        // The queued gear passed through the instances, one or two clones remain live, and every
        // clone body lies below z 8.
        Assert.Contains("Gear(Clone)", string.Join(" ", Printed(scene, "Tube.SpaceMechanicJobItemTube.instances")));
        Assert.InRange(Count("Gear(Clone)") + Count("Bolt(Clone)"), 1, 2);
        Assert.All(Object.FindObjectsOfType<Rigidbody>().Where(r => r.name.EndsWith("(Clone)")), r => Assert.True(r.position.z < 8f));
    }

    [Fact]
    public void ItemTubeWithoutNodesOrSwitchedOffSpawnsNothing()
    {
        // Two variants: an empty node list, or the tube deactivated. The bolt prints and grab are
        // removed, and no bolt clone may exist.
        foreach (var edit in new[] { ("[@Node0; @Node1; @Node2]", "[]"), ("player P", "active Tube false\nplayer P") })
        {
            Scene.Edited("mechanic-item-tube.txt", edit, ("print Bolt(Clone)", ""), ("print PhyscisMover_Bolt(Clone)", ""), ("call RightHand.RagdollHandJoint.ForceGrab @Bolt(Clone)", ""));

            Assert.Equal(0, Count("Bolt(Clone)"));
        }
    }

    [Fact]
    public void ShipAnimationEventsReachTheShipAndSwitchTheThrusters()
    {
        var scene = Scene.File("scenes/mechanic-ship-thrusters.txt");

        // The stage goes Arriving, Landed, FlownAway. The right thruster starts not emitting and
        // then emits, and the body animator updates with physics.
        Assert.Equal(new[] { "Arriving", "Landed", "FlownAway" }, Printed(scene, "Ship.SpaceMechanicJobShip.stage"));
        Assert.Equal(new[] { "False", "True" }, Printed(scene, "ThrusterRight.ParticleSystem.isEmitting"));
        Assert.Equal("AnimatePhysics", Printed(scene, "Body.Animator.updateMode").Single());
    }

    [Fact]
    public void ShipAnimationWithoutAShipRelaysNothing()
    {
        // Without SetJobShip the stage stays Waiting in every print and the thruster never emits.
        var scene = Scene.Edited("mechanic-ship-thrusters.txt", ("call Body.SpaceMechanicJobShipAnimation.SetJobShip @Ship.SpaceMechanicJobShip", ""));

        Assert.All(Printed(scene, "Ship.SpaceMechanicJobShip.stage"), s => Assert.Equal("Waiting", s));
        Assert.All(Printed(scene, "ThrusterRight.ParticleSystem.isEmitting"), s => Assert.Equal("False", s));
    }

    [Fact]
    public void EvacuationRespawnsThePlayersInTheShipAtTheSpawnPointsInTurn()
    {
        var scene = Scene.File("scenes/mechanic-ship-evacuate.txt");

        // A and B go to the two spawn points in turn, at x -3 and 3, while C stays at (0, 0, 40).
        Assert.Equal(new Vector3(-3, 0, 0), scene["ACharacter"].transform.position);
        Assert.Equal(new Vector3(3, 0, 0), scene["BCharacter"].transform.position);
        Assert.Equal(new Vector3(0, 0, 40), scene["CCharacter"].transform.position);
    }

    [Fact]
    public void EvacuationSkipsAPlayerWhoseSpawnPointIsMissingAndNeedsSpawnPoints()
    {
        // With Exit1 null, A still goes to Exit0 and B stays at (-1, 0, 21). With no spawn points
        // at all, A stays at (1, 0, 20).
        var skipped = Scene.Edited("mechanic-ship-evacuate.txt", ("@Exit1.PlayerCharacterSpawnPoint]", "null]"));
        Assert.Equal(new Vector3(-3, 0, 0), skipped["ACharacter"].transform.position);
        Assert.Equal(new Vector3(-1, 0, 21), skipped["BCharacter"].transform.position);

        var none = Scene.Edited("mechanic-ship-evacuate.txt", ("[@Exit0.PlayerCharacterSpawnPoint; @Exit1.PlayerCharacterSpawnPoint]", "[]"));
        Assert.Equal(new Vector3(1, 0, 20), none["ACharacter"].transform.position);
    }

    [Fact]
    public void VehicleDestroyerDestroysAVehicleByItsPartAndLetsOtherBodiesPass()
    {
        var scene = Scene.File("scenes/mechanic-vehicle-destroyer.txt");

        // The rover is printed at (1.5, 0, 2) with its Wheel, then as none. The crate is not
        // destroyed.
        Assert.Equal(new[] { "active=True position=(1.50, 0.00, 2.00) children=[Wheel]", "none" }, Printed(scene, "Rover"));
        Assert.True(scene["Crate"]);
    }

    [Fact]
    public void ToolSlotSpawnsOnceAndAToolArrivingAfterDestroyIsDestroyed()
    {
        var scene = Scene.File("scenes/mechanic-tool-spawn.txt");

        // The slot's instance is the wrench at (2, 1, 0) once, then null with no wrench in the two
        // later prints.
        Assert.Equal(new[] { "Wrench(Clone)", "null", "null" }, Printed(scene, "$slot.instance"));
        Assert.Equal(new[] { "active=True position=(2.00, 1.00, 0.00) children=[]", "none", "none" }, Printed(scene, "Wrench(Clone)"));
    }
}
