/*
 * Checks the wearable clothing abilities and the dye shop through scene scripts. Each script is
 * either run whole with Scene.File or replayed up to a cut point with Setup and then driven by
 * extra commands. Press is one 0.1 s press of the special action, repeated with Enumerable.Repeat
 * where several are needed. Count tallies active objects by exact name, and Get fetches a
 * component from a named scene object.
 */
using System.Linq;
using FMODUnity;
using UnityEngine;
using Xunit;

public class ClothingTests
{
    const string Press = "press Character_Special_01\nrun 0.1\nrelease Character_Special_01\n";

    /// <summary>A scene file up to its first line starting with until, with edits, then the commands.</summary>
    internal static Scene Setup(string file, string until, string then, params (string from, string to)[] edits)
    {
        // TakeWhile keeps lines up to, but not including, the first one starting with until and
        // drops everything after it. An empty until matches every line and leaves an empty script.
        var lines = Scene.Script("scenes/" + file).Split('\n');
        var script = string.Join("\n", lines.TakeWhile(l => !l.StartsWith(until)));
        // Edits apply in order to the cut text only. string.Replace changes every match, so a from
        // found only after the cut changes nothing.
        foreach (var (from, to) in edits)
            script = script.Replace(from, to);
        // The extra commands follow a newline, so they run after the kept setup.
        return new Scene(script + "\n" + then);
    }

    static int Count(string name) => Object.FindObjectsOfType<GameObject>().Count(g => g.name == name);

    static T Get<T>(Scene scene, string name) where T : Component => scene[name].GetComponent<T>();

    [Fact]
    public void AlienGravitySuitDropsADeviceThatLeavesAGeneratorForAWhile()
    {
        var scene = Scene.File("scenes/clothing-alien-gravity-suit.txt");
        var lines = scene.Output.Split('\n');

        // The suit lights go off while the generator clone is recorded in spawned and placed at
        // (0, 0.49, 1). Later the lights come back and spawned is empty.
        Assert.StartsWith("SuitLights = active=False", lines[0]);
        Assert.Equal("Suit.SpaceClothingAlienGravitySuit.spawned = [Generator(Clone)]", lines[1]);
        Assert.StartsWith("Generator = active=True position=(0.00, 0.49, 1.00)", lines[2]);
        Assert.StartsWith("SuitLights = active=True", lines[3]);
        Assert.Equal("Suit.SpaceClothingAlienGravitySuit.spawned = []", lines[4]);
    }

    [Fact]
    public void AlienGravitySuitTakenOffVanishesWhatItPlaced()
    {
        // SetClothingPiece with null for Top removes the suit a second after the press, and no
        // active generator may remain.
        Setup("clothing-alien-gravity-suit.txt", "press", Press + "run 1\ncall PlayerCharacter.CharacterCustomize.SetClothingPiece null Top null null\nrun 1");

        Assert.Equal(0, Count("Generator(Clone)"));
    }

    [Fact]
    public void AlienGravitySuitWithoutASpawnTransformPlacesNothing()
    {
        // Deleting the spawnTransform assignment leaves neither a device nor a generator.
        Setup("clothing-alien-gravity-suit.txt", "press", Press + "run 1", ("set Suit.SpaceClothingAlienGravitySuit.spawnTransform @SuitSpawn", ""));

        Assert.Equal(0, Count("Device(Clone)") + Count("Generator(Clone)"));
    }

    [Fact]
    public void ClothingAbilityHasNoHintNorActionWhileGameplayInputIsOff()
    {
        // Gameplay input is disabled before the press, so no hint shows, the suit lights stay on
        // and nothing is placed.
        var scene = Setup("clothing-alien-gravity-suit.txt", "press", "call Player.PlayerControllerInputManager.DisableGameplayInput @Player false\nrun 0.1\n" + Press
            + "run 1\nprint Player.PlayerControllerInputHint.hints");

        Assert.Contains("hints = []", scene.Output);
        Assert.True(scene["SuitLights"].activeSelf);
        Assert.Equal(0, Count("Generator(Clone)"));
    }

    [Fact]
    public void BlackHoleTellsTheRenderersWhereItIsFromTheHip()
    {
        var scene = Scene.File("scenes/clothing-black-hole.txt");

        // The output must include both head positions, (0, 2, 1, 0) and (-2, 1, 0, 0).
        Assert.Contains("{_LocalHeadPos=(0.00, 2.00, 1.00, 0.00)}", scene.Output);
        Assert.Contains("{_LocalHeadPos=(-2.00, 1.00, 0.00, 0.00)}", scene.Output);
    }

    [Fact]
    public void BlackHoleWithoutItsHipLeavesTheRenderersAlone()
    {
        // The body has a black hole transform and a renderer but no hip. The renderer's property
        // block must stay empty.
        var scene = new Scene("object BlackHole\nobject Body\nadd Body MeshRenderer\nadd Body SpaceClothingBlackHole\nset Body.SpaceClothingBlackHole.blackHoleTransform @BlackHole\n"
            + "set Body.SpaceClothingBlackHole.renderers [@Body]\nrun 0.1");
        var block = new MaterialPropertyBlock();
        Get<MeshRenderer>(scene, "Body").GetPropertyBlock(block);

        Assert.True(block.isEmpty);
    }

    [Fact]
    public void BobbleheadsShowTheNextHeadAndKeepItInTheSave()
    {
        var scene = Scene.File("scenes/clothing-bobbleheads.txt");

        // Head1 replaces Head0, and index 1 is saved. The worn-again copy reports customMask 1,
        // and the bobble sound is attached to Head1.
        Assert.False(scene["Head0"].activeSelf);
        Assert.True(scene["Head1"].activeSelf);
        Assert.Contains("Worn.SpaceClothingBobbleheads.saveFile = {selectedIndex=1}", scene.Output);
        Assert.Contains("WornAgain.SpaceClothingBobbleheads.customMask = 1", scene.Output);
        Assert.Contains(RuntimeManager.OneShots, s => s.Path == "event:/Clothing/Bobble" && s.Attached.name == "Head1");
    }

    [Fact]
    public void BobbleheadsWrapRoundAfterTheLastHead()
    {
        // Three presses, each followed by 0.1 s, bring the selection back to Head0.
        var scene = Setup("clothing-bobbleheads.txt", "press", string.Concat(Enumerable.Repeat(Press + "run 0.1\n", 3)));

        Assert.True(scene["Head0"].activeSelf);
        Assert.False(scene["Head1"].activeSelf);
    }

    [Fact]
    public void CactusShootsItsSpikesAndKnocksOutOthersNearby()
    {
        var scene = Scene.File("scenes/clothing-cactus.txt");
        var lines = scene.Output.Split('\n');

        // The value after " = " on each of the first seven lines must follow this exact False/True
        // pattern.
        Assert.Equal(new[] { "False", "False", "True", "True", "False", "True", "True" }, lines.Take(7).Select(l => l.Split(" = ")[1]));
    }

    [Fact]
    public void CactusPushesOthersAwayAndUp()
    {
        var scene = Setup("clothing-cactus.txt", "press", Press);
        var velocity = Get<PlayerCharacter>(scene, "OtherCharacter").GetHipRigidbody().velocity;

        // The other player's hip must move along +x and upward, with the rise at least half the
        // sideways speed.
        Assert.True(velocity.x > 0f && velocity.y > 0f && velocity.y >= 0.5f * velocity.x);
    }

    [Fact]
    public void CactusWithoutItsBootsDoesNothing()
    {
        // Both the boots call and the BootSpikes find are deleted. The spikes stay rendered, and
        // the other player remains an active ragdoll.
        var scene = Setup("clothing-cactus.txt", "press", Press, ("call PlayerCharacter.CharacterCustomize.SetClothingPiece boots Bottom null null", ""), ("find BootSpikes", ""));

        Assert.True(Get<MeshRenderer>(scene, "Spikes").enabled);
        Assert.True(Get<RagdollController>(scene, "OtherCharacter").IsActiveRagdoll());
    }

    [Fact]
    public void CactusSparesPlayersBeyondItsRadius()
    {
        // The other player moves from x = 3 to x = 11. The spikes still turn off, but that player
        // remains an active ragdoll.
        var scene = Setup("clothing-cactus.txt", "press", Press, ("pos OtherCharacter 3 0 0", "pos OtherCharacter 11 0 0"));

        Assert.False(Get<MeshRenderer>(scene, "Spikes").enabled);
        Assert.True(Get<RagdollController>(scene, "OtherCharacter").IsActiveRagdoll());
    }

    [Fact]
    public void HibachiThrowsFoodThatLeavesAPeel()
    {
        var scene = Scene.File("scenes/clothing-hibachi.txt");

        // The grill animation plays, and the thrown food flies at (0, -0.59, 10). One peel is
        // recorded, and customMask is back to 0.
        Assert.Contains("Grill.Animation.isPlaying = True", scene.Output);
        Assert.Contains("Thrown.Rigidbody.velocity = (0.00, -0.59, 10.00)", scene.Output);
        Assert.Contains("Worn.SpaceClothingHibachi.spawnedBananaPeels = [Peel(Clone)]", scene.Output);
        Assert.Contains("Worn.SpaceClothingHibachi.customMask = 0", scene.Output);
    }

    [Fact]
    public void HibachiForgetsTheBananaOnceItIsDestroyed()
    {
        var scene = Scene.File("scenes/clothing-hibachi.txt");

        Assert.Contains("Worn.SpaceClothingHibachi.spawnedBananas = []", scene.Output);
    }

    [Fact]
    public void HibachiKeepsTheNewestFivePeels()
    {
        // Six presses 1.2 s apart, plus a final second, leave exactly five active peels.
        Setup("clothing-hibachi.txt", "press", string.Concat(Enumerable.Repeat(Press + "run 1.2\n", 6)) + "run 1");

        Assert.Equal(5, Count("Peel(Clone)"));
    }

    [Fact]
    public void HibachiAnimationWithoutItsHibachiThrowsNothing()
    {
        // With the animation's hibachi reference deleted, no active banana clone appears.
        Setup("clothing-hibachi.txt", "press", Press + "run 0.5", ("set Grill.SpaceClothingHibachiAnimation.hibachi @Hibachi.SpaceClothingHibachi", ""));

        Assert.Equal(0, Count("Banana(Clone)"));
    }

    [Fact]
    public void MiningBossDrillSpawnsADrillThatTheNextReplaces()
    {
        var scene = Scene.File("scenes/clothing-mining-boss-drill.txt");
        var lines = scene.Output.Split('\n');

        Assert.StartsWith("ArmLights = active=False", lines[0]);
        Assert.StartsWith("ArmLights = active=True", lines[3]);
        // Unity's bool conversion of an Object is false once it is destroyed, so the first drill
        // is gone and only one drill remains.
        Assert.False(scene["FirstDrill"]);
        Assert.Equal(1, Count("Drill(Clone)"));
    }

    [Fact]
    public void MiningBossDrillIgnoresPressesWhileLocked()
    {
        // A second press one second after the first falls inside the lock and adds no drill.
        Setup("clothing-mining-boss-drill.txt", "press", Press + "run 1\n" + Press + "run 1");

        Assert.Equal(1, Count("Drill(Clone)"));
    }

    [Fact]
    public void MiningBossDrillIsFreedWhenTheArmIsHiddenDuringTheLock()
    {
        // The worn arm is hidden for 0.1 s during the lock. The lights are then on again, and the
        // next press replaces the first drill.
        var scene = Setup("clothing-mining-boss-drill.txt", "press", Press + "find FirstDrill \"Drill(Clone)\"\nactive Worn false\nrun 0.1\nactive Worn true\nrun 0.1\nprint ArmLights\n" + Press + "run 1");

        Assert.StartsWith("ArmLights = active=True", scene.Output);
        Assert.False(scene["FirstDrill"]);
    }

    [Fact]
    public void RabbitHelmetEarsFollowItsLocalVelocity()
    {
        var scene = Scene.File("scenes/clothing-rabbit-helmet.txt");
        var animator = Get<Animator>(scene, "Helmet");

        // Y must read 5 and X 0, to three decimal places.
        Assert.Equal(5f, animator.GetFloat("Y"), 3);
        Assert.Equal(0f, animator.GetFloat("X"), 3);
    }

    [Fact]
    public void RescueJetsPushTheWearerBackWhileOn()
    {
        var scene = Scene.File("scenes/clothing-rescue-jets.txt");
        var lines = scene.Output.Split('\n');

        // The jet emits while the ability is on and the hip moves back past z = -1; later the jet
        // stops.
        Assert.Equal("Jet.ParticleSystem.isEmitting = True", lines[1]);
        Assert.True(scene["Hip"].transform.position.z < -1f);
        Assert.Equal("Jet.ParticleSystem.isEmitting = False", lines[3]);
    }

    [Fact]
    public void RescueJetsStopWhenGameplayInputIsTakenAway()
    {
        // Disabling gameplay input after the press stops the jet. The worn copy is found again,
        // and its customMask reads 0.
        var scene = Setup("clothing-rescue-jets.txt", "press", Press + "call Player.PlayerControllerInputManager.DisableGameplayInput @Player false\nrun 0.1\nfind Worn \"Rescue(Clone)\"\nprint Worn.SpaceClothingRescue.customMask");

        Assert.False(Get<ParticleSystem>(scene, "Jet").isEmitting);
        Assert.Contains("customMask = 0", scene.Output);
    }

    [Fact]
    public void RobotFlightHoversWithThrustersAndEndsWithABoost()
    {
        var scene = Scene.File("scenes/clothing-robot-flight.txt");
        var lines = scene.Output.Split('\n');

        // One handle stops movement, and the hip hovers between heights 1.5 and 2.5. The values at
        // indexes 2 to 6 must match in order.
        Assert.Equal("PlayerCharacter.PlayerCharacterMovement.stopMovementHandles = [System.Object]", lines[0]);
        Assert.InRange(scene["Hip"].transform.position.y, 1.5f, 2.5f);
        Assert.Equal(new[] { "True", "False", "False", "True", "[]" }, lines.Skip(2).Take(5).Select(l => l.Split(" = ")[1]));
    }

    [Fact]
    public void RobotThrusterStopsWhenTheHipTurnsAway()
    {
        // The hip is pushed forward, then backward. 0.06 s after the reversal the front jet has
        // stopped and the back jet emits.
        var scene = Setup("clothing-robot-flight.txt", "press", Press + "run 0.3\nset Hip.Rigidbody.velocity (0,0,5)\nrun 0.1\nset Hip.Rigidbody.velocity (0,0,-5)\nrun 0.06");

        Assert.False(Get<ParticleSystem>(scene, "FrontJet").isEmitting);
        Assert.True(Get<ParticleSystem>(scene, "BackJet").isEmitting);
    }

    [Fact]
    public void DyeShopDyesChosenPiecesAndSavesThemWhenBought()
    {
        var scene = Scene.File("scenes/clothing-dye-shop.txt");
        var clothes = Get<PlayerController>(scene, "Player").GetPlayerPersistentData().CurrentClothes;

        // The cost reads $50, and money falls from the scene's 80 to 30. The helmet turns red, the
        // top blue, the hat keeps its GUID, and the dye UI closes.
        Assert.Contains("CostText.TextMeshProUGUI.text = $50", scene.Output);
        Assert.Contains("money = 30", scene.Output);
        Assert.Equal(Color.red, Get<SpacePlayerController>(scene, "Player").GetSaveSpacePlayer().currentHelmetColor);
        Assert.Equal(Color.blue, clothes.GetPiece(ClothingSelectionType.Top).clothingPrimaryColor);
        Assert.Equal("00000000-0000-0000-0000-0000000000a2", clothes.ClothingHat.clothingPrefabGUID.ToString());
        Assert.False(scene["DyeUI"].activeSelf);
    }

    [Fact]
    public void DyeShopWithoutEnoughMoneyChargesNothingAndStaysOpen()
    {
        // Money is set to 20 instead of 80, below the cost of 50. The purchase is refused with a
        // message, money stays 20, the helmet stays white and the UI stays open.
        var scene = Setup("clothing-dye-shop.txt", "find", "", ("UpdateMoney 80", "UpdateMoney 20"));

        Assert.Contains("Player cannot pay 50 for the dye", scene.Output);
        Assert.Contains("money = 20", scene.Output);
        Assert.Equal(Color.white, Get<SpacePlayerController>(scene, "Player").GetSaveSpacePlayer().currentHelmetColor);
        Assert.True(scene["DyeUI"].activeSelf);
    }

    [Fact]
    public void DyeShopIgnoresSliderMovesRightAfterATabSwitch()
    {
        // The script is cut at the saturation slider, then the top tab is clicked and both sliders
        // move at once before buying. The top must stay white.
        var scene = Setup("clothing-dye-shop.txt", "set SaturationSlider", "click TopTab\nset HueSlider.Slider.value 0.6666667\nset SaturationSlider.Slider.value 1\nclick BuyButton\nrun 0.1");
        var top = Get<PlayerController>(scene, "Player").GetPlayerPersistentData().CurrentClothes.GetPiece(ClothingSelectionType.Top);

        Assert.Equal(Color.white, top.clothingPrimaryColor);
    }

    [Fact]
    public void FreeDyeShopChargesNothing()
    {
        // With cost 0, no "$0" text appears and money stays at 80.
        var scene = Setup("clothing-dye-shop.txt", "find", "", ("set Shop.DyeShop.cost 50", "set Shop.DyeShop.cost 0"));

        Assert.DoesNotContain("$0", scene.Output);
        Assert.Contains("money = 80", scene.Output);
    }
}
