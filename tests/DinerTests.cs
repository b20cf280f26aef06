using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class DinerTests
{
    // The editing part of a scene file (what comes before its first run), to drive another way.
    static string Setup(string name)
    {
        var dir = new DirectoryInfo(System.AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(dir.FullName, "Program.sln")))
            dir = dir.Parent;
        var text = File.ReadAllText(Path.Combine(dir.FullName, "example", name));
        return text.Substring(0, text.IndexOf("\nrun ") + 1);
    }

    static GameObject[] Live(string name) => Object.FindObjectsOfType<GameObject>().Where(g => g.name == name).ToArray();

    [Fact]
    public void JobPaysServedPlatesAndFailsOnTheThirdMissedOrder()
    {
        var scene = Scene.File("scenes/diner-job.txt");

        Assert.Contains("{platesSuccess=1, platesFailed=2, startingPlayerCount=1}", scene.Output);
        Assert.Contains("DinerUI(Clone)/Plate1/Cross1 = active=True", scene.Output);
        Assert.Contains("DinerUI(Clone)/Plate3/Cross3 = none", scene.Output);
        Assert.Contains("P failed the job (Failed too many times)\nReward: 5 money to P", scene.Output);
        Assert.Contains("currentText=Too slow!", scene.Output);
        Assert.Contains("{bIsOnJob=True, bIsOnLeft=False}\nFoodButtons.TouchButtonSet.bOn = True\nDrinkButtons.TouchButtonSet.bOn = True", scene.Output);
        Assert.Contains("animationData = {bIsOnJob=False", scene.Output);
        Assert.Contains("FoodButtons.TouchButtonSet.bOn = False\nDrinkButtons.TouchButtonSet.bOn = False\nTableA.SpaceDinerJobTable.npcs = []\nDinerUI(Clone) = none", scene.Output);
    }

    [Fact]
    public void TableTakesTheOrderedDishEatsAndClears()
    {
        var scene = Scene.File("scenes/diner-table.txt");

        Assert.Contains("Prompt.SpaceDinerJobOrderPrompt.visibleTo = [P]\nPrompt.MeshRenderer.enabled = True\nPrompt.SpaceDinerJobOrderPrompt.visibleTo = []", scene.Output);
        Assert.Contains("Burger(Clone) = active=True position=(0.00, 1.00, 0.50)", scene.Output);
        Assert.Contains("platesSuccess=1", scene.Output);
        Assert.Contains("Burger(Clone).Transform.localScale = (0.00, 0.00, 0.00)\nTable.SpaceDinerJobTable.npcs = []", scene.Output);
        Assert.Empty(Live("Burger(Clone)"));
    }

    [Fact]
    public void FoodRobotQueuesCooksAndBeltsTheDish()
    {
        var scene = Scene.File("scenes/diner-food-robot.txt");

        Assert.Contains("Buttons.TouchButtonSet.bOn = False\nRobot.PlayerNPCDialog.dialog = {type=ActionFeedback", scene.Output);
        Assert.Contains("Burger(Clone) = active=True position=(5.00, 0.89, 5.00)", scene.Output);
        Assert.Contains("nextThingToCook = [{robotDataIndex=0, robotDialogIndex=0}]\nDisplay2.MeshRenderer.enabled = False\nButtons.TouchButtonSet.bOn = True", scene.Output);
        Assert.Contains("currentText=Beep boop", scene.Output);
    }

    [Fact]
    public void DrinkRobotFillsDeliversAndLetsGoOnTheFirstGrab()
    {
        var scene = Scene.File("scenes/diner-drink-robot.txt");

        Assert.Contains("Holder.FixedJoint.connectedBody = Soda(Clone)", scene.Output);
        Assert.Contains("End.SpaceDinerJobDrinkRobotEndNode.bOccupied = False", scene.Output);
        Assert.Contains("Holder.FixedJoint = null\nSoda(Clone).Rigidbody.isKinematic = False\nLeftHand.RagdollHandJoint.grabbingObject = Soda(Clone)", scene.Output);
        Assert.Equal(1f, scene["LeftDoor"].transform.localScale.y);
    }

    [Fact]
    public void ChefSwitchesSidesThrowsBananasAndGoesOffTheJob()
    {
        var scene = Scene.File("scenes/diner-hibachi-chef.txt");
        var lines = scene.Output.Split('\n');

        Assert.Equal("Chef.SpaceDinerHibachiChef.animationData = {bIsOnJob=True, bIsOnLeft=False}", lines[0]);
        Assert.Equal("Chef.SpaceDinerHibachiChef.animationData = {bIsOnJob=True, bIsOnLeft=True}", lines[1]);
        Assert.StartsWith("Peel(Clone) = active=True", lines[3]);
        Assert.Equal("Peel(Clone) = none", lines[5]);
        Assert.Contains("{bIsOnJob=False", lines[6]);
    }
}
