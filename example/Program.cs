// The example's entry point: builds the game's scene, then reads commands from standard input until it
// ends, printing what the screen shows after each.
using System;

static class Program
{
    static int Main()
    {
        GameScene.Build();
        Console.Write(Host.Execute("wait 0.02"));
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            if (line.Trim().Length == 0 || line.TrimStart().StartsWith("#")) continue;
            Console.WriteLine("> " + line.Trim());
            try
            {
                Console.Write(Host.Execute(line));
            }
            catch (ArgumentException e)
            {
                Console.WriteLine("error: " + e.Message);
            }
        }
        return 0;
    }
}
