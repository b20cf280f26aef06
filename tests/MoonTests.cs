/*
 * Tests the moon missions: dust and footprints, the transition prompt and cutscene, the computer
 * minigame, dig spots, the fuse board and the rocket-fixed cutscene. It uses the statically
 * imported ArcadeTests helpers. Variant is passed a file name and alternating old and new text,
 * and Text returns a file's script so a test can append or splice steps. Assertions read printed
 * values per path, the FMOD one-shot list and objects found by name.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using static ArcadeTests;

/// <summary>The moon missions: surface dust, transition, computer, dig spots, fuse board, rocket-fixed cutscene.</summary>
public class MoonTests
{
    [Fact]
    public void MoonStepsAndAJumpKickUpDustAndStepsLeaveFootprintsOnlyOnTerrain()
    {
        var scene = Scene.File("scenes/moon-area.txt");

        // The character's moon data is off the moon at first and on the moon with a left step
        // after walking. It is empty at the last print.
        Assert.Equal(new[] { "[{bLeftFootStep=False, bOnMoon=False}]", "[{bLeftFootStep=True, bOnMoon=True}]", "[]" }, Printed(scene, "Area.MissionToTheMoonArea.characterMoonData.Values"));
        // One dust puff at x 1.96 and one footprint at x 2.11 come from the step, and the hip is
        // printed at (2.64, 1.43) in the jump.
        Assert.Equal("active=True position=(1.96, 0.00, 0.00) children=[]", Printed(scene, "Dust(Clone)").Single());
        Assert.Equal("active=True position=(2.11, 0.00, 0.00) children=[]", Printed(scene, "FootPrint(Clone)").Single());
        Assert.StartsWith("active=True position=(2.64, 1.43, 0.00)", Printed(scene, "Hip").Single());
        // The jump and the landing each leave one dust clone and play the jump and big-landing
        // sounds in that order.
        Assert.Single(Printed(scene, "JumpDust(Clone)"));
        Assert.Single(Printed(scene, "LandDust(Clone)"));
        Assert.Equal(new[] { "event:/Player/Jump", "event:/Player/LandedBig" }, FMODUnity.RuntimeManager.OneShots.Select(s => s.Path));
        // The ground mask prints as int.MaxValue: every bit from 0 to 30 set, the sign bit clear.
        Assert.Equal(int.MaxValue.ToString(), Printed(scene, "PlayerCharacter.PlayerCharacterFootPrintEmitter.groundMask").Single());
        // The crate is marked as not allowed to change scene.
        Assert.Equal("False", Printed(scene, "Crate.WorldDynamicObject.bAllowedSceneChanged").Single());
    }

    [Fact]
    public void NoDustOffTheMoonOrWithoutAParticle()
    {
        // Pairs removing the dust, footprint and jump-dust prints; the checks below look those
        // objects up directly.
        string[] noPrints = { "print Dust(Clone)\nprint FootPrint(Clone)\n", "", "print JumpDust(Clone)\n", "" };
        // Moving the moon from the Terrain layer to Building leaves no dust, footprint or jump
        // dust.
        var offMoon = Variant("moon-area.txt", noPrints.Concat(new[] { "set Moon.layer Terrain", "set Moon.layer Building" }).ToArray());
        Assert.Null(GameObject.Find("Dust(Clone)"));
        Assert.Null(GameObject.Find("FootPrint(Clone)"));
        Assert.Null(GameObject.Find("JumpDust(Clone)"));

        // Sets the step particle from the Dust object's BaseParticle. Afterwards no dust clone
        // exists, while a footprint still does.
        var noParticle = Variant("moon-area.txt", noPrints.Concat(new[] { "set Area.MissionToTheMoonArea.stepParticlePrefab @Dust.BaseParticle\n", "" }).ToArray());
        Assert.Null(GameObject.Find("Dust(Clone)"));
        Assert.NotNull(GameObject.Find("FootPrint(Clone)"));
    }

    [Fact]
    public void MoonTransitionAsksThenPlaysTheCutsceneAndSendsThePlayerThroughTheDoor()
    {
        var scene = Scene.File("scenes/moon-transition.txt");

        // The prompt offers Yes and No. After Yes the camera is on the cutscene spot, flewToMoon
        // is 1, the hip is out the door at x 100 and the fade circle goes from 1 to 0.
        Assert.Equal("active=True position=(0.00, 0.00, 0.00) children=[Yes; No]", Printed(scene, "PromptCanvas").Single());
        Assert.Equal("CutsceneSpot", Printed(scene, "Player.PlayerController.cameraFocus").Single());
        Assert.Equal("[[flewToMoon, 1]]", Printed(scene, "Mission.WorldMission.variables").Single());
        Assert.StartsWith("active=True position=(100.00", Printed(scene, "Hip").Single());
        Assert.Equal(new[] { "1", "0" }, Printed(scene, "FadeCircleEffect.UIFadeCircleEffect.fadeAmount"));
        // The prompt canvas under the player's UI has no children left.
        Assert.True(scene["Player"].GetComponent<PlayerController>().GetPlayerBasedUI().GetComponentInChildren<UIPlayerBasedPromptCanvas>().transform.childCount == 0);
    }

    [Theory]
    [InlineData("click No")]
    [InlineData("run 10")]
    public void MoonTransitionAnsweredNoOrLeftUnansweredGoesNowhere(string answer)
    {
        // Replaces the Yes click with No or a 10 second wait and removes the fade print. The
        // variables stay empty, the hip stays at x 0 and the prompt is gone.
        var scene = Variant("moon-transition.txt", "click Yes", answer, "print FadeCircleEffect.UIFadeCircleEffect.fadeAmount\n", "");

        Assert.Equal("[]", Printed(scene, "Mission.WorldMission.variables").Single());
        Assert.StartsWith("active=True position=(0.00", Printed(scene, "Hip").Single());
        Assert.Equal(0, scene["Player"].GetComponent<PlayerController>().GetPlayerBasedUI().GetComponentInChildren<UIPlayerBasedPromptCanvas>().transform.childCount);
    }

    [Fact]
    public void MoonTransitionWhoseCutsceneFailsToLoadStillSetsTheVariableAndUsesTheDoor()
    {
        // Points the cutscene at a prefab that does not load. The camera is never focused, yet
        // flewToMoon is set and the player still goes through the door.
        var scene = Variant("moon-transition.txt", "cutscenePrefab rocketCutscene", "cutscenePrefab missingCutscene");

        Assert.Equal("null", Printed(scene, "Player.PlayerController.cameraFocus").Single());
        Assert.Equal("[[flewToMoon, 1]]", Printed(scene, "Mission.WorldMission.variables").Single());
        Assert.StartsWith("active=True position=(100.00", Printed(scene, "Hip").Single());
    }

    [Fact]
    public void MoonComputerPoweredUpLetsThePlayerOutAndStaysDone()
    {
        // Enters the chair again after completion. Both controller prints are empty, and the power
        // UI instances are cleared by the last print.
        var scene = new Scene(Text("moon-computer.txt") + "call Chair.ActionEnterExitInteract.Interact @Player\nrun 0.1\nprint Chair.ActionEnterExitInteract.vehicleInfo.controllersInVehicle\n");

        Assert.Equal("True", Printed(scene, "Computer.MissionToTheMoonComputerMinigame.bCompleted").Single());
        Assert.Equal(new[] { "[]", "[]" }, Printed(scene, "Chair.ActionEnterExitInteract.vehicleInfo.controllersInVehicle"));
        Assert.Equal("[]", Printed(scene, "Computer.MissionToTheMoonComputerMinigame.powerUIInstances").Last());
    }

    [Theory]
    [InlineData("press Quicktime_Event_01\nrun 0.1\nrelease Quicktime_Event_01\n")]
    [InlineData("run 5\n")]
    public void MoonComputerWrongButtonOrTimeOutFailsAndThrowsThePlayerOut(string secondGlyph)
    {
        string text = Text("moon-computer.txt");
        // Finds the last press of glyph 3 and replaces everything from there up to the next "run
        // 1" line with either a wrong press of glyph 1 or a 5 second wait.
        int second = text.LastIndexOf("press Quicktime_Event_03");
        var scene = new Scene(text.Substring(0, second) + secondGlyph + text.Substring(text.IndexOf("run 1\n", second)));

        // Either way the minigame is not completed, the chair is empty and the ragdoll is not
        // active.
        Assert.Equal("False", Printed(scene, "Computer.MissionToTheMoonComputerMinigame.bCompleted").Single());
        Assert.Equal("[]", Printed(scene, "Chair.ActionEnterExitInteract.vehicleInfo.controllersInVehicle").Single());
        Assert.False(scene["PlayerCharacter"].GetComponent<RagdollController>().IsActiveRagdoll());
    }

    [Fact]
    public void DugSpotsRefillAfterTwoMinutesWithTheSameTreasureAgainAndAgain()
    {
        var scene = Scene.File("scenes/moon-dig-area.txt");

        // Digging yields a gem at (3, 0, 1). The dig area has no spot at first and one dug spot at
        // both later prints, and that spot keeps the same gem asset.
        Assert.Equal("active=True position=(3.00, 0.00, 1.00) children=[]", Printed(scene, "Gem(Clone)").Single());
        Assert.Equal(new[] { "[]", "[DigSpot(Clone)]", "[DigSpot(Clone)]" }, Printed(scene, "DigArea").Select(d => d.Substring(d.IndexOf("children=") + 9)));
        Assert.Equal("gem", Printed(scene, "DigSpot(Clone).TreasureSpot.treasurePrefab.AssetGUID").Single());
    }

    [Fact]
    public void FuseBoardPushesAWrongFuseOutAndKeepsTheRightOne()
    {
        var scene = Scene.File("scenes/moon-fuse-board.txt");

        // The blue fuse is held by a joint at (0, 1, 0), then sits at (1, 0.99, 0) with the joint
        // gone. The board completes with the red fuse joined, that fuse is not allowed to change
        // scene, and the wrong-fuse sound plays.
        Assert.Equal(new[] { "active=True position=(0.00, 1.00, 0.00) children=[]", "active=True position=(1.00, 0.99, 0.00) children=[]" }, Printed(scene, "BlueFuse"));
        Assert.Equal(new[] { "BlueFuse", "null" }, Printed(scene, "BlueFuse.FixedJoint"));
        Assert.Equal(new[] { "False", "True" }, Printed(scene, "Board.MissionToTheMoonFuseBoard.bCompleted"));
        Assert.Equal("RedFuse", Printed(scene, "RedFuse.FixedJoint").Single());
        Assert.Equal("False", Printed(scene, "RedFuse.WorldDynamicObject.bAllowedSceneChanged").Single());
        Assert.Contains(FMODUnity.RuntimeManager.OneShots, o => o.Path == "event:/Moon/FuseWrong");
    }

    /// <summary>
    /// Two variants: the blue fuse's asset id is changed, or its collider is made a trigger. Either
    /// way no joint forms and no wrong-fuse sound plays.
    /// </summary>
    [Theory]
    [InlineData("set BlueFuse.DynamicObject.assetId \"blueFuse\"", "set BlueFuse.DynamicObject.assetId \"greenFuse\"")]
    [InlineData("set BlueFuse.BoxCollider.size (0.2,0.2,0.2)", "set BlueFuse.BoxCollider.size (0.2,0.2,0.2)\nset BlueFuse.BoxCollider.isTrigger true")]
    public void FuseBoardIgnoresUnlistedFusesAndTriggerColliders(string line, string changed)
    {
        var scene = Variant("moon-fuse-board.txt", line, changed);

        Assert.Equal(new[] { "null", "null" }, Printed(scene, "BlueFuse.FixedJoint"));
        Assert.DoesNotContain(FMODUnity.RuntimeManager.OneShots, o => o.Path == "event:/Moon/FuseWrong");
    }

    [Fact]
    public void RocketFixedCutscenePlaysOnceTheEngineIsFixedAndSendsThePlayerToTheLaunchPad()
    {
        var scene = Scene.File("scenes/moon-rocket-fixed.txt");

        // The player is held in a cutscene at the first print and released by the second.
        // engineFixed and rocketFixedSeen both end at 1, the hip arrives at x 50 and the fade goes
        // from 1 to 0.
        Assert.Equal(new[] { "[Player]", "[]" }, Printed(scene, "WorldMissionManager.WorldMissionManager.cutscenes.Keys"));
        Assert.Equal(new[] { "[]", "[[engineFixed, 1]; [rocketFixedSeen, 1]]" }, Printed(scene, "Mission.WorldMission.variables"));
        Assert.StartsWith("active=True position=(50.00", Printed(scene, "Hip").Single());
        Assert.Equal(new[] { "1", "0" }, Printed(scene, "FadeCircleEffect.UIFadeCircleEffect.fadeAmount"));
    }

    [Fact]
    public void RocketFixedWithoutAnActiveMissionSkipsTheCutsceneOnly()
    {
        // Swaps the mission GUID for an unparseable string. No cutscene is registered, but both
        // variables are set and the player still reaches x 50.
        var scene = Variant("moon-rocket-fixed.txt", "set Rocket.MissionToTheMoonRocketFixedCutscene.missionGUIDStr \"5b8f0c1d-2e3a-4c6b-8d7e-9f0a1b2c3d4e\"",
            "set Rocket.MissionToTheMoonRocketFixedCutscene.missionGUIDStr \"not a guid\"");

        Assert.Equal(new[] { "[]", "[]" }, Printed(scene, "WorldMissionManager.WorldMissionManager.cutscenes.Keys"));
        Assert.Equal("[[engineFixed, 1]; [rocketFixedSeen, 1]]", Printed(scene, "Mission.WorldMission.variables").Last());
        Assert.StartsWith("active=True position=(50.00", Printed(scene, "Hip").Single());
    }
}
