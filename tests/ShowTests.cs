/*
 * Tests that pressing the show button on a built generator scene pages through stored maps, read
 * from text files in a temporary folder used as the streaming assets path, with the smaller size
 * first. The constructor writes two files of 100 identical lines each, the test checks the label,
 * grid rows and buttons after set numbers of presses, and Dispose deletes the folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ShowTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own temporary folder.
    /// </summary>
    private string folder = Directory.CreateTempSubdirectory().FullName;

    public ShowTests()
    {
        Application.streamingAssetsPath = folder;
        File.WriteAllLines(Path.Combine(folder, "10x8.txt"), Enumerable.Repeat("1-9,7-left-0,1,straightTopBottom,true-5,5", 100));
        File.WriteAllLines(Path.Combine(folder, "5x4.txt"), Enumerable.Repeat("3-0,3-top-2,1,straightTopBottom,false,2,2,bendTopLeft,true-4,3", 100));
    }

    public void Dispose()
    {
        Directory.Delete(folder, true);
    }

    [Fact]
    public void ShowPagesThroughSizesSmallestFirstAndHidesOnTheLast()
    {
        MapCreationTool tool = Scene.BuildGenerator();
        tool.ShowButtonPressed();

        Assert.False(tool.startButton.activeSelf);
        Assert.Equal("Next", tool.showButton.transform.GetChild(0).GetComponent<Text>().text);
        Assert.Equal("5x4\n1 / 100", tool.label.text);
        Assert.Equal(new[] { "grass grass home grass grass",
                             "grass grass straightTopBottom grass grass",
                             "grass grass bendTopLeftRed grass grass",
                             "startTop grass grass grass gap" }, Rows(tool));

        // The first press showed 1 / 100, so 99 presses reach 5x4 100 / 100 and the 100th moves on
        // to 10x8 1 / 100.
        for (int press = 0; press < 100; press++)
        {
            tool.ShowButtonPressed();
        }
        Assert.Equal("10x8\n1 / 100", tool.label.text);
        // A 10x8 map has 80 cells, so this fails if the 5x4 cells stay on the canvas.
        Assert.Equal(80, tool.canvas.childCount);
        List<string> rows = Rows(tool);
        Assert.Equal(8, rows.Count);
        Assert.StartsWith("home grass", rows[0]);
        Assert.StartsWith("straightTopBottomRed grass", rows[1]);
        Assert.Equal("grass grass grass grass grass gap grass grass grass grass", rows[5]);
        Assert.EndsWith("grass startLeft", rows[7]);

        // Starting from 1 / 100, 98 presses reach 99 / 100, so the button is still active until
        // the next press shows the last map.
        for (int press = 0; press < 98; press++)
        {
            tool.ShowButtonPressed();
        }
        Assert.True(tool.showButton.activeSelf);
        tool.ShowButtonPressed();
        Assert.Equal("10x8\n100 / 100", tool.label.text);
        Assert.False(tool.showButton.activeSelf);
    }

    private static List<string> Rows(MapCreationTool tool)
    {
        // Collapses runs of spaces, so rows compare with single separators however GridRows pads
        // them.
        return Scene.GridRows(tool.canvas).ConvertAll(row => string.Join(" ", row.Split(' ', StringSplitOptions.RemoveEmptyEntries)));
    }
}
