// The start: plays the game from typed commands, one a line, and prints the screen after each.
using System;
using System.Globalization;
using UnityEngine;

public static class Program {
    public static void Main() {
        Scenes.Start();
        Console.WriteLine(Scenes.Screen());
        string line;
        while ((line = Console.ReadLine()) != null) {
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) {
                continue;
            }
            try {
                switch (words[0]) {
                    case "click":
                        Scenes.Click(words[1], words.Length > 2 ? words[2] : null);
                        break;
                    case "hold":
                    case "release":
                        Input.held = words[0] == "hold";
                        break;
                    case "drag":
                        // A drag lasts one frame.
                        Input.mouseX = float.Parse(words[1], CultureInfo.InvariantCulture);
                        Input.mouseY = float.Parse(words[2], CultureInfo.InvariantCulture);
                        Engine.Frame();
                        Input.mouseX = Input.mouseY = 0;
                        break;
                    case "wait":
                        Scenes.Wait(float.Parse(words[1], CultureInfo.InvariantCulture));
                        break;
                    case "quit":
                        return;
                    default:
                        continue;
                }
            } catch (Exception e) {
                Console.WriteLine("error: " + e.Message);
            }
            Console.WriteLine(Scenes.Screen());
        }
    }
}
