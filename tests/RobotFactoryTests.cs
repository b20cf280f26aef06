/*
 * Plays robot factory scenes and checks their printed lines by position, the FMOD one-shots
 * recorded during the run and the objects left in the world. Edge cases are reached by rewriting a
 * scene file's text with Changed and then playing the result. One test then compares the whole
 * output against the unedited file. Tests that remove print lines must move their line indices to
 * match.
 */
using System.Linq;
using FMODUnity;
using UnityEngine;
using Xunit;

public class RobotFactoryTests
{
    const string Detection = "scenes/robot-factory-guard-detection.txt";
    /// <summary>
    /// The fail sting that must sound exactly once whenever a guard throws a player out.
    /// </summary>
    const string Sting = "event:/Music/Stings/BankMission_Sting_Fail";

    static string[] Lines(Scene scene) => scene.Output.Split('\n');

    /// <summary>
    /// Applies the pairs in order through Aggregate, so a later pair sees the text left by earlier
    /// ones; string.Replace changes every occurrence, and a pair whose text is absent leaves the
    /// script unchanged.
    /// </summary>
    static Scene Changed(string file, params (string from, string to)[] changes) =>
        new Scene(changes.Aggregate(Scene.Script(file), (script, c) => script.Replace(c.from, c.to)));

    [Fact]
    public void AggressiveGuardKicksThePlayerOutWithItsLinesAndIsBackOnWatchAfter()
    {
        var lines = Lines(Scene.File(Detection));

        // The guard's icon is shown, then it turns Aggressive and takes the camera to GuardView
        // before saying both lines.
        Assert.Equal("Icon.MeshRenderer.enabled = True", lines[0]);
        Assert.Equal(new[] { "Aggressive", "False", "GuardView" }, lines.Skip(1).Take(3).Select(l => l.Split(" = ")[1]));
        Assert.Equal("MissionCanvas.UIPlayerBasedMissionCanvas.currentDialog.text = /Halt!", lines[4]);
        Assert.Equal("MissionCanvas.UIPlayerBasedMissionCanvas.currentDialog.text = /Out you go.", lines[5]);
        // The two cleared values, then the player's respawn at z -50, and the guard back on watch
        // with the state CLEAR.
        Assert.Equal(new[] { "null", "null" }, lines.Skip(6).Take(2).Select(l => l.Split(" = ")[1]));
        Assert.Contains("position=(0.00, 0.00, -50.00)", lines[8]);
        Assert.Equal(new[] { "True", "CLEAR" }, lines.Skip(9).Take(2).Select(l => l.Split(" = ")[1]));
        Assert.Single(RuntimeManager.OneShots, o => o.Path == Sting);
    }

    [Fact]
    public void GuardIconStaysHiddenFromAPlayerWhoseCameraIsOutsideTheFactory()
    {
        // Moving the player's camera 100 units along z puts it outside the factory, so the icon's
        // first print turns False.
        var scene = Changed(Detection, ("add View GameplayCamera", "add View GameplayCamera\npos View 0 0 100"));

        Assert.Equal("Icon.MeshRenderer.enabled = False", Lines(scene)[0]);
    }

    [Fact]
    public void GuardFoundByItsGuidKicksOutLikeOneSetDirectly()
    {
        const string guid = "\"9d1e2f30-4a5b-4c6d-8e7f-a0b1c2d3e4f5\"";
        // The guard is removed from the direct list and given instead as a GUID, which it also
        // carries through a new GUIDComponent.
        var scene = Changed(Detection, ("detectionNPCs [@Eyes]", "detectionNPCs []\nset Security.SpaceRobotFactory_Detection.detectionNPCGuids [" + guid + "]"),
            ("add Guard ActionInteractBasic", "add Guard ActionInteractBasic\nadd Guard GUIDComponent\nset Guard.GUIDComponent.guid " + guid));

        // Identical output means the guard found through its GUID acted just as the directly
        // listed one did.
        Assert.Equal(Scene.File(Detection).Output, scene.Output);
    }

    [Fact]
    public void GuardWithoutDialogsRespawnsThePlayerAfterThreeSeconds()
    {
        // Dropping every line that mentions currentDialog also removes those prints, which moves
        // the later line indices down.
        var script = string.Join("\n", Scene.Script(Detection).Split('\n').Where(l => !l.Contains("currentDialog")))
            .Replace("set Security.SpaceRobotFactory_Detection.detectionDialogs [$caught]", "");
        var lines = Lines(new Scene(script));

        // Aggressive at about 2.1 s; the respawn comes 3.1 s later, before the print at 6.2 s.
        Assert.Equal("P.PlayerController.cameraFocus = null", lines[3]);
        Assert.Contains("position=(0.00, 0.00, -50.00)", lines[5]);
        Assert.Single(RuntimeManager.OneShots, o => o.Path == Sting);
    }

    [Fact]
    public void KeyCardOpensTheEndDoorAndSwapsTheLightsButACrateDoesNot()
    {
        var lines = Lines(Scene.File("scenes/robot-factory-end-door-card-reader.txt"));

        // The crate leaves the reader off; the key card turns it on, opens the door to y 3, is
        // consumed, and swaps the green and red lights.
        Assert.Equal("Reader.SpaceRobotFactory_EndDoorCardReader.bActivated = False", lines[0]);
        Assert.Equal("Reader.SpaceRobotFactory_EndDoorCardReader.bActivated = True", lines[1]);
        Assert.Contains("position=(0.00, 3.00, 0.00)", lines[2]);
        Assert.Equal("Card.DynamicObject = null", lines[3]);
        Assert.StartsWith("GreenLight = active=True", lines[4]);
        Assert.StartsWith("RedLight = active=False", lines[5]);
    }

    [Fact]
    public void ActivatedReaderTakesNoSecondCard()
    {
        // A second keycard, here the crate given the card's assetId, is brought to the reader once
        // it is already active.
        var scene = Changed("scenes/robot-factory-end-door-card-reader.txt", ("print Card.DynamicObject", "pos Crate 30 0 0\nset Crate.DynamicObject.assetId keycard\nrun 0.1\npos Crate 0 0 0\nrun 1"));

        // Unity's overloaded != treats a destroyed object as null, so this shows the crate was not
        // consumed.
        Assert.True(scene["Crate"] != null);
    }

    [Fact]
    public void EndCutsceneRespawnsItsPlayersAtTheSpawnPointsInTurn()
    {
        var lines = Lines(Scene.File("scenes/robot-factory-end-mission-teleport.txt"));

        // The x coordinates of four respawns, taken in turn; the fourth player wraps back to the
        // first point at 10.
        Assert.Equal(new[] { "10.00", "20.00", "30.00", "10.00" }, lines.Take(4).Select(l => l.Split('(')[1].Split(',')[0]));
    }

    [Fact]
    public void ChuteRespawnsTheItemAtTheExitOnceItsPartOfTheMapIsLoaded()
    {
        var lines = Lines(Scene.File("scenes/robot-factory-item-teleport.txt"));

        // The box is consumed and reappears at x 50.30 as Crate(Clone), still moving at 5 along x.
        Assert.Equal("Box.DynamicObject = null", lines[0]);
        Assert.Contains("position=(50.30, 0.00, 0.00)", lines[1]);
        Assert.Equal("Crate(Clone).Rigidbody.velocity = (5.00, 0.00, 0.00)", lines[2]);
    }

    [Fact]
    public void ChuteWithAnUnreadableGuidLosesTheItem()
    {
        // The leading "x" makes the GUID unreadable, and the prints of the clone are replaced by a
        // one second wait.
        var scene = Changed("scenes/robot-factory-item-teleport.txt", ("waitTillSceneLoadedGuid \"5b7c", "waitTillSceneLoadedGuid \"x5b7c"),
            ("print Crate(Clone)\nprint Crate(Clone).Rigidbody.velocity", "run 1"));

        Assert.DoesNotContain(Object.FindObjectsOfType<DynamicObject>(), d => d.name == "Crate(Clone)");
    }

    [Fact]
    public void ProductionLineRunsChecksFailsAPlayerAndStopsOnItsLever()
    {
        var lines = Lines(Scene.File("scenes/robot-factory-production-line.txt"));

        // Belt positions along x at four prints, so the belt must have advanced by each of them.
        Assert.Equal(new[] { "1.00", "5.60", "11.20", "0.80" }, new[] { 0, 3, 7, 14 }.Select(i => lines[i].Split('(')[1].Split(',')[0]));
        Assert.Equal(new[] { "False", "True" }, new[] { 1, 4 }.Select(i => lines[i].Split(" = ")[1]));
        Assert.Equal(new[] { "Pass", "Fail" }, new[] { 5, 8 }.Select(i => lines[i].Split(" = ")[1]));
        Assert.Equal(new[] { "True", "False", "Hip" }, lines.Skip(9).Take(3).Select(l => l.Split(" = ")[1]));
        Assert.StartsWith("Part(Clone) = active=True position=(11.20", lines[12]);
        // The robot is switched off while its part is spawned and switched on again later.
        Assert.Equal(new[] { "Robot1 = active=False", "Robot1 = active=True" }, new[] { 13, 15 }.Select(i => lines[i].Split(" position")[0]));
        Assert.Equal(new[] { "False", "SEARCHING", "False", "True" }, new[] { 16, 18, 20, 21 }.Select(i => lines[i].Split(" = ")[1]));
        Assert.Equal(new[] { "True", "False", "True" }, new[] { 17, 19, 22 }.Select(i => lines[i].Split("active=")[1].Split(' ')[0]));
        Assert.Single(RuntimeManager.OneShots, o => o.Path.EndsWith("ProductionLine_StoppedBeep"));
    }

    [Fact]
    public void RobotWithoutAPartToSpawnStaysOnTheBelt()
    {
        // With no prefab set, the robot has no part to spawn, and the print of the part is
        // removed.
        var scene = Changed("scenes/robot-factory-production-line.txt", ("dynamicPrefab part", "dynamicPrefab null"), ("print Part(Clone)\n", ""));

        Assert.Contains("Robot1 = active=True position=(11.20", scene.Output);
    }

    [Fact]
    public void ProductionLineIgnoresARepeatedSet()
    {
        // Toggle and then a Set to false before the player leaves; the stopped beep must still
        // sound only once in the whole run.
        var scene = Changed("scenes/robot-factory-production-line.txt", ("# The player leaves", "call Line.SpaceRobotFactory_RobotPartProductionLine.Toggle\nrun 0.1\ncall Line.SpaceRobotFactory_RobotPartProductionLine.Set false\nrun 0.1\n# The player leaves"));

        Assert.Single(RuntimeManager.OneShots, o => o.Path.EndsWith("ProductionLine_StoppedBeep"));
        Assert.Contains("Line.SpaceRobotFactory_RobotPartProductionLine.bRunning = True", scene.Output);
    }
}
