/*
 * Runs the asteroid shower, space projectile, drill cabinet, mine drill, earth drill and breakable
 * asteroid field scenes, then checks printed state, spawned objects and FMOD sounds. Edited
 * variants reuse AsteroidMiningTests.Edited, and two tests build short inline scripts.
 * Object.FindObjectsOfType without an argument returns only active objects, so these counts skip
 * anything deactivated or destroyed.
 */
using System.Linq;
using FMODUnity;
using UnityEngine;
using Xunit;

public class AsteroidShowersTests
{
    [Fact]
    public void ShowersHoldOffForADefenceJobAndASplitAsteroidRewardsTheShipsCrew()
    {
        var scene = Scene.File("scenes/asteroid-showers.txt");
        // Each printed line starting with "Asteroids." is split on ';'. A list of n entries gives
        // n, and an empty list such as "[]" also gives 1.
        var counts = scene.Output.Split('\n').Where(l => l.StartsWith("Asteroids.")).Select(l => l.Split(';').Length).ToArray();

        // The three printed asteroid lists hold 4, 4 and 6 entries, so the count does not change
        // between the first two prints.
        Assert.Equal(new[] { 4, 4, 6 }, counts);
        // The big rock ends inactive at (50, 0, 2.4). Exactly two active pieces exist, and the
        // pilot has exactly one head clothing unlocked.
        Assert.Contains("BigRock = active=False position=(50.00, 0.00, 2.40)", scene.Output);
        Assert.Contains("Piece(Clone) = active=True position=(45.19, 5.00, 0.41)", scene.Output);
        Assert.Equal(2, Object.FindObjectsOfType<AsteroidDefenceAsteroid>().Count(a => a.name == "Piece(Clone)"));
        var pilot = scene["Pilot"].GetComponent<PlayerController>();
        Assert.Single(pilot.GetPlayerPersistentData().WardrobeData.GetUnlockedClothingData(ClothingSelectionType.Head));
    }

    [Fact]
    public void NoShowerOutsideItsHoursAndNoRewardForWhatIsNotAShip()
    {
        // timeOfDay 8 becomes 12, and the PlayerSpaceShip component is deleted from Ship. The
        // first line then shows an empty asteroid list, and the pilot unlocks no head clothing.
        var scene = AsteroidMiningTests.Edited("asteroid-showers.txt", "timeOfDay 8", "timeOfDay 12", "add Ship PlayerSpaceShip\n", "");

        Assert.StartsWith("Asteroids.AsteroidDefenceAsteroidManager.asteroids = []\n", scene.Output);
        var pilot = scene["Pilot"].GetComponent<PlayerController>();
        Assert.Empty(pilot.GetPlayerPersistentData().WardrobeData.GetUnlockedClothingData(ClothingSelectionType.Head));
    }

    [Fact]
    public void SplitPieceWithoutASpawnPointIsSkipped()
    {
        // Deleting the left piece's spawnTransform leaves one active piece instead of two.
        AsteroidMiningTests.Edited("asteroid-showers.txt", "set $pieceLeft.spawnTransform @PieceSpawnLeft\n", "");

        Assert.Single(Object.FindObjectsOfType<AsteroidDefenceAsteroid>(), a => a.name == "Piece(Clone)");
    }

    [Fact]
    public void ShotsStunShipsAndSpitSplatsPlayers()
    {
        var output = Scene.File("scenes/asteroid-space-projectiles.txt").Output;

        // A shot ends inactive where it hit and stuns the ship. Spit ragdolls the player with the
        // hip pushed along z and fades a splat to alpha 0.448. The spit screen ends holding four
        // splat points.
        Assert.Contains("Shot = active=False position=(10.00, 1.00, 18.00) children=[]\nShip.PlayerSpaceShipStun.bIsStunned = True", output);
        Assert.Contains("PlayerCharacter.RagdollController.bRagdoll = True\nHip.Rigidbody.velocity = (0.00, 0.00, 5.98)", output);
        Assert.Contains("Splat(Clone).Image.color = RGBA(1.000, 1.000, 1.000, 0.448)\nGameplayCanvas = active=True position=(0.00, 0.00, 0.00) children=[]", output);
        Assert.EndsWith("SpitScreen(Clone) = active=True position=(0.00, 0.00, 0.00) children=[SplatPoint1; SplatPoint2; SplatPoint3; SplatPoint4]\n", output);
        Assert.Contains(RuntimeManager.OneShots, s => s.Path == "event:/Objects_Space/MonsterPet_Splat" && s.Position == new Vector3(0f, 1f, -0.35f));
    }

    [Fact]
    public void SpitPushesABodyOnceHoweverManyOfItsCollidersItReaches()
    {
        // The crate has a Rigidbody without gravity, its own BoxCollider and a second collider on
        // its child Lid, all 5 units ahead of the spit. The spit flies along +z at 10 with splash
        // radius 3 and force multiplier 1, and the crate's z velocity must come out at 10 within
        // 0.5.
        var scene = new Scene("object Crate\npos Crate 0 0 5\nadd Crate Rigidbody\nset Crate.Rigidbody.useGravity false\nadd Crate BoxCollider\nobject Lid Crate\nadd Lid BoxCollider\n"
            + "object Spit\nadd Spit AsteroidMonsterSpaceProjectile\nset Spit.AsteroidMonsterSpaceProjectile.splashRadius 3\nset Spit.AsteroidMonsterSpaceProjectile.attackForceMul 1\n"
            + "new data SpaceProjectileData\nset $data.rotation (0,0,0)\nset $data.velocity (0,0,10)\nrun 0.1\ncall Spit.AsteroidMonsterSpaceProjectile.ServerSetData $data\nrun 0.5");

        Assert.Equal(10f, scene["Crate"].GetComponent<Rigidbody>().velocity.z, 0.5f);
    }

    [Fact]
    public void PetSpitTooSlowMakesNoSound()
    {
        // The pet hit's speed drops from 5 to 0.5, and no splat sound may play.
        AsteroidMiningTests.Edited("asteroid-space-projectiles.txt", "set $petHit.velocity (0,0,5)", "set $petHit.velocity (0,0,0.5)");

        Assert.DoesNotContain(RuntimeManager.OneShots, s => s.Path == "event:/Objects_Space/MonsterPet_Splat");
    }

    [Fact]
    public void CabinetSpawnsADrillAtItsSpawnPointOncePerHalfSecond()
    {
        var scene = Scene.File("scenes/asteroid-drill-cabinet.txt");
        var drills = Object.FindObjectsOfType<DynamicObject>();

        // The cabinet's spawned list holds one drill, yet two active DynamicObjects stand at the
        // spawn point (2, 1, 0). Two spawn sounds played at the origin.
        Assert.Contains("spawned = [Drill(Clone)]\n", scene.Output);
        Assert.Equal(2, drills.Length);
        Assert.All(drills, d => Assert.Equal(new Vector3(2f, 1f, 0f), d.transform.position));
        Assert.Equal(2, RuntimeManager.OneShots.Count(s => s.Path == "event:/Objects_Space/DrillCabinet_Spawned" && s.Position == Vector3.zero));
    }

    [Fact]
    public void CabinetWithoutASpawnerSpawnsNothingAndStaysSilent()
    {
        // Deleting the limitSpawner assignment leaves no active DynamicObject and no one-shot
        // sound.
        AsteroidMiningTests.Edited("asteroid-drill-cabinet.txt", "set Cabinet.MiningBossDrillCabinet.limitSpawner @Cabinet.DynamicObjectLimitSpawner\n", "");

        Assert.Empty(Object.FindObjectsOfType<DynamicObject>());
        Assert.Empty(RuntimeManager.OneShots);
    }

    [Fact]
    public void MineDrillShakesNearbyCamerasAndItsNpcSpeaks()
    {
        var output = Scene.File("scenes/asteroid-mine-drill.txt").Output;

        // Only the nearby player gets the shake of amplitude 2, frequency 10 and duration 0.5, and
        // the far player's stays null. The NPC then says its line and plays the Point state.
        Assert.Contains("Drill.Animation.isPlaying = True\nNear.PlayerController.lastCameraShake = {amplitude=2, frequency=10, duration=0.5}\nFar.PlayerController.lastCameraShake = null", output);
        Assert.Contains("currentText=Stand back, drilling!}\nNPC.Animator.stateName = Point", output);
    }

    [Fact]
    public void MineDrillIsNotRestartedWhilePlaying()
    {
        // The replacement keeps the Set call and adds 2 s, a Toggle and 1.5 s. The first printed
        // line must then report the animation as not playing.
        var output = AsteroidMiningTests.Edited("asteroid-mine-drill.txt", "call Drill.SpaceAsteroidMineDrill.Set true\n", "call Drill.SpaceAsteroidMineDrill.Set true\nrun 2\ncall Drill.SpaceAsteroidMineDrill.Toggle\nrun 1.5\n").Output;

        Assert.StartsWith("Drill.Animation.isPlaying = False", output);
    }

    [Fact]
    public void EarthDrillSnapsIntoTheHandRunsWhileHeldAndIsNotTakenByTheOtherHand()
    {
        var output = Scene.File("scenes/asteroid-earth-drill.txt").Output;

        // Assert.Equal on the whole output fixes both values and order. The drill is held and
        // snapped at LeftSnap while its animation runs; the right hand grabs nothing; then holding
        // ends and the animation stops.
        Assert.Equal("Drill.SpaceEarthDrill.bHolding = True\nLeftSnap.position = (-0.45, 1.40, 0.20)\nDrill.Animation.isPlaying = True\n"
            + "RightHand.RagdollHandJoint.grabbingObject = null\nDrill.SpaceEarthDrill.bHolding = False\nDrill.Animation.isPlaying = False\n", output);
        var sound = RuntimeManager.Instances.Single();
        // The only FMOD instance was started, stopped with ALLOWFADEOUT and released.
        Assert.True(sound.Started && sound.StopMode == FMOD.Studio.STOP_MODE.ALLOWFADEOUT && sound.Released);
    }

    [Fact]
    public void BreakableFieldShowsLiveAsteroidsNearPlayersAndRecoversTheirFences()
    {
        var output = Scene.File("scenes/asteroid-breakable-field.txt").Output;

        // The full output fixes the sequence. The baked rocks show while the live rock is hidden,
        // and the two swap when a player comes near. The live rock breaks, then the swap reverses
        // and the fence reads unbroken again.
        Assert.Equal("BakedRocks.MeshRenderer.enabled = True\nRock = active=False position=(20.00, 0.00, 20.00) children=[RockIntact; RockBroken]\n"
            + "BakedRocks.MeshRenderer.enabled = False\nRock = active=True position=(20.00, 0.00, 20.00) children=[RockIntact; RockBroken]\n"
            + "RockBroken = active=True position=(20.00, 0.00, 20.00) children=[]\n"
            + "BakedRocks.MeshRenderer.enabled = True\nRock = active=False position=(20.00, 0.00, 20.00) children=[RockIntact; RockBroken]\nRock.Fence.bBroken = False\n", output);
    }

    [Fact]
    public void BakedChunkSwapsOnlyOnItsFirstLoadAndLastUnload()
    {
        // The baked data ties one renderer to one asteroid. Two loaded refs are added and one
        // removed, then the rock is printed, then the last ref is removed.
        var scene = new Scene("object Baked\nadd Baked MeshRenderer\nobject Rock\nadd Rock SpaceBreakableAsteroid\n"
            + "new baked SpaceBreakableAsteroidBakedData [@Baked.MeshRenderer] [@Rock.SpaceBreakableAsteroid] (0,0)\nrun 0.1\n"
            + "call $baked.Init\ncall $baked.AddChunkLoadedRef\ncall $baked.AddChunkLoadedRef\ncall $baked.RemoveChunkLoadedRef\nprint Rock\ncall $baked.RemoveChunkLoadedRef");

        // With one ref left the rock is still active. After the last removal the rock is inactive
        // and the baked renderer is enabled again.
        Assert.StartsWith("Rock = active=True", scene.Output);
        Assert.False(scene["Rock"].activeSelf);
        Assert.True(scene["Baked"].GetComponent<MeshRenderer>().enabled);
    }
}
