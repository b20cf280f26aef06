/*
 * Runs the asteroid mining scene scripts for the mining job, the lift, the ore rocks and
 * generator, and the ore processor, then checks their printed state, sounds and remaining objects.
 * Most tests load a script from scenes/ with Scene.File, some through Edited, which swaps text in
 * the script first, and a few build a short script inline with new Scene. Assertions read the
 * scene's Output text and look objects up by name through the scene indexer or Unity's global
 * finders. They also inspect the FMOD RuntimeManager's recorded instances and one-shots. Edited is
 * internal, so AsteroidShowersTests reuses it.
 */
using System;
using System.IO;
using System.Linq;
using FMODUnity;
using UnityEngine;
using Xunit;

public class AsteroidMiningTests
{
    /// <summary>A scene file of the example with some of its lines changed, given as from, to, from, to….</summary>
    internal static Scene Edited(string file, params string[] edits) =>
        Scene.Edited(file, Enumerable.Range(0, edits.Length / 2).Select(i => (edits[2 * i], edits[2 * i + 1])).ToArray());

    [Fact]
    public void MiningJobCashesOreSharesTheMoneyAndBringsThePlayersUp()
    {
        var output = Scene.File("scenes/asteroid-mining-job.txt").Output;

        // The job is checked step by step: Ann's gameplay input is locked for the job, the lift
        // buttons come on, Cal quits, and the job's money reads 100 once ore is cashed.
        Assert.Contains("Ann.PlayerControllerInputManager.gameplayInputLocks = [Job]", output);
        Assert.Contains("LiftButtons.TouchButtonSet.bOn = True", output);
        Assert.Contains("Job: Cal failed the job (Quit)", output);
        Assert.Contains("jobInformation = {money=100}", output);
        Assert.Contains("CardAValue.TextMeshProUGUI.text = 100\nCardAGem.Image.sprite = BlueGem", output);
        Assert.Contains("[Ann (PlayerController), Ore cashed in: 100]", output);
        // Ann and Ben finish when time is up, and each is paid 33 of the 100 cashed in. Cal, who
        // quit, must get no reward line.
        Assert.Contains("Job: Ann completed the job (time is up)\nJob: Ben completed the job (time is up)\nReward: 33 money to Ann\nReward: 33 money to Ben", output);
        Assert.DoesNotContain("money to Cal", output);
        // After the job both finishers are back at height 50, three units apart in x, and the
        // world's list of special scenes is empty.
        Assert.Contains("AnnCharacter = active=True position=(0.00, 50.00, 20.00)", output);
        Assert.Contains("BenCharacter = active=True position=(3.00, 50.00, 20.00)", output);
        Assert.Contains("World.WorldManager.specialScenes = []", output);
    }

    [Fact]
    public void MiningJobWithNoOreFailsWhenTimeIsUpAndPaysNothing()
    {
        // Both edits replace their text with an empty string. This deletes the ore blast and the
        // three card find lines, so no ore is cashed, the job fails when time is up, and no reward
        // line appears.
        var output = Edited("asteroid-mining-job.txt", "call Rock.AsteroidMiningOreBreakable.Explode $blast", "", "find CardA\nfind CardAValue\nfind CardAGem\n", "").Output;

        Assert.Contains("Job: Ann failed the job (time is up)", output);
        Assert.DoesNotContain("Reward:", output);
    }

    [Fact]
    public void MiningJobWithoutALiftFailsAtOnceAndReleasesThePanelLoadedAfter()
    {
        // The inline script has a panel prefab with the job UI, a job pointing at it and a player,
        // but no lift. StartJob gets null and a list holding Ann.
        var scene = new Scene("prefab Panel panel\nadd Panel UIAsteroidMining_JobComponent\nobject Job\nadd Job AsteroidMiningJobMission\n"
            + "set Job.AsteroidMiningJobMission.miningJobUIPrefab panel\nplayer Ann\nrun 0.1\ncall Job.AsteroidMiningJobMission.StartJob null [@Ann]\nrun 0.5");

        Assert.Contains("Job: Ann failed the job (No elevator)", scene.Output);
        // GameObject.Find returns only active objects, so this checks that no active panel clone
        // is left after the failed start.
        Assert.Null(GameObject.Find("Panel(Clone)"));
    }

    [Fact]
    public void OreCardsShowOneAtATimeAndComeBackFiveSecondsAfterTheirAnimation()
    {
        // Two ores are queued on the panel. The first has money 100 and the second keeps its
        // default money.
        var scene = new Scene("object Panel\nadd Panel UIAsteroidMining_JobComponent\nobject Card Panel\nactive Card false\nadd Card UIAsteroidMining_OreDisplay\n"
            + "add Card Animator\nobject Value Card\nadd Value TextMeshProUGUI\nset Card.UIAsteroidMining_OreDisplay.valueText @Value.TextMeshProUGUI\n"
            + "new first AsteroidJobDataSuccessOre\nset $first.money 100\nnew second AsteroidJobDataSuccessOre\n"
            + "call Panel.UIAsteroidMining_JobComponent.EnqueueDisplay $first\ncall Panel.UIAsteroidMining_JobComponent.EnqueueDisplay $second\nrun 0.1\n"
            + "print Value.TextMeshProUGUI.text\ncall Card.UIAsteroidMining_OreDisplay.Animation_OnDisplayIn\nrun 4.8\nprint Value.TextMeshProUGUI.text\nrun 0.4");
        var card = scene["Card"];

        // The first print (0.1 s in) and the second (4.8 s after Animation_OnDisplayIn) both read
        // 100. So the first ore still holds the card at 4.8 s and the second is not shown yet.
        Assert.Contains("text = 100\nValue.TextMeshProUGUI.text = 100", scene.Output);
        Assert.True(card.activeSelf);
        // At 5.2 s after the animation callback, the card is still active and its animator's tOut
        // is set. The value object is inactive, and its text reads 0, the second ore's unset
        // money.
        Assert.Equal("0", scene["Value"].GetComponent<TMPro.TextMeshProUGUI>().text);
        Assert.False(scene["Value"].activeSelf);
        Assert.True(card.GetComponent<Animator>().GetBool("tOut"));
    }

    [Fact]
    public void LiftTakesThePlayersDownWithItsCamerasDoorsAndButtons()
    {
        var output = Scene.File("scenes/asteroid-mining-lift.txt").Output;

        // During the trip the helper stands at height 500, and the buttons are off with fake
        // gravity on. With the lift root at height 52.10, the miner's camera is BottomCamera. On
        // arrival the focus clears, the doors open, the buttons come back on and fake gravity
        // turns off.
        Assert.Contains("HelperCharacter = active=True position=(2.00, 500.00, 0.00)", output);
        Assert.Contains("Buttons.TouchButtonSet.bOn = False\nFakeGravity = active=True", output);
        Assert.Contains("position=(0.00, 52.10, 0.00) children=[SpawnA; SpawnB; LiftArea; Doors; Buttons; FakeGravity]\nMiner.PlayerController.cameraFocus = BottomCamera", output);
        Assert.Contains("cameraFocus = null\nDoors.AutomaticDoubleDoor.bOpen = True\nButtons.TouchButtonSet.bOn = True\nFakeGravity = active=False", output);
        Assert.Contains("ArrivalDust.ParticleSystem.isPlaying = True", output);
        // Single() fails unless exactly one FMOD instance was recorded. It must be the lift-down
        // event, with its cue triggered and the instance released.
        var sound = RuntimeManager.Instances.Single();
        Assert.Equal("event:/Objects_Space/MiningLift_Down", sound.Path);
        Assert.True(sound.CueTriggered && sound.Released);
    }

    [Fact]
    public void LiftAlmostThereKeepsTheCameraAndMakesNoSound()
    {
        // The edits shorten the trip: " 500 0" becomes " 5 0" and LiftArea moves from height 501
        // to 6. After this short ride the camera never switches and no sound instance is made.
        var output = Edited("asteroid-mining-lift.txt", " 500 0", " 5 0", "LiftArea 0 501 0", "LiftArea 0 6 0").Output;

        Assert.DoesNotContain("BottomCamera", output);
        Assert.Empty(RuntimeManager.Instances);
    }

    [Fact]
    public void LiftLockedDuringATripKeepsItsButtonsOff()
    {
        // The lock call, given true and false, is inserted right after ServerGoToBottom. EndsWith
        // pins the final printed lines, so the buttons must still be off after arrival.
        var output = Edited("asteroid-mining-lift.txt", "ServerGoToBottom null", "ServerGoToBottom null\ncall Elevator.AsteroidMiningElevator.ServerSetButtonLocked true false").Output;

        Assert.EndsWith("Buttons.TouchButtonSet.bOn = False\nFakeGravity = active=False position=(0.00, 0.00, 0.00) children=[]\nArrivalDust.ParticleSystem.isPlaying = True\n", output);
    }

    [Fact]
    public void OreRocksAreGeneratedAndMinedByBlastsAndHandTools()
    {
        var output = Scene.File("scenes/asteroid-ore-rocks.txt").Output;

        // Spot3 receives a rock, and blasted ore launches upward at 3.5 with a gem after it. Spot1
        // is emptied, a rock keeps one hand-tool hit left, and Spot2 ends empty.
        Assert.Contains("Spot3 = active=True position=(20.00, 0.00, 0.00) children=[Rock(Clone)]", output);
        Assert.Contains("Ore(Clone).Rigidbody.velocity = (0.00, 3.50, 0.00)\nGem(Clone) = active=True", output);
        Assert.Contains("Spot1 = active=True position=(0.00, 0.00, 0.00) children=[]", output);
        Assert.Contains("handToolHitsRemaining = 1", output);
        Assert.EndsWith("Spot2 = active=True position=(10.00, 0.00, 0.00) children=[]\n", output);
        // Passing true makes FindObjectsOfType include inactive objects, so the spark clone is
        // found even if it was deactivated. It must sit at (10, 0.7, 0).
        Assert.Contains(GameObject.FindObjectsOfType<BaseParticle>(true), p => p.name == "Spark(Clone)" && p.transform.position == new Vector3(10f, 0.7f, 0f));
    }

    [Fact]
    public void RockIsMinedOnlyByABlastWithinFourUnitsAndOnlyOnce()
    {
        // The rock stays at the origin, so the far blast is 4.5 units away and the near one 3.9.
        // The near blast is sent twice.
        var scene = new Scene("prefab Ore ore\nadd Ore DynamicObject\nobject Rock\nadd Rock AsteroidMiningOreBreakable\nset Rock.AsteroidMiningOreBreakable.orePrefab ore\n"
            + "new far ExplodeData\nset $far.position (0,4.5,0)\nnew near ExplodeData\nset $near.position (0,3.9,0)\nrun 0.1\n"
            + "call Rock.AsteroidMiningOreBreakable.Explode $far\nrun 0.1\nprint Rock\ncall Rock.AsteroidMiningOreBreakable.Explode $near\ncall Rock.AsteroidMiningOreBreakable.Explode $near\nrun 0.1");

        // The print after the far blast shows the rock still active. After the near blasts it is
        // inactive, and exactly one active DynamicObject exists, so the repeated blast made no
        // second ore.
        Assert.Contains("Rock = active=True", scene.Output);
        Assert.False(scene["Rock"].activeSelf);
        Assert.Single(GameObject.FindObjectsOfType<DynamicObject>());
    }

    [Fact]
    public void GeneratorWithNoChancePlacesNothing()
    {
        // The ore gen lists a rock prefab, but its chance is never set, and Spot must end with no
        // children.
        var scene = new Scene("prefab Rock rock\nadd Rock AsteroidMiningOreBreakable\nobject Generator\nadd Generator AsteroidMiningOreGenerator\nobject Spot Generator\n"
            + "new oreGen AsteroidMiningOreGen\nset $oreGen.orePrefabReferences [rock]\nset Generator.AsteroidMiningOreGenerator.oreGens [$oreGen]\nrun 0.2");

        Assert.Equal(0, scene["Spot"].transform.childCount);
    }

    [Fact]
    public void ProcessorLiftsOreThatHandsCannotTakeAndCashesItIn()
    {
        var scene = Scene.File("scenes/asteroid-ore-processor.txt");

        // The hand lets go, and the ore becomes NonGrabbable and kinematic. It ends inactive at
        // (0.05, 2.92, 0.05), where a sparkle appears. The deliver sound plays at (1, 0, 1), and
        // bProcessing ends false.
        Assert.Contains("LeftHand.RagdollHandJoint.grabbingObject = null", scene.Output);
        Assert.Contains("Ore.NonGrabbable = Ore\nOre.Rigidbody.isKinematic = True\nOre (AsteroidMiningOre)\nOre = active=False position=(0.05, 2.92, 0.05)", scene.Output);
        Assert.Contains("Sparkle(Clone) = active=True position=(0.05, 2.92, 0.05)", scene.Output);
        Assert.Contains(RuntimeManager.OneShots, s => s.Path.EndsWith("MiningBeam_DeliverOre") && s.Position == new Vector3(1f, 0f, 1f));
        Assert.False(scene["Processor"].GetComponent<Animator>().GetBool("bProcessing"));
    }

    [Fact]
    public void ProcessorLeavesPropsThatAreNotOre()
    {
        // The four edits delete the ore component, its worth, its processed effect and the sparkle
        // print, leaving a plain prop. That prop stays grabbable and non-kinematic, and no
        // one-shot sound plays.
        var scene = Edited("asteroid-ore-processor.txt", "add Ore AsteroidMiningOre\n", "", "set Ore.AsteroidMiningOre.worthMoney 100\n", "", "set Ore.AsteroidMiningOre.oreProcessedFX @OreEffect.BaseParticleInstance\n", "", "print Sparkle(Clone)\n", "");

        Assert.Contains("Ore.NonGrabbable = null\nOre.Rigidbody.isKinematic = False", scene.Output);
        Assert.Empty(RuntimeManager.OneShots);
    }
}
