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
        string[] w = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (w.Length == 0 || w[0].StartsWith("#")) return true;
        switch (w[0])
        {
            case "wait":
                Engine.Run(float.Parse(w[1], CultureInfo.InvariantCulture));
                return true;
            case "click":
                Click(w[1]);
                return true;
            case "input":
                Vector2 v = w.Length > 3 ? new Vector2(float.Parse(w[2], CultureInfo.InvariantCulture), float.Parse(w[3], CultureInfo.InvariantCulture)) : Vector2.zero;
                UnityEngine.Object.FindObjectOfType<PlayerInput>().SendAction(w[1], v);
                return true;
            case "send":
                GameObject target = GameObject.Find(w[1]);
                if (target == null) Console.Error.WriteLine("No active object named " + w[1]);
                else target.SendMessage(w[2], w.Length > 3 ? string.Join(" ", w, 3, w.Length - 3) : null);
                return true;
            case "lua":
                Console.WriteLine(w[1] + " = " + DialogueLua.GetVariable(w[1]).asString);
                return true;
            case "quit":
                return false;
            default:
                Console.Error.WriteLine("Unknown command: " + w[0]);
                return true;
        }
    }

    static void Click(string name)
    {
        GameObject go = GameObject.Find(name);
        Button button = go != null ? go.GetComponent<Button>() : null;
        if (button == null || !button.IsInteractable())
        {
            Console.Error.WriteLine("No active button named " + name);
            return;
        }
        button.OnPointerClick(null);
    }
}
