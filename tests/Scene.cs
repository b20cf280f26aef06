using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Plays a scene script through the example's runner and keeps what it printed.</summary>
public sealed class Scene
{
    public SceneRunner Runner { get; }
    public string Output { get; }

    public Scene(string script)
    {
        var writer = new StringWriter();
        Runner = new SceneRunner(writer);
        Runner.Run(script);
        Output = writer.ToString();
        Assert.True(Runner.Errors == 0, Output);
    }

    public UnityEngine.GameObject this[string name] => Runner.Find(name);

    /// <summary>Plays one of the example's scene files.</summary>
    public static Scene File(string name) => new Scene(Script(name));

    /// <summary>One of the example's scene files (under scenes/) played with some of its lines replaced.</summary>
    public static Scene Edited(string file, params (string from, string to)[] edits)
    {
        var script = Script("scenes/" + file);
        foreach (var (from, to) in edits)
        {
            Assert.Contains(from, script);
            script = script.Replace(from, to);
        }

        return new Scene(script);
    }

    /// <summary>The text of one of the example's scene files, for a test that plays it changed.</summary>
    public static string Script(string name)
    {
        var dir = new DirectoryInfo(System.AppContext.BaseDirectory);
        while (!System.IO.File.Exists(Path.Combine(dir.FullName, "Program.sln")))
            dir = dir.Parent;
        return System.IO.File.ReadAllText(Path.Combine(dir.FullName, "example", name));
    }
}
