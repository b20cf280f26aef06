// The start: `dotnet run --project example -- SCENE.txt` plays a scene script.
using System;
using System.IO;

public static class Program
{
    public static int Main(string[] args)
    {
        if (args.Length != 1)
        {
            Console.Error.WriteLine("usage: example SCENE.txt");
            return 2;
        }

        var runner = new SceneRunner(Console.Out);
        runner.Run(File.ReadAllText(args[0]));
        return runner.Errors == 0 ? 0 : 1;
    }
}
