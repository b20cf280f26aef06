/*
 * Checks the detective coat, the dye shop preview and the spaceship customize shop through their
 * scene scripts. Setup forwards to ClothingTests.Setup, so each variant replays a scene's opening
 * commands with edits and then runs its own steps. Count tallies active GameObjects by exact name.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class ClothingShopTests
{
    /// <summary>
    /// One press and release of the special action, held 0.1 s. Unlike the Press in ClothingTests,
    /// it then waits a further 0.3 s.
    /// </summary>
    const string Press = "press Character_Special_01\nrun 0.1\nrelease Character_Special_01\nrun 0.3\n";

    static Scene Setup(string file, string until, string then, params (string from, string to)[] edits) => ClothingTests.Setup(file, until, then, edits);

    /// <summary>
    /// FindObjectsOfType without includeInactive skips inactive objects, so a deactivated or
    /// destroyed clone counts as zero.
    /// </summary>
    static int Count(string name) => Object.FindObjectsOfType<GameObject>().Count(g => g.name == name);

    const string Coat = "clothing-detective-concealment.txt";

    [Fact]
    public void DetectiveCoatSpawnsADisguiseAtTheChestOncePerWearing()
    {
        // The coat first owns the input hint, and the spawn appears at (3, 1.4, 0) with its
        // concealment tied to the player. The player's transform is then overridden by the
        // disguise, and the hint moves to it; index 4 is left unchecked. Exactly one disguise
        // exists at the end.
        var lines = Scene.File("scenes/" + Coat).Output.Split('\n');

        Assert.Equal("Player.PlayerControllerInputHint.hints.0.owner = Coat(Clone)", lines[0]);
        Assert.StartsWith("Spawned = active=True position=(3.00, 1.40, 0.00)", lines[1]);
        Assert.Equal("Spawned.PlayerConcealment.playerController = Player", lines[2]);
        Assert.Equal("Player.PlayerController.playerTransformOverride = Disguise(Clone)", lines[3]);
        Assert.Equal("Player.PlayerControllerInputHint.hints.0.owner = Disguise(Clone)", lines[5]);
        Assert.Equal(1, Count("Disguise(Clone)"));
    }

    [Fact]
    public void DetectiveCoatWithNoValidPrefabSpawnsNothingAndIsUsedUp()
    {
        // The script is cut at "find Spawned", and the concealmentPrefab assignment is deleted.
        // The press still sets customMask to 1 and clears the hints, but no disguise appears.
        var scene = Setup(Coat, "find Spawned", "print Worn.SpaceClothingDetectiveConcealment.customMask\nprint Player.PlayerControllerInputHint.hints",
            ("set Coat.SpaceClothingDetectiveConcealment.concealmentPrefab disguise", ""));

        Assert.Equal(0, Count("Disguise(Clone)"));
        Assert.Contains("customMask = 1", scene.Output);
        Assert.Contains("hints = []", scene.Output);
    }

    [Fact]
    public void DetectiveCoatDestroysASpawnThatIsNotADisguise()
    {
        // The prefab's PlayerConcealment is swapped for a HawkNetworkBehaviour, and no active
        // disguise may remain.
        Setup(Coat, "find Spawned", "run 0.1", ("add Disguise PlayerConcealment", "add Disguise HawkNetworkBehaviour"));

        Assert.Equal(0, Count("Disguise(Clone)"));
    }

    [Fact]
    public void DetectiveCoatHasNoHintNorActionWhileKnockedOut()
    {
        // The cut falls at the first line starting with "print". Because the character is knocked
        // out before the press, no hint shows, customMask stays 0 and nothing spawns.
        var scene = Setup(Coat, "print", "call PlayerCharacter.RagdollController.Knockout\nrun 0.1\nprint Player.PlayerControllerInputHint.hints\n" + Press
            + "print Worn.SpaceClothingDetectiveConcealment.customMask");

        Assert.Contains("hints = []", scene.Output);
        Assert.Contains("customMask = 0", scene.Output);
        Assert.Equal(0, Count("Disguise(Clone)"));
    }

    [Fact]
    public void DyeShopPreviewTurnsWithTheMouseHeldOverItAndWithAJoystickThatShowsTheHints()
    {
        var lines = Scene.File("scenes/clothing-dye-shop.txt").Output.Split('\n');

        // The preview yaw reads 50 first. The LB hint is hidden, then shown, and the yaw then
        // reaches 75.
        Assert.Equal("Preview.Transform.localEulerAngles = (0.00, 50.00, 0.00)", lines[1]);
        Assert.StartsWith("LB = active=False", lines[2]);
        Assert.StartsWith("LB = active=True", lines[3]);
        Assert.Equal("Preview.Transform.localEulerAngles = (0.00, 75.00, 0.00)", lines[4]);
    }

    const string Shop = "clothing-spaceship-customize-shop.txt";

    [Fact]
    public void SpaceshipShopTakesInALandedShipAndPaintsItWhenBought()
    {
        var lines = Scene.File("scenes/" + Shop).Output.Split('\n');

        // The in-use light comes on and the free light goes off. The ship is held kinematic at
        // health 100, and the stage at height 5000 holds the shop UI. After buying, the ship is
        // red, the stage is gone, the free light is back and the ship is no longer kinematic.
        Assert.StartsWith("InUseLight = active=True", lines[1]);
        Assert.StartsWith("FreeLight = active=False", lines[2]);
        Assert.Equal("Ship.Rigidbody.isKinematic = True", lines[3]);
        Assert.Equal("Ship.PlayerVehicleDestructable.health = 100", lines[4]);
        Assert.Equal("Stage = active=True position=(0.00, 5000.00, 0.00) children=[ShopUI(Clone)]", lines[5]);
        Assert.Equal("Ship.PlayerVehicleCustomizeBase.colors = [RGBA(1.000, 0.000, 0.000, 1.000)]", lines[7]);
        Assert.Equal("Stage = none", lines[8]);
        Assert.StartsWith("FreeLight = active=True", lines[10]);
        Assert.Equal("Ship.Rigidbody.isKinematic = False", lines[11]);
    }

    [Fact]
    public void SpaceshipShopTurnsAwayAShipWithNothingToCustomizeAndSaysWhy()
    {
        // Deleting the PlayerVehicleCustomizeBase component and its colours leaves nothing to
        // customize. The shop stays free, tells the player why, and makes no display.
        var scene = Setup(Shop, "find Stage", "print Player.PlayerControllerInteractor.notifications", ("add Ship PlayerVehicleCustomizeBase", ""), ("set Ship.PlayerVehicleCustomizeBase.colors [(1,1,1,1)]", ""));

        Assert.Contains("InUseLight = active=False", scene.Output);
        Assert.Contains("notifications = [[Shop (SpaceShipVehicleCustomizeShop), Not customizable]]", scene.Output);
        Assert.Equal(0, Count("Display(Clone)"));
    }

    [Fact]
    public void SpaceshipShopCancelledLeavesTheLookAndIsRefusedWhileInUse()
    {
        // A second ServerEnterShop while the shop is in use gives the error. Cancelling keeps the
        // white colour, frees the shop and leaves no display.
        var scene = Setup(Shop, "new paint", "call Shop.SpaceShipVehicleCustomizeShop.ServerEnterShop @Ship @Player\n"
            + "call Shop.SpaceShipVehicleCustomizeShop.RequestCancel @Player\nrun 0.1\nprint Ship.PlayerVehicleCustomizeBase.colors\nprint FreeLight");

        Assert.Contains("Error: The shop is already in use!", scene.Output);
        Assert.Contains("colors = [RGBA(1.000, 1.000, 1.000, 1.000)]", scene.Output);
        Assert.Contains("FreeLight = active=True", scene.Output);
        Assert.Equal(0, Count("Display(Clone)"));
    }

    [Fact]
    public void SpaceshipShopFreesItselfAndVanishesTheShipWhenTheDriverDies()
    {
        // Destroying the character and waiting 2 s frees the shop and leaves neither the ship nor
        // a display active.
        var scene = Setup(Shop, "new paint", "call Object.Destroy @PlayerCharacter\nrun 2\nprint FreeLight");

        Assert.Contains("FreeLight = active=True", scene.Output);
        Assert.Equal(0, Count("Ship") + Count("Display(Clone)"));
    }
}
