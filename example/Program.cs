// The Unity player's part: plays the game's chapter scenes on the engine stand-in in stubs/. Each line read from
// standard input is one action of the player; then a second of frames runs and the screen is printed.
using System;
using UnityEngine;

public static class Program
{
    public static int Main(string[] args)
    {
        Player player = Player.Start(args.Length > 0 ? args[0] : null);
        if (player == null)
        {
            Console.Error.WriteLine("A map node looks like Chapter1_Level1 (chapters 1 to 5).");
            return 1;
        }
        Console.WriteLine(player.Screen());
        string line;
        while (!player.Over && (line = Console.ReadLine()) != null)
        {
            Console.WriteLine("> " + line);
            Console.WriteLine(player.Do(line));
        }

        // Unity writes the prefs when the application quits
        PlayerPrefs.Save();
        return 0;
    }
}
