/*
 * Drags cubes on the board scene and checks cells, transforms and the gap by their two-decimal
 * strings, with a fresh scene built in each test. On that board, cubes[3] is D at cell (1, 2) with
 * the gap to its right at (2, 2), and screen (x, y) lies over world (x / 100, y / 100), so screen
 * (100, 200) presses D.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class DragTests
{
    [Fact]
    public void CubeDraggedPastHalfACellSnapsIntoTheGapAndCanBeDraggedBack()
    {
        List<Cube> cubes = Scene.BuildBoard();
        Cube d = cubes[3];
        Game game = d.game;

        // World x 1.0 to 1.7 moves D 0.7 of a cell toward the gap, past half, so it snaps there
        // and the gap takes D's old cell.
        Scene.Drag(cubes, new Vector2(100, 200), new Vector2(170, 200));
        Assert.Equal("(2.00, 0.00, 2.00)", game.GetAccuratePosition(d.transform).ToString());
        Assert.Equal("(2.00, 0.00, 2.00)", d.transform.position.ToString());
        Assert.Equal("(1.00, 0.00, 2.00)", game.gapPosition.ToString());

        // Screen x 200 is over D now, and x 130 is again 0.7 of a cell toward the gap, now at (1,
        // 2).
        Scene.Drag(cubes, new Vector2(200, 200), new Vector2(130, 200));
        Assert.Equal("(1.00, 0.00, 2.00)", d.transform.position.ToString());
        Assert.Equal("(2.00, 0.00, 2.00)", game.gapPosition.ToString());
    }

    [Fact]
    public void CubeHoldsWhileThePointerIsOffTheGround()
    {
        List<Cube> cubes = Scene.BuildBoard();
        Cube d = cubes[3];
        Input.mousePosition = new Vector2(100, 200);
        d.gameObject.SendMessage("OnMouseDown");
        Engine.Frame();
        Input.mousePosition = new Vector2(140, 200);
        for (int frame = 0; frame < 60; frame++)
        {
            Engine.Frame();
        }

        // The ground ends at x = 5, so the ray from screen x 900 hits nothing.
        Input.mousePosition = new Vector2(900, 200);
        for (int frame = 0; frame < 60; frame++)
        {
            Engine.Frame();
        }
        // The mouse is never released, and D is expected to stay where screen x 140 left it, world
        // x 1.4.
        Assert.Equal("(1.40, 0.00, 2.00)", d.transform.position.ToString());
    }

    [Theory]
    [InlineData(100, 200, 140, 200)] // toward the gap, short of half a cell
    [InlineData(100, 200, 30, 200)] // away from the gap
    [InlineData(100, 200, 170, 270)] // diagonal
    [InlineData(100, 100, 170, 100)] // a cube not next to the gap
    public void DragThatDoesNotSnapLeavesTheBoardUnchanged(float x1, float y1, float x2, float y2)
    {
        List<Cube> cubes = Scene.BuildBoard();

        Scene.Drag(cubes, new Vector2(x1, y1), new Vector2(x2, y2));

        Assert.Equal("(2.00, 0.00, 2.00)", cubes[0].game.gapPosition.ToString());
        foreach (Cube cube in cubes)
        {
            // Each cube, the pressed one too, must have eased back onto its cell within the frames
            // Scene.Drag runs after release.
            Assert.Equal(cube.game.GetAccuratePosition(cube.transform).ToString(), cube.transform.position.ToString());
        }
        Assert.Equal("(1.00, 0.00, 2.00)", cubes[3].transform.position.ToString());
    }
}
