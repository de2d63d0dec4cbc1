/*
 * Gives each test a resource folder and captures what it prints; tests run one at a time because
 * Host and Console.Out are static state that each test replaces.
 */
using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class Resource
{
    public static readonly string Shipped = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../TelleRen-CarLockPick"));

    // A copy of the shipped resource in a folder of that name, with these settings.
    public static string Copy(string name, string settings)
    {
        // Each call makes a new random temp folder named so that Host takes the resource name from
        // it; only fxmanifest.lua is copied, so Host loads the script assemblies from beside the
        // test program.
        string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), name)).FullName;
        File.Copy(Path.Combine(Shipped, "fxmanifest.lua"), Path.Combine(folder, "fxmanifest.lua"));
        File.WriteAllText(Path.Combine(folder, "settings.ini"), settings);
        return folder;
    }

    public static string Output(Action run)
    {
        TextWriter console = Console.Out;
        var output = new StringWriter();
        Console.SetOut(output);
        try
        {
            run();
        }
        finally
        {
            Console.SetOut(console);
        }
        return output.ToString();
    }
}
