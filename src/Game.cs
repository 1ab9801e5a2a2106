using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The board: holds each cube's cell and the gap's cell. Cells are whole world units on the ground
/// plane, x to the right and z to the top.
/// </summary>
public class Game : MonoBehaviour
{
    public Vector3 gapPosition;

    private Dictionary<Transform, Vector3> cubePositions = new Dictionary<Transform, Vector3>();

    /// <summary>
    /// Returns, in the order left, right, top, bottom, whether the gap is the next cell that way.
    /// </summary>
    public bool[] CanMove(Transform cube)
    {
        Vector3 pos = GetAccuratePosition(cube);

        return new bool[] { IsGap(pos - new Vector3(1, 0, 0)),
                            IsGap(pos + new Vector3(1, 0, 0)),
                            IsGap(pos + new Vector3(0, 0, 1)),
                            IsGap(pos - new Vector3(0, 0, 1)) };
    }

    /// <summary>
    /// Returns the world position of the cube's cell, not of its transform, which may still be
    /// easing. The cell is taken from the cube's position the first time it is asked for.
    /// </summary>
    public Vector3 GetAccuratePosition(Transform cube)
    {
        if (!cubePositions.ContainsKey(cube))
        {
            cubePositions[cube] = new Vector3(Mathf.Round(cube.position.x), 0, Mathf.Round(cube.position.z));
        }
        return cubePositions[cube];
    }

    /// <summary>
    /// Moves the cube's cell one step in direction, into the gap, and the gap takes the cell it
    /// left.
    /// </summary>
    public void MoveToNewPosition(Transform cube, string direction)
    {
        Vector3 pos = GetAccuratePosition(cube);
        Vector3 newPos = pos;

        if (direction.Equals("top"))
        {
            newPos += new Vector3(0, 0, 1);
        }
        else if (direction.Equals("bottom"))
        {
            newPos -= new Vector3(0, 0, 1);
        }
        else if (direction.Equals("left"))
        {
            newPos -= new Vector3(1, 0, 0);
        }
        else if (direction.Equals("right"))
        {
            newPos += new Vector3(1, 0, 0);
        }

        cubePositions[cube] = newPos;
        gapPosition = pos;
    }

    private bool IsGap(Vector3 pos)
    {
        return Vector3.Distance(pos, gapPosition) < 0.5f;
    }
}
