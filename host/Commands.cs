// The player's mouse and keyboard, and the dialogue database's calls: one typed command a line.
using System;
using System.Globalization;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public static class Commands
{
    // Runs one command; false when the program should end.
    public static bool Run(string line)
    {
        // Splitting on single spaces with empty entries dropped means extra or surrounding spaces
        // add no empty words, so "  click   OK " becomes ["click", "OK"].
        string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // Blank lines and lines whose first word starts with "#" are skipped and keep the program
        // running.
        if (words.Length == 0 || words[0].StartsWith("#")) return true;
        switch (words[0])
        {
            case "wait":
                // The seconds are parsed with the invariant culture, so "0.5" reads the same under
                // any system locale, and handed to Engine.Run.
                Engine.Run(float.Parse(words[1], CultureInfo.InvariantCulture));
                return true;
            case "click":
                Click(words[1]);
                return true;
            case "input":
                // The vector is read only when both x and y follow the action name: "input Move 1
                // 0" sends (1, 0), while "input Move 1" sends Vector2.zero.
                Vector2 v = words.Length > 3 ? new Vector2(float.Parse(words[2], CultureInfo.InvariantCulture), float.Parse(words[3], CultureInfo.InvariantCulture)) : Vector2.zero;
                UnityEngine.Object.FindObjectOfType<PlayerInput>().SendAction(words[1], v);
                return true;
            case "send":
                // GameObject.Find sees only active objects, so an inactive target is reported as
                // missing. Every word from the fourth on is rejoined with single spaces into one
                // string argument, or null is passed when there are none.
                GameObject target = GameObject.Find(words[1]);
                if (target == null) Console.Error.WriteLine("No active object named " + words[1]);
                else target.SendMessage(words[2], words.Length > 3 ? string.Join(" ", words, 3, words.Length - 3) : null);
                return true;
            case "lua":
                // Prints the Dialogue System Lua variable as text, e.g. "lua Score" prints "Score
                // = 3".
                Console.WriteLine(words[1] + " = " + DialogueLua.GetVariable(words[1]).asString);
                return true;
            case "quit":
                return false;
            default:
                Console.Error.WriteLine("Unknown command: " + words[0]);
                return true;
        }
    }

    static void Click(string name)
    {
        GameObject go = GameObject.Find(name);
        Button button = go != null ? go.GetComponent<Button>() : null;
        // A missing object, one without a Button, and a button that is not interactable are all
        // reported the same way, and nothing is clicked.
        if (button == null || !button.IsInteractable())
        {
            Console.Error.WriteLine("No active button named " + name);
            return;
        }
        button.OnPointerClick(null);
    }
}
