/*
 * Checks that pressing Start fills a 5x4 canvas and then, frame by frame, writes 100 puzzle lines
 * to 5x4.txt whose cells all fit the grid without overlapping. Each test gets its own temporary
 * StreamingAssets folder through a static path, which is why the assembly runs tests one at a
 * time. Dispose deletes that folder with all it holds.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GenerateTests : IDisposable
{
    private string folder = Directory.CreateTempSubdirectory().FullName;

    public GenerateTests()
    {
        Application.streamingAssetsPath = folder;
    }

    public void Dispose()
    {
        Directory.Delete(folder, true);
    }

    [Fact]
    public void StartWritesOneHundredFiveByFourPuzzles()
    {
        MapCreationTool tool = Scene.BuildGenerator();
        tool.StartButtonPressed();

        Assert.False(tool.startButton.activeSelf);
        Assert.False(tool.showButton.activeSelf);
        // One tile per cell: 5 columns times 4 rows.
        Assert.Equal(20, tool.canvas.childCount);
        Assert.StartsWith("5x4\n", tool.label.text);
        Assert.EndsWith(" valid puzzles", tool.label.text);

        string file = Path.Combine(folder, "5x4.txt");
        int previous = 0;
        while (!File.Exists(file))
        {
            // A retry waits a frame at the latest after 50 puzzles, so the call stack unwinds.
            int generated = int.Parse(tool.label.text.Split('\n')[1].Split(' ')[0]);
            Assert.InRange(generated - previous, 0, 50);
            previous = generated;
            // A false Frame means no coroutine waits while the file is still missing, so the test
            // fails instead of looping forever.
            Assert.True(Engine.Frame());
        }

        string[] lines = File.ReadAllLines(file);
        Assert.Equal(100, lines.Length);
        foreach (string line in lines)
        {
            // homeColumn+1 - startCol,startRow - startDirection - col,row,name,locked,... - gapCol,gapRow
            string[] fields = line.Split('-');
            Assert.Equal(5, fields.Length);
            Assert.Contains(fields[2], new[] { "top", "right", "bottom", "left" });
            string[] tiles = fields[3].Split(',');
            Assert.Equal(0, tiles.Length % 4);

            // The first field is the home column plus one, on row 0, so "3" gives cell "2,0".
            List<string> cells = new List<string> { (int.Parse(fields[0]) - 1) + ",0", fields[1], fields[4] };
            for (int i = 0; i < tiles.Length; i += 4)
            {
                Assert.Matches("^(straight|bend)", tiles[i + 2]);
                Assert.Contains(tiles[i + 3], new[] { "true", "false" });
                cells.Add(tiles[i] + "," + tiles[i + 1]);
            }
            foreach (string cell in cells)
            {
                string[] xy = cell.Split(',');
                Assert.InRange(int.Parse(xy[0]), 0, 4);
                Assert.InRange(int.Parse(xy[1]), 0, 3);
            }
            // A duplicate, such as a tile on the gap's cell or on home, would make the set smaller
            // than the list.
            Assert.Equal(cells.Count, new HashSet<string>(cells).Count);
            // Road is every cell but grass and the gap: home, start and the tiles.
            Assert.True(cells.Count - 1 >= 10, line);
        }
    }
}
