using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Runs one job as its user would: generate, show N, or drag X1 Y1 X2 Y2.
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        string job = args.Length > 0 ? args[0] : string.Empty;
        if (job == "generate")
        {
            Generate();
        }
        else if (job == "show")
        {
            Show(args.Length > 1 ? int.Parse(args[1]) : 1);
        }
        else if (job == "drag" && args.Length == 5)
        {
            Drag(new Vector2(float.Parse(args[1]), float.Parse(args[2])), new Vector2(float.Parse(args[3]), float.Parse(args[4])));
        }
        else
        {
            Console.WriteLine("usage: generate | show [N] | drag X1 Y1 X2 Y2");
            return 2;
        }
        return 0;
    }

    /// <summary>
    /// Presses Start, runs frames while a coroutine waits, and prints the label as each size ends
    /// and at the end, then the files written.
    /// </summary>
    private static void Generate()
    {
        MapCreationTool tool = Scene.BuildGenerator();
        Console.WriteLine("StreamingAssets: " + Application.streamingAssetsPath);
        tool.StartButtonPressed();

        string lastLabel = tool.label.text;
        while (Engine.Frame())
        {
            if (tool.label.text.Split('\n')[0] != lastLabel.Split('\n')[0])
            {
                Console.WriteLine(lastLabel.Replace("\n", ", "));
            }
            lastLabel = tool.label.text;
        }
        Console.WriteLine(tool.label.text.Replace("\n", ", "));

        foreach (string file in Directory.GetFiles(Application.streamingAssetsPath, "*.txt"))
        {
            Console.WriteLine(Path.GetFileName(file) + ": " + File.ReadAllLines(file).Length + " lines");
        }
    }

    /// <summary>
    /// Presses Show, then Next until n presses are made or the button hides, and prints the screen.
    /// </summary>
    private static void Show(int n)
    {
        MapCreationTool tool = Scene.BuildGenerator();
        if (Directory.GetFiles(Application.streamingAssetsPath, "*.txt").Length == 0)
        {
            Console.WriteLine("No puzzles in " + Application.streamingAssetsPath + "; run generate first.");
            return;
        }

        for (int press = 0; press < n && tool.showButton.activeSelf; press++)
        {
            tool.ShowButtonPressed();
        }

        Console.WriteLine(tool.label.text.Replace("\n", ", "));
        Console.WriteLine("button: " + tool.showButton.transform.GetChild(0).GetComponent<UnityEngine.UI.Text>().text + (tool.showButton.activeSelf ? ", shown" : ", hidden"));
        foreach (string row in Scene.GridRows(tool.canvas))
        {
            Console.WriteLine(row);
        }
    }

    /// <summary>
    /// Prints the board, drags from one screen point to another, and prints the board again.
    /// </summary>
    private static void Drag(Vector2 from, Vector2 to)
    {
        List<Cube> cubes = Scene.BuildBoard();
        PrintBoard("before", cubes);
        Scene.Drag(cubes, from, to);
        PrintBoard("after", cubes);
    }

    private static void PrintBoard(string title, List<Cube> cubes)
    {
        Console.WriteLine(title + ":");
        foreach (Cube cube in cubes)
        {
            Console.WriteLine("  " + cube.gameObject.name + " cell " + cube.game.GetAccuratePosition(cube.transform) + " at " + cube.transform.position);
        }
        Console.WriteLine("  gap " + cubes[0].game.gapPosition);
    }
}
