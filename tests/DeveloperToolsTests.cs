/*
 * Exercises the developer menu tools through short scene scripts, some read from files and some
 * written inline. The tools covered are the menu and sandbox buttons, the object manager item, the
 * debug colour overlay and shell texturing. Inline scripts declare a player, prefab or object,
 * create a component with new, set its fields, call its methods and run time forward. The test
 * then reads components off named objects or searches the captured output.
 */
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class DeveloperToolsTests
{
    [Fact]
    public void MenuButtonActionRunsWithThePlayerAndShowsItsText()
    {
        var scene = Scene.File("sample.txt");

        // The label takes the action's text, and invoking the action logs the player controller it
        // was given.
        Assert.Equal("Say hello", scene["Label"].GetComponent<TextMeshProUGUI>().text);
        Assert.Contains("Player (PlayerController)", scene.Output);
    }

    [Fact]
    public void MenuButtonActionWithoutAButtonDoesNothing()
    {
        // Assigns the action with a null button. The output must then never mention the player
        // controller, so the action did not run.
        var scene = new Scene("player Player\nnew action DeveloperMenuButtonAction \"Hello\" Debug.Log\ncall $action.Assign null @Player\nrun 0.1");

        Assert.DoesNotContain("PlayerController", scene.Output);
    }

    [Fact]
    public void MenuButtonHighlightsWhileSelected()
    {
        var scene = Scene.File("scenes/developer-menu-button.txt");
        // Each output line is one print. The first shows yellow while the button is selected and
        // the second shows grey after deselection.
        var lines = scene.Output.Split('\n');

        Assert.Contains("RGBA(1.000, 1.000, 0.000, 1.000)", lines[0]);
        Assert.Contains("RGBA(0.500, 0.500, 0.500, 1.000)", lines[1]);
    }

    [Fact]
    public void SandboxButtonCallsBackOnlyAfterSet()
    {
        var scene = Scene.File("scenes/sandbox-menu-button.txt");

        Assert.Equal("Spawn a crate", scene["Title"].GetComponent<TextMeshProUGUI>().text);
        // The callback's log line must appear exactly once across all output lines.
        Assert.Single(scene.Output.Split('\n'), l => l == "Player (PlayerController)");
    }

    [Fact]
    public void ObjectManagerSpawnsUnderTheSpawnTransformAndReleases()
    {
        var scene = Scene.File("scenes/developer-object-manager.txt");

        // The crate clone is printed as a child of the spawn point, and by the end the spawn point
        // has no children left.
        Assert.Contains("children=[Crate(Clone)]", scene.Output);
        Assert.Equal(0, scene["SpawnPoint"].transform.childCount);
    }

    [Fact]
    public void ObjectManagerItemWithoutSpawnTransformLogsAndSpawnsNothing()
    {
        // With no spawn transform, switching the item on logs an error naming the item, and no
        // crate clone exists.
        var scene = new Scene("prefab Crate crate\nnew item DeveloperObjectManagerItem\nset $item.itemName \"Crate\"\nset $item.prefabReference crate\ncall $item.SetOn true\nrun 0.1");

        Assert.Contains("Error: No spawn transform for Crate", scene.Output);
        Assert.DoesNotContain(Object.FindObjectsOfType<GameObject>(), g => g.name == "Crate(Clone)");
    }

    [Fact]
    public void ObjectManagerItemSwitchedOffWhileLoadingDropsTheInstance()
    {
        // Switching off straight after switching on, before any time runs, leaves nothing under
        // the spawn point.
        var scene = new Scene("prefab Crate crate\nobject SpawnPoint\nnew item DeveloperObjectManagerItem\nset $item.prefabReference crate\nset $item.spawnTransform @SpawnPoint\ncall $item.SetOn true\ncall $item.SetOn false\nrun 0.1");

        Assert.Equal(0, scene["SpawnPoint"].transform.childCount);
    }

    [Fact]
    public void ObjectManagerItemSwitchedOnTwiceSpawnsOnce()
    {
        // A second SetOn true before the first spawn completes must not add another child: exactly
        // one results.
        var scene = new Scene("prefab Crate crate\nobject SpawnPoint\nnew item DeveloperObjectManagerItem\nset $item.prefabReference crate\nset $item.spawnTransform @SpawnPoint\ncall $item.SetOn true\ncall $item.SetOn true\nrun 0.1");

        Assert.Equal(1, scene["SpawnPoint"].transform.childCount);
    }

    [Fact]
    public void DebugOverlaySwapsMaterialsWithAColourAndStopRestores()
    {
        var scene = Scene.File("scenes/developer-debug-overlay.txt");
        var lines = scene.Output.Split('\n');

        // While the overlay runs, the renderer holds one unnamed material. After stopping, its
        // single Wood material is back.
        Assert.Equal("Crate.MeshRenderer.sharedMaterials = [(Material)]", lines[0]);
        Assert.Equal("Crate.MeshRenderer.sharedMaterials = [Wood]", lines[1]);
    }

    [Fact]
    public void DebugOverlayLeavesRenderersItIsNotAskedToShow()
    {
        // The overlay is constructed with ShellTexturing as its last argument, and the crate has
        // no such component. After half a second the crate still has exactly its Wood material.
        var scene = new Scene("object Crate\nadd Crate UIElement\nadd Crate MeshRenderer\nnew wood Material null\nset $wood.name \"Wood\"\nset Crate.MeshRenderer.sharedMaterials [$wood]\n"
            + "new overlay DeveloperMenuTest_DebugOverlay null null null ShellTexturing\ncall $overlay.Start\nrun 0.5");

        Assert.Equal("Wood", scene["Crate"].GetComponent<MeshRenderer>().sharedMaterials.Single().name);
    }

    [Fact]
    public void DebugOverlayColoursEachRendererThroughItsPropertyBlock()
    {
        // Start is called twice. The renderer's property block must then hold a non-default
        // _DebugColor.
        var scene = new Scene("object Crate\nadd Crate UIElement\nadd Crate MeshRenderer\nnew overlay DeveloperMenuTest_DebugOverlay null null null\ncall $overlay.Start\ncall $overlay.Start\nrun 0.5");
        var block = new MaterialPropertyBlock();
        scene["Crate"].GetComponent<MeshRenderer>().GetPropertyBlock(block);

        Assert.NotEqual(default, block.GetColor(Shader.PropertyToID("_DebugColor")));
    }

    [Fact]
    public void ShellTexturingBakesSpacedShellsAndKeepsOneCollider()
    {
        var scene = Scene.File("scenes/shell-texturing.txt");
        var shells = scene["Fur"].transform.Cast<Transform>().ToArray();

        // Four shells are spaced 0.25 apart on local y starting at 0, so shell i sits at i / 4.
        // Only the first keeps a BoxCollider, and the printed height value 0.75 is the top
        // shell's.
        Assert.Equal(new[] { 0f, 0.25f, 0.5f, 0.75f }, shells.Select(s => s.localPosition.y));
        Assert.Equal(new[] { true, false, false, false }, shells.Select(s => s.GetComponent<BoxCollider>() != null));
        Assert.Contains("{heightValue=0.75}", scene.Output);
    }

    [Fact]
    public void ShellTexturingWithoutAPrefabBakesNothing()
    {
        // shellCount is 4 but no prefab is set, so no child shells are created.
        var scene = new Scene("object Fur\nadd Fur ShellTexturing\nset Fur.ShellTexturing.shellCount 4\nrun 0.1");

        Assert.Equal(0, scene["Fur"].transform.childCount);
    }
}
