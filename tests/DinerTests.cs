/*
 * Tests the diner job: the job mission, tables and their customers, the food and drink robots and
 * the hibachi chef. The base scene files run whole. The other tests take only a file's setup text
 * through Setup and append their own steps, usually starting the job with StartJob and then moving
 * dishes, setting fields or calling methods. Some tests also destroy objects or advance time with
 * EngineLoop.Run after the scene is built, then assert on output substrings or on the live objects
 * found by name.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class DinerTests
{
    // The editing part of a scene file (what comes before its first run), to drive another way.
    static string Setup(string name)
    {
        var text = Scene.Script(name);
        // Cuts at the first line that begins with run and keeps the newline before it, so appended
        // steps start on their own line. With no run line, IndexOf gives -1 and the result is
        // Substring(0, 0), an empty setup.
        return text.Substring(0, text.IndexOf("\nrun ") + 1);
    }

    /// <summary>
    /// Matches names exactly. FindObjectsOfType returns only active objects, so deactivated ones
    /// are not counted.
    /// </summary>
    static GameObject[] Live(string name) => Object.FindObjectsOfType<GameObject>().Where(g => g.name == name).ToArray();

    [Fact]
    public void JobPaysServedPlatesAndFailsOnTheThirdMissedOrder()
    {
        var scene = Scene.File("scenes/diner-job.txt");

        // The earnings objective reads 5 and the stats record one served and two failed plates.
        // The first plate shows its cross while the third has none, and the failure message is
        // followed by a reward of 5.
        Assert.Contains("objectives = [[P (PlayerController), Earned 5]]", scene.Output);
        Assert.Contains("{platesSuccess=1, platesFailed=2, startingPlayerCount=1}", scene.Output);
        Assert.Contains("DinerUI(Clone)/Plate1/Cross1 = active=True", scene.Output);
        Assert.Contains("DinerUI(Clone)/Plate3/Cross3 = none", scene.Output);
        Assert.Contains("P failed the job (Failed too many times)\nReward: 5 money to P", scene.Output);
        Assert.Contains("currentText=Too slow!", scene.Output);
        // On the job the chef faces right and both button sets are on. Afterwards both sets are
        // off, TableA has no NPCs and the UI clone is gone.
        Assert.Contains("{bIsOnJob=True, bIsOnLeft=False}\nFoodButtons.TouchButtonSet.bOn = True\nDrinkButtons.TouchButtonSet.bOn = True", scene.Output);
        Assert.Contains("animationData = {bIsOnJob=False", scene.Output);
        Assert.Contains("FoodButtons.TouchButtonSet.bOn = False\nDrinkButtons.TouchButtonSet.bOn = False\nTableA.SpaceDinerJobTable.npcs = []\nDinerUI(Clone) = none", scene.Output);
    }

    [Fact]
    public void TableTakesTheOrderedDishEatsAndClears()
    {
        var scene = Scene.File("scenes/diner-table.txt");

        // The order prompt is visible to P and rendered, then hidden from everyone once the dish
        // is taken.
        Assert.Contains("Prompt.SpaceDinerJobOrderPrompt.visibleTo = [P]\nPrompt.MeshRenderer.enabled = True\nPrompt.SpaceDinerJobOrderPrompt.visibleTo = []", scene.Output);
        // The ordered burger is placed at (0, 1, 0.5) and counted as one success. It is scaled to
        // zero as the table clears, and no burger remains live.
        Assert.Contains("Burger(Clone) = active=True position=(0.00, 1.00, 0.50)", scene.Output);
        Assert.Contains("platesSuccess=1", scene.Output);
        Assert.Contains("Burger(Clone).Transform.localScale = (0.00, 0.00, 0.00)\nTable.SpaceDinerJobTable.npcs = []", scene.Output);
        Assert.Empty(Live("Burger(Clone)"));
    }

    [Fact]
    public void FoodRobotQueuesCooksAndBeltsTheDish()
    {
        var scene = Scene.File("scenes/diner-food-robot.txt");

        // The buttons switch off while cooking and the robot shows action feedback. They switch on
        // again once the queue holds the next order.
        Assert.Contains("Buttons.TouchButtonSet.bOn = False\nRobot.PlayerNPCDialog.dialog = {type=ActionFeedback", scene.Output);
        // The finished burger ends on the belt at (5, 0.89, 5).
        Assert.Contains("Burger(Clone) = active=True position=(5.00, 0.89, 5.00)", scene.Output);
        Assert.Contains("nextThingToCook = [{robotDataIndex=0, robotDialogIndex=0}]\nDisplay2.MeshRenderer.enabled = False\nButtons.TouchButtonSet.bOn = True", scene.Output);
        Assert.Contains("currentText=Beep boop", scene.Output);
    }

    [Fact]
    public void DrinkRobotFillsDeliversAndLetsGoOnTheFirstGrab()
    {
        var scene = Scene.File("scenes/diner-drink-robot.txt");

        // The holder joint keeps the soda until the first grab. At that point the joint is
        // removed, the soda's body becomes non-kinematic and the left hand holds it, and the end
        // node is then free.
        Assert.Contains("Holder.FixedJoint.connectedBody = Soda(Clone)", scene.Output);
        Assert.Contains("End.SpaceDinerJobDrinkRobotEndNode.bOccupied = False", scene.Output);
        Assert.Contains("Holder.FixedJoint = null\nSoda(Clone).Rigidbody.isKinematic = False\nLeftHand.RagdollHandJoint.grabbingObject = Soda(Clone)", scene.Output);
        // The left door's y scale is 1 at the end.
        Assert.Equal(1f, scene["LeftDoor"].transform.localScale.y);
    }

    [Fact]
    public void ChefSwitchesSidesThrowsBananasAndGoesOffTheJob()
    {
        var scene = Scene.File("scenes/diner-hibachi-chef.txt");
        var lines = scene.Output.Split('\n');

        // The chef is on the job on the right side first, then on the left, and one of the two
        // attack triggers has been set.
        Assert.Equal("Chef.SpaceDinerHibachiChef.animationData = {bIsOnJob=True, bIsOnLeft=False}", lines[0]);
        Assert.Equal("Chef.SpaceDinerHibachiChef.animationData = {bIsOnJob=True, bIsOnLeft=True}", lines[1]);
        var animator = scene["Chef"].GetComponent<Animator>();
        Assert.True(animator.GetBool("tAttackLeft") || animator.GetBool("tAttackRight"));
        // The peel clone exists at the fourth print and is gone by the sixth. The seventh print
        // shows the chef off the job.
        Assert.StartsWith("Peel(Clone) = active=True", lines[3]);
        Assert.Equal("Peel(Clone) = none", lines[5]);
        Assert.Contains("{bIsOnJob=False", lines[6]);
    }

    /// <summary>
    /// Ends with a newline so further steps can be concatenated straight after it.
    /// </summary>
    const string StartJob = "run 0.1\ncall Dispenser.JobDispensorBehaviour.RequestJob @P\n";

    [Fact]
    public void TableInUseIsNotOpenedAgain()
    {
        // Tables open every second and ten failed orders are allowed, so the job keeps running.
        // TableB's minimum order time of 30 keeps its customer waiting.
        var scene = new Scene(Setup("scenes/diner-job.txt") + "set DinerJob.SpaceDinerJobMission.spawnTableRateSecond 1\nset DinerJob.SpaceDinerJobMission.failedOrdersTillJobFailed 10\n"
            + StartJob + "run 2.2\npos Dish 0 1 0\nset TableB.SpaceDinerJobTable.minOrderTime 30\nrun 5.8");
        // Single requires exactly one live customer beyond x 5, the one at TableB.
        var waiting = Live("Customer(Clone)").Single(c => c.transform.position.x > 5);
        EngineLoop.Run(2f);

        // Two seconds later that customer still exists, since a destroyed Unity object converts to
        // false.
        Assert.True(waiting);
    }

    [Fact]
    public void JobWithAnUnknownGuidOrAGuidObjectThatIsNoTableSkipsThem()
    {
        // The unparseable food robot GUID leaves the food buttons off. The Sign object carries a
        // GUID but no table and is not added, so only TableA and TableB are listed.
        var scene = new Scene(Setup("scenes/diner-job.txt") + "set DinerJob.SpaceDinerJobMission.foodRobotGUIDStr \"not a guid\"\nobject Sign\nadd Sign GUIDComponent\n"
            + "set Sign.GUIDComponent.guid \"5d1e7c1a-0000-4000-8000-000000000001\"\n" + StartJob + "run 2.2\nprint FoodButtons.TouchButtonSet.bOn\nprint DinerJob(Clone).SpaceDinerJobMission.allTables");

        Assert.Contains("bOn = False\nDinerJob(Clone).SpaceDinerJobMission.allTables = [TableA; TableB]", scene.Output);
    }

    [Fact]
    public void JobFailsWhenATableUnloads()
    {
        // Destroying TableB mid-job and running 0.7 seconds removes the job clone and every
        // customer.
        var scene = new Scene(Setup("scenes/diner-job.txt") + StartJob + "run 0.5");
        Object.Destroy(scene["TableB"]);
        EngineLoop.Run(0.7f);

        Assert.Empty(Live("DinerJob(Clone)"));
        Assert.Empty(Live("Customer(Clone)"));
    }

    [Fact]
    public void TableIgnoresDishesWhenEmptyWrongOrOutOfTime()
    {
        // The dish is first placed before any job, then the job starts and an unordered pizza is
        // placed. Finally the dish returns after 0.5 + 0.8 + 0.1 = 1.4 seconds, past the 1-second
        // minimum order time. bHasOrder prints False and both items stay active.
        var scene = new Scene(Setup("scenes/diner-table.txt") + "set Table.SpaceDinerJobTable.minOrderTime 1\nobject Pizza\nadd Pizza DynamicObject\nadd Pizza BoxCollider\n"
            + "set Pizza.DynamicObject.assetId \"pizza\"\nrun 0.1\npos Dish 0 1 0\nrun 0.1\npos Dish 0 1 -10\ncall Dispenser.JobDispensorBehaviour.RequestJob @P\nrun 0.5\n"
            + "pos Pizza 0 1 0\nrun 0.8\npos Dish 0 1 0\nrun 0.1\nprint Customer(Clone).SpaceDinerJobNPC.bHasOrder");

        Assert.Contains("bHasOrder = False", scene.Output);
        Assert.True(scene["Dish"].activeSelf && scene["Pizza"].activeSelf);
    }

    [Fact]
    public void OrdersThatCannotBeFoundAreNeverTaken()
    {
        // With an empty order list the dish on the table is not taken, and the single customer
        // remains.
        var scene = new Scene(Setup("scenes/diner-table.txt") + "set DinerJob.SpaceDinerJobMission.potentialOrders []\n" + StartJob + "run 0.5\npos Dish 0 1 0\nrun 0.1");

        Assert.True(scene["Dish"].activeSelf);
        Assert.Single(Live("Customer(Clone)"));
    }

    [Fact]
    public void CustomersGrowUnhappyBeforeTheTimeRunsOutAndWaitWithoutOne()
    {
        // Minimum order time 5 with a 4.6 second run: the customer is already playing the unhappy
        // line and the late sound has played.
        var scene = new Scene(Setup("scenes/diner-table.txt") + "new upset NPCDialogLineData\nset Customer.SpaceDinerJobNPC.unhappyWithServiceDialog [$upset]\n"
            + "set Table.SpaceDinerJobTable.minOrderTime 5\nset DinerJob.SpaceDinerJobMission.orderLateSound \"late\"\n" + StartJob + "run 4.6");

        Assert.True(Live("Customer(Clone)").Single().GetComponent<PlayerNPCDialog>().IsPlayingDialog());
        Assert.Contains(FMODUnity.RuntimeManager.OneShots, s => s.Path == "late");

        // With minimum order time 0, one customer is still live after 3 seconds.
        new Scene(Setup("scenes/diner-table.txt") + "set Table.SpaceDinerJobTable.minOrderTime 0\n" + StartJob + "run 3");
        Assert.Single(Live("Customer(Clone)"));
    }

    [Fact]
    public void FoodIsAttachedOncePerKeyAndPutBackWhenLetGo()
    {
        // Grabs with RightHand, moves the customer and grabs again with the same key, which logs
        // an error, then ungrabs. The food ends with no parent constraint, back at (0, 1, 0.5).
        var scene = new Scene(Setup("scenes/diner-table.txt") + StartJob + "run 0.5\npos Dish 0 1 0\nrun 0.1\n"
            + "call Customer(Clone).SpaceDinerJobNPCAnimation.AnimationEvent_GrabFood \"RightHand\"\npos Customer(Clone) 3 0 1\n"
            + "call Customer(Clone).SpaceDinerJobNPCAnimation.AnimationEvent_GrabFood \"RightHand\"\ncall Customer(Clone).SpaceDinerJobNPCAnimation.AnimationEvent_UngrabFood \"RightHand\"\nrun 0.1");
        var food = Live("Burger(Clone)").Single();

        Assert.Contains("Error: This food is already attached to something", scene.Output);
        Assert.Null(food.GetComponent<UnityEngine.Animations.ParentConstraint>());
        Assert.Equal(new Vector3(0, 1, 0.5f), food.transform.position);
    }

    [Fact]
    public void FoodRobotKeepsQuietWhileCooking()
    {
        // The player's character is moved 20 units away before cooking starts. After 2.5 seconds
        // the robot's dialog is still the action feedback.
        var scene = new Scene(Setup("scenes/diner-food-robot.txt") + "player P\npos PCharacter 0 0 20\nrun 0.1\ncall Robot.SpaceDinerJobFoodRobot.ServerEnableMachine\n"
            + "call Robot.SpaceDinerJobFoodRobot.ServerCookFood \"Burger\"\nrun 2.5\nprint Robot.PlayerNPCDialog.dialog");

        Assert.Contains("dialog = {type=ActionFeedback", scene.Output);
    }

    [Fact]
    public void DrinkRobotSkipsAnUnknownDrinkAndServesTheNext()
    {
        // Requests drink index 3, which has no drink, then index 0. Exactly one soda reaches the
        // belt.
        var scene = new Scene(Setup("scenes/diner-drink-robot.txt") + "run 0.1\ncall Robot.SpaceDinerJobDrinkRobot.ServerRequestDrink 3\ncall Robot.SpaceDinerJobDrinkRobot.ServerRequestDrink 0\nrun 0.1");

        Assert.Single(Live("SodaOnBelt(Clone)"));
    }

    [Fact]
    public void DrinkRobotNotMadeFromAPrefabStaysWhenCleared()
    {
        // The robot is a scene object, so ServerClear logs that it did not come from a network
        // prefab, and the robot stays.
        var scene = new Scene(Setup("scenes/diner-drink-robot.txt") + "run 0.1\ncall Robot.SpaceDinerJobDrinkRobot.ServerClear\nrun 0.1");

        Assert.Contains("Error: NetworkPrefab: Robot was not spawned from a network prefab", scene.Output);
        Assert.True(scene["Robot"]);
    }

    [Fact]
    public void ChefPredicateFollowsTheJobAndIsFalseWithoutAChef()
    {
        // Builds three predicates: one with the default flag, one set to return true when on the
        // job, and one with no chef. With the chef on the job they give false, true and false.
        var scene = new Scene(Setup("scenes/diner-hibachi-chef.txt") + "object Checks\nadd Checks SpaceDinerHibachiChefOnJobPredicate\nset Checks.SpaceDinerHibachiChefOnJobPredicate.chef @Chef\n"
            + "object OnJob\nadd OnJob SpaceDinerHibachiChefOnJobPredicate\nset OnJob.SpaceDinerHibachiChefOnJobPredicate.chef @Chef\nset OnJob.SpaceDinerHibachiChefOnJobPredicate.bReturnTrueWhenOnJob true\n"
            + "object NoChef\nadd NoChef SpaceDinerHibachiChefOnJobPredicate\nrun 0.1\ncall Chef.SpaceDinerHibachiChef.ServerSetOnJob true\nrun 0.1");
        bool IsTrue(string name) => scene[name].GetComponent<SpaceDinerHibachiChefOnJobPredicate>().IsTrue();

        Assert.Equal(new[] { false, true, false }, new[] { IsTrue("Checks"), IsTrue("OnJob"), IsTrue("NoChef") });
    }

    [Fact]
    public void ChefWithoutASpawnPointThrowsNothing()
    {
        // With the spawn point cleared, the right attack event spawns no banana.
        new Scene(Setup("scenes/diner-hibachi-chef.txt") + "set Chef.SpaceDinerHibachiChef.attackSpawnPoint null\nrun 0.1\ncall Chef.SpaceDinerHibachiChef.AnimationEvent_AttackRight\nrun 0.1");

        Assert.Empty(Live("Banana(Clone)"));
    }
}
