// The start: creates the boot scene, runs the frames and reads the player's typed commands until quit or the end of the input.
using System;
using UnityEngine;

public static class Program
{
    public static void Main()
    {
        Application.quitting += () => Environment.Exit(0);
        Boot.Start();
        string line;
        while ((line = Console.ReadLine()) != null && Commands.Run(line))
        {
        }
        PlayerPrefs.Save();
    }
}
