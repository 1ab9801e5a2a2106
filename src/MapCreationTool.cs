/*
 * Generates sliding-tile road puzzles on a grid of UI Images, saves them as text lines in
 * StreamingAssets with one file per grid size, and can display them again. Each attempt draws a
 * random road from a start tile to a home tile on the top row, locks a share of its tiles and
 * leaves one cell as the sliding gap. The layout is kept only if it passes four checks: it is
 * unlike earlier puzzles, random slides scramble it well, no short route solves it, and all its
 * movable cells are connected. Failed attempts retry through a coroutine. After noOfPuzzles valid
 * layouts the batch is written and the width grows by one, up to 10. Show mode reads every file
 * back, sorted by cell count, and steps through the puzzles on the same grid. Most helpers read
 * and write the shared cubes grid and the noOfColumns and noOfRows fields, so the grid must be
 * built for the current size before any of them run.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.IO;
using System;

public class MapCreationTool : MonoBehaviour
{
    /// <summary>
    /// Cloned once per cell by CreateGrid; each clone must carry an Image and a RectTransform.
    /// </summary>
    public GameObject buttonPrefab;
    public Transform canvas;
    /// <summary>
    /// Ordered like directions, so startSprites[k] is a start whose road leaves toward
    /// directions[k]; GetStartDirection and PopulatePuzzle depend on that order.
    /// </summary>
    public Sprite[] startSprites;
    /// <summary>
    /// Index 0 opens top and right, 1 bottom and right, 2 bottom and left, 3 top and left, as
    /// mapped in GetOtherDirection and GetSpriteForDirections.
    /// </summary>
    public Sprite[] bendSprites;
    /// <summary>
    /// Index 0 is the left-right road and index 1 the top-bottom road.
    /// </summary>
    public Sprite[] straightSprites;
    /// <summary>
    /// Locked versions, parallel by index to bendSprites and straightSprites; their names end in
    /// "Red", which the save format and the similarity checks strip to pair them with the unlocked
    /// sprite.
    /// </summary>
    public Sprite[] bendSpritesRed;
    public Sprite[] straightSpritesRed;
    public Sprite homeSprite;
    /// <summary>
    /// Marks an empty cell; a cell that is also disabled is the gap.
    /// </summary>
    public Sprite grassSprite;
    public GameObject startButton;
    public GameObject showButton;
    public Text label;

    /// <summary>
    /// Live cells indexed [column][row], with row 0 drawn at the top; a disabled Image marks the
    /// gap.
    /// </summary>
    private Image[][] cubes;
    private Image selectedButton;
    private int noOfRows;
    private int noOfColumns = 5;
    private int noOfLockedCubes;
    /// <summary>
    /// Fraction of non-grass cells that LockCubes turns red; it grows by 0.032 every 10 valid
    /// puzzles and is set to 0.1 when a new size starts.
    /// </summary>
    private float noOfLockedCubesPercent;
    /// <summary>
    /// Counts every generation attempt, accepted or not, for the label.
    /// </summary>
    private int generatedTotal;
    /// <summary>
    /// Consecutive attempts whose road failed; it resets whenever a road is drawn, and 1000 ends
    /// generation.
    /// </summary>
    private int timeOutCounter;

    /// <summary>
    /// The order matters: its indices match the offset tables in GetLastCube and
    /// GetNextPosInDirection (top is row -1, right column +1, bottom row +1, left column -1), the
    /// start sprites and the direction index stored in path ends.
    /// </summary>
    private string[] directions = new string[] { "top", "right", "bottom", "left" };
    /// <summary>
    /// Accepted layouts for the current size, each [column][row] with null at the gap.
    /// </summary>
    private List<Sprite[][]> validPuzzles = new List<Sprite[][]>();

    private List<string> files;
    /// <summary>
    /// Loaded puzzles indexed [file][puzzle][column][row], in the order of files.
    /// </summary>
    private List<Sprite[][][]> puzzles = new List<Sprite[][][]>();
    /// <summary>
    /// Puzzles per size: generation finishes a size at this count, and loading reads exactly this
    /// many lines per file.
    /// </summary>
    private int noOfPuzzles = 100;
    private int currentGrid;
    /// <summary>
    /// Starts at -1 so the first ShowNextPuzzle call, which increments before use, shows puzzle 0.
    /// </summary>
    private int currentPuzzle = -1;
    private bool showingPuzzles;

    /// <summary>
    /// Unlocked straight and bend tiles, rebuilt by AssignFreeMovingPathCubes; freeCubes is a
    /// per-walk copy that GetShortestPathLength uses up.
    /// </summary>
    private List<Image> freeMovingCubes;
    private List<Image> freeCubes;
    /// <summary>
    /// Snapshot of cubes as sprites with null at the gap; GetMixedPuzzle scrambles it in place.
    /// </summary>
    private Sprite[][] spriteArray;

    private void CreateGrid()
    {
        // Cell size leaves one spare row of screen height; both operands are ints, so the division
        // truncates before the float conversion. Example: a height of 1000 with 4 rows gives 200.
        float size = (Screen.height / (noOfRows + 1));
        // Centre of the first cell, offset so the grid is centred: with 5 columns, 4 rows and size
        // 200 it is (-400, 300).
        Vector2 pos = new Vector2((noOfColumns / 2f - 0.5f) * -size, (noOfRows / 2f - 0.5f) * size);
        float initX = pos.x;

        cubes = new Image[noOfColumns][];
        for (int i = 0; i < noOfColumns; i++)
        {
            cubes[i] = new Image[noOfRows];
        }

        for (int j = 0; j < noOfRows; j++)
        {
            for (int i = 0; i < noOfColumns; i++)
            {
                cubes[i][j] = Instantiate(buttonPrefab, canvas).GetComponent<Image>();
                cubes[i][j].GetComponent<RectTransform>().anchoredPosition = pos;
                // Drawn at 97% of the spacing to leave a visible gap between cells.
                cubes[i][j].GetComponent<RectTransform>().sizeDelta = Vector2.one * size * 0.97f;
                cubes[i][j].gameObject.SetActive(true);

                pos += new Vector2(size, 0);
            }
            // The next row starts back at the left edge, one cell lower.
            pos = new Vector2(initX, pos.y - size);
        }



    }

    public void StartButtonPressed()
    {
        // Hides both buttons so that generation runs alone.
        startButton.SetActive(false);
        showButton.SetActive(false);
        StartGenerating();
    }

    public void ShowButtonPressed()
    {
        // The first press switches to show mode and loads every file; later presses only advance.
        if (showingPuzzles)
        {
            ShowNextPuzzle();
        }
        else
        {
            showingPuzzles = true;
            startButton.SetActive(false);

            files = new List<string>(Directory.GetFiles(Application.streamingAssetsPath, "*.txt"));
            // Sorts by cell count read from the "columns x rows" file name, so "5x4" (20) comes
            // before "6x4" (24); names of equal area compare equal.
            files.Sort(new Comparison<string>(delegate (string firstObj, string secondObj) {
                string[] firstArray = GetFileName(firstObj).Split(new string[] { "x" }, StringSplitOptions.None);
                string[] secondArray = GetFileName(secondObj).Split(new string[] { "x" }, StringSplitOptions.None);
                int firstVal = int.Parse(firstArray[0]) * int.Parse(firstArray[1]);
                int secondVal = int.Parse(secondArray[0]) * int.Parse(secondArray[1]);

                return firstVal - secondVal;
            }));



            foreach (string f in files)
            {
                // GetFilePuzzles changes noOfColumns and noOfRows for each file; ShowNextPuzzle
                // sets them again for the file it displays.
                puzzles.Add(GetFilePuzzles(f));
            }
            showButton.transform.GetChild(0).GetComponent<Text>().text = "Next";
            ShowNextPuzzle();
        }
    }

    private void ShowNextPuzzle()
    {
        // Rolls over to the first puzzle of the next file after noOfPuzzles: after index 99 of
        // file 0 it shows index 0 of file 1.
        currentPuzzle++;
        if(currentPuzzle == noOfPuzzles)
        {
            currentGrid++;
            currentPuzzle = 0;
        }
        label.text = GetFileName(files[currentGrid]) + "\n" + (currentPuzzle + 1) + " / " + noOfPuzzles;

        // Must run before SetGridSize because it destroys the old cells using the old dimensions.
        ClearGrid();
        SetGridSize(files[currentGrid]);
        CreateGrid();

        for (int j = 0; j < noOfRows; j++)
        {
            for (int i = 0; i < noOfColumns; i++)
            {
                // Null marks the gap, which is shown as a disabled grass cell.
                if (puzzles[currentGrid][currentPuzzle][i][j])
                {
                    cubes[i][j].sprite = puzzles[currentGrid][currentPuzzle][i][j];
                    cubes[i][j].enabled = true;
                }
                else
                {
                    cubes[i][j].sprite = grassSprite;
                    cubes[i][j].enabled = false;
                }
            }
        }

        // Hides the button once the last puzzle of the last file is on screen.
        if (currentGrid == files.Count - 1 && currentPuzzle == noOfPuzzles - 1)
        {
            showButton.SetActive(false);
        }
    }

    private void SetGridSize(string f)
    {
        // Reads columns and rows from a file name such as "5x4" into the shared size fields.
        string[] puzzleSize = GetFileName(f).Split(new string[] { "x" }, StringSplitOptions.None);
        noOfColumns = int.Parse(puzzleSize[0]);
        noOfRows = int.Parse(puzzleSize[1]);

    }

    private Sprite[][][] GetFilePuzzles(string f)
    {
        // Sets the size fields first so the arrays below match this file; the file needs at least
        // noOfPuzzles lines.
        SetGridSize(f);
        // This local array hides the puzzles field.
        Sprite[][][] puzzles = new Sprite[noOfPuzzles][][];
        string[] strings = File.ReadAllLines(f);

        for (int i = 0; i < noOfPuzzles; i++)
        {
            puzzles[i] = new Sprite[noOfColumns][];
            for (int j = 0; j < noOfColumns; j++)
            {
                puzzles[i][j] = new Sprite[noOfRows];
            }

            for (int j = 0; j < noOfRows; j++)
            {
                for (int k = 0; k < noOfColumns; k++)
                {
                    // Every cell starts as grass; PopulatePuzzle then overwrites home, start, the
                    // listed tiles and the gap.
                    puzzles[i][k][j] = grassSprite;
                }
            }

            PopulatePuzzle(puzzles[i], strings[i]);
        }
        return puzzles;
    }



    private string GetFileName(string path)
    {
        // Takes the file's name without ".txt" to get, for example, "5x4".
        return Path.GetFileNameWithoutExtension(path);
    }

    private void StartGenerating()
    {
        // The row count is 80% of the width, truncated: 5 columns give 4 rows, 7 give 5 and 10
        // give 8.
        noOfRows = (int)(noOfColumns * 0.8f);
        CreateGrid();
        CreatePuzzle();
    }

    /// <summary>
    /// Home is on row 0. The start cube gets a random start sprite, and DrawPath begins from it.
    /// The third pick is disabled and becomes the single gap that tiles slide into.
    /// </summary>
    private void CreatePuzzle()
    {
        Image homeCube = cubes[UnityEngine.Random.Range(0, noOfColumns)][0];
        homeCube.sprite = homeSprite;

        // Passing the earlier picks keeps start, home and gap on three different cells.
        Image startCube = GetRandomCubeNotInList(new List<Image>(new Image[] { homeCube }));
        startCube.sprite = startSprites[UnityEngine.Random.Range(0, startSprites.Length)];

        Image missingCube = GetRandomCubeNotInList(new List<Image>(new Image[] { homeCube, startCube }));
        missingCube.enabled = false;

        // A road is accepted only if it reaches home and at least half the cells are non-grass, 10
        // of 20 for 5x4; otherwise the attempt counts toward the timeout.
        if (DrawPath(startCube, null) && GetNumberOfPathCubes() >= (noOfColumns * noOfRows * 0.5f))
        {
            LockCubes();

            if (NoCloseMatchingPuzzles() && IsNotSimilarAfterMixed() && CantShortcut() && CanReachAllCubes())
            {
                // Rebuilds spriteArray from the live grid, because IsNotSimilarAfterMixed left the
                // previous snapshot scrambled.
                AssignSpriteArray();

                // Clone copies only the outer array and the column arrays stay shared; each
                // AssignSpriteArray call allocates new ones, so later changes don't reach the
                // stored puzzle.
                validPuzzles.Add((Sprite[][])spriteArray.Clone());
                // Raises the locked share every 10 accepted puzzles, so later puzzles of a size
                // have more fixed tiles: from 0.1 it reaches 0.388 after 90.
                if (validPuzzles.Count % 10 == 0)
                {
                    noOfLockedCubesPercent += 0.032f;
                }

                if (validPuzzles.Count >= noOfPuzzles)
                {
                    // Saves before ClearGrid because GetString draws each puzzle onto the current
                    // cells to serialise it.
                    SavePuzzlesToFile();
                    ClearGrid();
                    noOfColumns += 1;

                    // Sizes run from 5 to 10 columns; past 10, generation stops.
                    if (noOfColumns <= 10)
                    {
                        timeOutCounter = 0;
                        generatedTotal = 0;
                        noOfLockedCubesPercent = 0.1f;
                        validPuzzles.Clear();
                        StartGenerating();
                    }
                    else
                    {
                        Debug.Log("finished");
                    }
                    // Skips the label update; when a new size has started, its first attempt has
                    // already written the label.
                    return;
                }
                else
                {
                    // The timeout counter resets because a road was drawn, even though the layout
                    // may still be rejected by the checks.
                    timeOutCounter = 0;
                    StartCoroutine(StartAgain(true));
                }
            }
            else
            {
                timeOutCounter = 0;
                StartCoroutine(StartAgain(true));
            }
        }
        else
        {
            timeOutCounter++;
            if (timeOutCounter < 1000)
            {
                // StartCoroutine runs StartAgain at once up to its first yield, so a retry without
                // a wait nests inside this call; waiting one frame on every 50th failure ends that
                // nesting and lets the screen update.
                StartCoroutine(StartAgain(timeOutCounter % 50 == 0));
            }
            else
            {
                Debug.Log("Timed Out!");
            }
        }

        label.text = noOfColumns.ToString() + "x" + noOfRows.ToString() + "\n" + (++generatedTotal) + " puzzles generated\n" + validPuzzles.Count + " valid puzzles";
    }

    private void AssignSpriteArray()
    {
        // Copies the live grid into a fresh [column][row] array, writing null for the disabled gap
        // so the gap survives storage and mixing.
        spriteArray = new Sprite[noOfColumns][];
        for (int i = 0; i < noOfColumns; i++)
        {
            spriteArray[i] = new Sprite[noOfRows];
        }
        for (int j = 0; j < noOfRows; j++)
        {
            for (int i = 0; i < noOfColumns; i++)
            {
                spriteArray[i][j] = cubes[i][j].enabled ? cubes[i][j].sprite : null;
            }
        }
    }

    private void SavePuzzlesToFile()
    {
        // Writes one line per accepted puzzle to a "columns x rows" .txt file in StreamingAssets,
        // replacing any earlier file of that size.
        StreamWriter writer = new StreamWriter(Path.Combine(Application.streamingAssetsPath, noOfColumns + "x" + noOfRows + ".txt"), false);
        for (int i = 0; i < validPuzzles.Count; i++)
        {
            writer.WriteLine(GetString(validPuzzles[i]));
        }
        writer.Close();
    }

    private void AssignFreeMovingPathCubes()
    {
        // Collects the enabled, unlocked straight and bend tiles in row-major order; these are the
        // tiles a solver may slide and reuse.
        freeMovingCubes = new List<Image>();
        for (int j = 0; j < noOfRows; j++)
        {
            for (int i = 0; i < noOfColumns; i++)
            {
                if (cubes[i][j].enabled)
                {
                    if (GetIndexInList(cubes[i][j].sprite, straightSprites) != -1 || GetIndexInList(cubes[i][j].sprite, bendSprites) != -1)
                    {
                        freeMovingCubes.Add(cubes[i][j]);
                    }
                }
            }
        }

    }

    private int[] GetStartOfPath()
    {
        // Finds the start tile, then follows any locked tiles chained from its exit; returns
        // [column, row, direction index] of the last fixed cell and the way out of it.
        int[] pos = GetStartCube();
        return GetLastCube(pos, GetStartDirection(cubes[pos[0]][pos[1]]));
    }

    /// <summary>
    /// Returns the far end of the locked run that leaves home downward, and the way out of it.
    /// </summary>
    private int[] GetEndOfPath()
    {
        int[] pos = GetHomeCube();
        return GetLastCube(pos, "bottom");
    }

    private int[] GetLastCube(int[] pos, string direction)
    {
        // Walks from pos in direction while the next cell holds a locked road tile, leaving each
        // one by its other opening, and returns pos plus the index of direction once the next cell
        // is off the grid or not locked. Example: with home at (2,0), a locked top-bottom tile at
        // (2,1) and an unlocked cell at (2,2), the call with "bottom" steps into (2,1), recurses
        // with "bottom", stops at (2,2) and returns [2,1,2].
        int[] goingToPos = pos;
        int[][] newCubeDirections = new[] {  new int[] { 0, -1 },
                                             new int[] { 1, 0 },
                                             new int[] { 0, 1 },
                                             new int[] { -1, 0 } };
        for (int i = 0; i < directions.Length; i++)
        {
            if (directions[i].Equals(direction))
            {
                goingToPos = new int[] { goingToPos[0] + newCubeDirections[i][0], goingToPos[1] + newCubeDirections[i][1]};
                break;
            }
        }

        if (goingToPos[0] > -1 && goingToPos[0] < noOfColumns && goingToPos[1] > -1 && goingToPos[1] < noOfRows)
        {
            if (GetIndexInList(cubes[goingToPos[0]][goingToPos[1]].sprite, straightSpritesRed) != -1 || GetIndexInList(cubes[goingToPos[0]][goingToPos[1]].sprite, bendSpritesRed) != -1)
            {
                // The side entered from is the opposite of the travel direction, so the tile's
                // other opening is the way out.
                return GetLastCube(goingToPos, GetOtherDirection(cubes[goingToPos[0]][goingToPos[1]], GetOppositeDirection(direction)));
            }
        }

        int directionIndex = -1;
        for (int i = 0; i < directions.Length; i++)
        {
            if (directions[i].Equals(direction))
            {
                directionIndex = i;
                break;
            }
        }
        return new[] { pos[0], pos[1], directionIndex };
    }

    private int GetShortestPathLength(int[] startOfPath, int[] endOfPath)
    {
        // One random greedy attempt to join the two fixed ends using only the free tile pool; it
        // returns the number of steps, or -1 if it runs out of tiles, leaves the grid or has no
        // direction. The copy gives each attempt the full pool.
        freeCubes = new List<Image>(freeMovingCubes);
        int totalDirections = 0;
        bool reachedEnd = false;

        // The first cell to fill is the one the start run points into; null means it points off
        // the grid.
        int[] pos = GetNextPosInDirection(startOfPath, startOfPath[2]);

        if (pos != null)
        {
            // The target is the cell that the end of the fixed road leaves toward.
            int[] targetEnd = GetNextPosInDirection(endOfPath, endOfPath[2]);
            // The side through which the walk enters pos.
            string removeDir = GetOppositeDirection(directions[startOfPath[2]]);

            while (!reachedEnd)
            {
                if (freeCubes.Count == 0)
                {
                    return -1;
                }
                List<string> dirs = GetTargetDirections(pos, targetEnd, removeDir);

                if (dirs.Count == 0)
                {
                    return -1;
                }

                // A random pick among the moves toward the target, so repeated calls try different
                // routes.
                string nextDir = dirs[UnityEngine.Random.Range(0, dirs.Count)];
                Sprite neededSprite = GetSpriteForDirections(removeDir, nextDir);

                if (HaveSpriteInList(freeCubes, neededSprite))
                {
                    // Uses up one tile of the needed shape; tiles are told apart only by sprite,
                    // so any tile with that sprite serves.
                    freeCubes.Remove(HaveSpriteInList(freeCubes, neededSprite));
                    pos = GetNextPosInDirection(pos, new List<string>(directions).IndexOf(nextDir));

                    if (pos != null)
                    {
                        removeDir = GetOppositeDirection(nextDir);
                    }
                    else
                    {
                        return -1;
                    }
                }
                else
                {
                    return -1;
                }

                // The walk counts as finished only if a tile exists whose road turns from the
                // entry side into the end cell.
                if (pos[0] == targetEnd[0] && pos[1] == targetEnd[1] && HaveSpriteInList(freeCubes, GetSpriteForDirections(removeDir, GetOppositeDirection(directions[endOfPath[2]]))))
                {
                    reachedEnd = true;
                }

                // Counts one step for each tile placed, so a result of 3 means three cells were
                // filled before the target was reached.
                totalDirections++;
            }

            return totalDirections;
        }
        return -1;
    }

    private Image HaveSpriteInList(List<Image> list, Sprite neededSprite)
    {
        // Returns the first Image with the sprite, or null; its truthiness doubles as the "have"
        // test.
        foreach (Image i in list)
        {
            if (i.sprite == neededSprite)
                return i;
        }
        return null;
    }

    private List<string> GetTargetDirections(int[] currentCube, int[] targetEndCube, string removeDirection)
    {
        // Lists the moves that shrink the column or row distance to the target, minus the entry
        // side. Example: at (1,3) with the target at (3,1), entered from "left", diff (2,-2) gives
        // right and top. If none remain, as when already on the target, any side except the entry
        // is allowed.
        int[] diff = new int[] { targetEndCube[0] - currentCube[0], targetEndCube[1] - currentCube[1] };
        List<string> returnDirections = new List<string>();

        if (diff[0] != 0)
        {
            returnDirections.Add(diff[0] > 0 ? "right" : "left");
        }
        if (diff[1] != 0)
        {
            returnDirections.Add(diff[1] > 0 ? "bottom" : "top");
        }

        returnDirections.Remove(removeDirection);

        if (returnDirections.Count == 0)
        {
            returnDirections = new List<string>(directions);
            returnDirections.Remove(removeDirection);
        }

        return returnDirections;
    }

    private int[] GetNextPosInDirection(int[] pos, int directionIndex)
    {
        int[][] newCubeDirections = new[] { new int[] { 0, -1 },
                                            new int[] { 1, 0 },
                                            new int[] { 0, 1 },
                                            new int[] { -1, 0 } };

        // Steps one cell in directions order; null if that falls outside the grid.
        int[] outputPos = new int[] { pos[0] + newCubeDirections[directionIndex][0], pos[1] + newCubeDirections[directionIndex][1] };

        if (outputPos[0] > -1 && outputPos[0] < noOfColumns && outputPos[1] > -1 && outputPos[1] < noOfRows)
        {
            return outputPos;
        }
        return null;
    }

    private bool CanReachAllCubes()
    {
        // Flood-fills from a random movable cell through movable 4-neighbours, removing each
        // visited cell; returns true when none are left, so all slidable tiles and grass form one
        // connected region. The disabled gap is not counted as movable.
        List<int[]> movableSquares = new List<int[]>();

        for (int j = 0; j < noOfRows; j++)
        {
            for (int i = 0; i < noOfColumns; i++)
            {
                if (IsMovable(i,j))
                {
                    movableSquares.Add(new int[] { i, j });
                }
            }
        }

        int randomIndex = UnityEngine.Random.Range(0, movableSquares.Count);
        VisitSurroundingCubes(movableSquares[randomIndex][0], movableSquares[randomIndex][1], movableSquares);

        return (movableSquares.Count == 0);
    }

    private bool IsMovable(int i, int j)
    {
        // Movable means enabled and either grass or an unlocked straight or bend tile; home, start
        // and locked tiles stay put.
        return cubes[i][j].enabled && (
                GetIndexInList(cubes[i][j].sprite, straightSprites) != -1 || 
                GetIndexInList(cubes[i][j].sprite, bendSprites) != -1 || 
                cubes[i][j].sprite == grassSprite);
    }

    private void VisitSurroundingCubes(int i, int j, List<int[]> movableSquares)
    {
        // Depth-first recursion that enters only cells still in the list, so each cell is visited
        // once and the depth is bounded by the cell count.
        int index = GetMovableSquareIndex(i, j, movableSquares);
        if (index != -1)
        {
            movableSquares.RemoveAt(index);
        }

        int[][] newCubeDirections = new[] {  new int[] { 0, 1 },
                                             new int[] { 0, -1 },
                                             new int[] { 1, 0 },
                                             new int[] { -1, 0 } };

        for (int directionIndex = 0; directionIndex < newCubeDirections.Length; directionIndex++)
        {
            int newI = i + newCubeDirections[directionIndex][0];
            int newJ = j + newCubeDirections[directionIndex][1];
            if (newI > -1 && newJ > -1 && newI < noOfColumns && newJ < noOfRows)
            {
                if (GetMovableSquareIndex(newI, newJ, movableSquares) != -1)
                {
                    VisitSurroundingCubes(newI, newJ, movableSquares);
                }
            }
        }
    }

    private int GetMovableSquareIndex(int i, int j, List<int[]> movableSquares)
    {
        for (int index = 0; index < movableSquares.Count; index++)
        {
            if (movableSquares[index][0] == i && movableSquares[index][1] == j)
            {
                return index;
            }
        }
        return -1;
    }

    private bool CantShortcut()
    {
        AssignFreeMovingPathCubes();

        int[] startOfPath = GetStartOfPath();
        int[] endOfPath = GetEndOfPath();
        // Rejects a layout if any of 1000 random attempts joins the fixed ends in fewer steps than
        // half the free pool: with 13 free tiles the limit is 6, so a 5-step route rejects it.
        int requiredLength = (int)(freeMovingCubes.Count * 0.5f);

        for (int i = 0; i < 1000; i++)
        {
            int length = GetShortestPathLength(startOfPath, endOfPath);
            if (length != -1 && length < requiredLength)
            {
                return false;
            }
        }

        return true;
    }

    private bool IsNotSimilarAfterMixed()
    {
        int noOfCubes = noOfColumns * noOfRows;
        int matchingCubes = GetMatchingCubes(GetMixedPuzzle());
        // Accepts only if fewer than 60% of cells still match after mixing: for 5x4 (20 cells), 12
        // matches (60%) fails and 11 passes.
        return ((float)matchingCubes / noOfCubes) < 0.6f;
    }

    private int[] GetMissingPos(Sprite[][] puzzle)
    {
        // Row-major position of the first null cell, which is the gap.
        for (int j = 0; j < noOfRows; j++)
        {
            for (int i = 0; i < noOfColumns; i++)
            {
                if (puzzle[i][j] == null)
                {
                    return new int[] { i, j };
                }
            }
        }
        return null;
    }

    private Sprite[][] GetMixedPuzzle()
    {
        AssignSpriteArray();

        int[] missingPos = GetMissingPos(spriteArray);

        // Makes 1000 random slides of the gap within spriteArray, each moving a movable neighbour
        // into it; a step with no such neighbour leaves the gap where it is.
        for (int i = 0; i < 1000; i++)
        {
            int[] newMissingPos = GetValidCubeAroundPos(missingPos, spriteArray);
            if (newMissingPos != null)
            {
                spriteArray[missingPos[0]][missingPos[1]] = spriteArray[newMissingPos[0]][newMissingPos[1]];
                spriteArray[newMissingPos[0]][newMissingPos[1]] = null;
                missingPos = newMissingPos;
            }
        }

        return spriteArray;
    }

    private int[] GetValidCubeAroundPos(int[] missingPos, Sprite[][] puzzle)
    {
        List<int[]> validCubes = new List<int[]>();

        int[][] newCubeDirections = new[] {  new int[] { 0, 1 },
                                             new int[] { 0, -1 },
                                             new int[] { 1, 0 },
                                             new int[] { -1, 0 } };

        for (int directionIndex = 0; directionIndex < newCubeDirections.Length; directionIndex++)
        {
            int[] possibleCubePos = new int[] { missingPos[0] + newCubeDirections[directionIndex][0], missingPos[1] + newCubeDirections[directionIndex][1] };
            if (possibleCubePos[0] > -1 && possibleCubePos[0] < noOfColumns && possibleCubePos[1] > -1 && possibleCubePos[1] < noOfRows)
            {
                // Excludes locked tiles (the "Red" suffix), the sprite named "home" and names
                // starting with "start"; only the gap is null, so every neighbour checked here has
                // a name.
                if (!puzzle[possibleCubePos[0]][possibleCubePos[1]].name.EndsWith("Red") &&
                    !puzzle[possibleCubePos[0]][possibleCubePos[1]].name.Equals("home") &&
                    !puzzle[possibleCubePos[0]][possibleCubePos[1]].name.StartsWith("start"))
                {
                    validCubes.Add(possibleCubePos);
                }
            }
        }

        return (validCubes.Count > 0) ? validCubes[UnityEngine.Random.Range(0, validCubes.Count)] : null;
    }

    private int GetMatchingCubes(Sprite[][] puzzle)
    {
        int matchingCubes = 0;
        for (int j = 0; j < noOfRows; j++)
        {
            for (int i = 0; i < noOfColumns; i++)
            {
                // Compares sprite names with "Red" removed, so locked and unlocked versions of a
                // tile match; a null cell counts as grass, which matches the grass sprite left on
                // the live gap.
                if (cubes[i][j].sprite.name.Replace("Red", string.Empty).Equals(((puzzle[i][j] == null) ? grassSprite.name : puzzle[i][j].name).Replace("Red", string.Empty)))
                {
                    matchingCubes++;
                }
            }
        }

        return matchingCubes;
    }

    private bool NoCloseMatchingPuzzles()
    {
        int noOfCubes = noOfColumns * noOfRows;
        foreach (Sprite[][] puzzle in validPuzzles)
        {
            int matchingCubes = GetMatchingCubes(puzzle);

            // Rejects only above 60%, so a layout matching exactly 60% of an accepted puzzle
            // passes.
            if (((float)matchingCubes / noOfCubes) > 0.6f)
            {
                return false;
            }
        }

        return true;
    }

    private void LockCubes()
    {
        // Counts non-grass cells, home and start included: 12 such cells at 0.1 lock (int)1.2 = 1
        // tile.
        noOfLockedCubes = (int)(GetNumberOfPathCubes() * noOfLockedCubesPercent);

        for (int i = 0; i < noOfLockedCubes; i++)
        {
            Image cubeToBeLocked = null;
            while (!cubeToBeLocked)
            {
                cubeToBeLocked = cubes[UnityEngine.Random.Range(0, noOfColumns)][UnityEngine.Random.Range(0, noOfRows)];

                // Only unlocked straight and bend tiles qualify, so a cell already turned red is
                // never picked twice.
                if (!CubeIsStraightOrBend(cubeToBeLocked))
                {
                    cubeToBeLocked = null;
                }
            }

            // Swaps in the red sprite of the same shape, found by matching index.
            if (cubeToBeLocked.sprite == straightSprites[0])
            {
                cubeToBeLocked.sprite = straightSpritesRed[0];
            }
            else if (cubeToBeLocked.sprite == straightSprites[1])
            {
                cubeToBeLocked.sprite = straightSpritesRed[1];
            }
            else
            {
                cubeToBeLocked.sprite = bendSpritesRed[GetIndexInList(cubeToBeLocked.sprite, bendSprites)];
            }
        }
    }

    private bool CubeIsStraightOrBend(Image cube)
    {
        return GetIndexInList(cube.sprite, straightSprites) != -1 || GetIndexInList(cube.sprite, bendSprites) != -1;
    }

    private IEnumerator StartAgain(bool wait)
    {
        // Waits one frame when asked, then resets the grid to enabled grass everywhere and tries
        // again.
        if (wait)
        {
            yield return true;
        }
        ResetGrid();
        CreatePuzzle();
    }

    private void ResetGrid()
    {
        for (int j = 0; j < noOfRows; j++)
        {
            for (int i = 0; i < noOfColumns; i++)
            {
                cubes[i][j].enabled = true;
                cubes[i][j].sprite = grassSprite;
            }
        }
    }

    private void ClearGrid()
    {
        if (cubes == null)
        {
            return;
        }
        // Uses the current size fields, so they must still describe the grid being destroyed; the
        // cubes array itself stays until the next CreateGrid replaces it.
        for (int j = 0; j < noOfRows; j++)
        {
            for (int i = 0; i < noOfColumns; i++)
            {
                Destroy(cubes[i][j].gameObject);
            }
        }
    }

    private int GetNumberOfPathCubes()
    {
        // Counts every cell whose sprite is not grass, home and start included.
        int amount = 0;

        for (int j = 0; j < noOfRows; j++)
        {
            for (int i = 0; i < noOfColumns; i++)
            {
                if (cubes[i][j].sprite != grassSprite)
                {
                    amount++;
                }
            }
        }
        return amount;
    }

    private bool IsFreeCube(Image cube, string direction)
    {
        // A cell can take the road if it is enabled grass; home also counts, but only when moving
        // top into it, so the road must enter home from the cell directly below.
        return cube.enabled && (cube.sprite == grassSprite || (cube.sprite == homeSprite && direction.Equals("top")));
    }

    private Image GetNextCubeInDirection(Image cube, string direction)
    {
        // Returns the neighbour in direction if it is inside the grid and free for the road;
        // otherwise null.
        int[] cubePos = GetCubePos(cube);

        if (direction.Equals("top") && cubePos[1] != 0 && IsFreeCube(cubes[cubePos[0]][cubePos[1] - 1], direction))
        {
            return cubes[cubePos[0]][cubePos[1] - 1];
        }
        else if (direction.Equals("bottom") && cubePos[1] != noOfRows - 1 && IsFreeCube(cubes[cubePos[0]][cubePos[1] + 1], direction))
        {
            return cubes[cubePos[0]][cubePos[1] + 1];
        }
        else if (direction.Equals("left") && cubePos[0] != 0 && IsFreeCube(cubes[cubePos[0] - 1][cubePos[1]], direction))
        {
            return cubes[cubePos[0] - 1][cubePos[1]];
        }
        else if (direction.Equals("right") && cubePos[0] != noOfColumns - 1 && IsFreeCube(cubes[cubePos[0] + 1][cubePos[1]], direction))
        {
            return cubes[cubePos[0] + 1][cubePos[1]];
        }

        return null;
    }

    private string GetOtherDirection(Image cube, string dir)
    {
        return GetOtherDirection(cube.sprite, dir);
    }

    private string GetOtherDirection(Sprite sprite, string dir)
    {
        // Given one opening of a road tile, returns the other; locked sprites map like their
        // unlocked versions. If dir is neither opening, the first listed opening is returned.
        string[] dirs = null;

        if (sprite == straightSprites[1])
        {
            dirs = new string[] { "top", "bottom" };
        }
        if (sprite == straightSprites[0])
        {
            dirs = new string[] { "left", "right" };
        }
        if (sprite == bendSprites[0])
        {
            dirs = new string[] { "top", "right" };
        }
        if (sprite == bendSprites[1])
        {
            dirs = new string[] { "bottom", "right" };
        }
        if (sprite == bendSprites[2])
        {
            dirs = new string[] { "bottom", "left" };
        }
        if (sprite == bendSprites[3])
        {
            dirs = new string[] { "top", "left" };
        }
        if (sprite == straightSpritesRed[1])
        {
            dirs = new string[] { "top", "bottom" };
        }
        if (sprite == straightSpritesRed[0])
        {
            dirs = new string[] { "left", "right" };
        }
        if (sprite == bendSpritesRed[0])
        {
            dirs = new string[] { "top", "right" };
        }
        if (sprite == bendSpritesRed[1])
        {
            dirs = new string[] { "bottom", "right" };
        }
        if (sprite == bendSpritesRed[2])
        {
            dirs = new string[] { "bottom", "left" };
        }
        if (sprite == bendSpritesRed[3])
        {
            dirs = new string[] { "top", "left" };
        }

        return dirs[0].Equals(dir) ? dirs[1] : dirs[0];
    }

    private bool DrawPath(Image currentCube, Image previousCube)
    {
        // Grows the road one cell per call until it enters home (true) or gets stuck (false),
        // writing each placed sprite onto the grid; the start cube leaves by its start direction.
        Image nextCube = null;

        if (previousCube == null) //If start cube
        {
            nextCube = GetNextCubeInDirection(currentCube, GetStartDirection(currentCube));
        }
        else
        {
            // GetDirection gives the travel from previous to current; its opposite is the side of
            // current facing previous, and the tile's other opening is the way on.
            string currentSpriteDirection = GetOtherDirection(currentCube, GetOppositeDirection(GetDirection(previousCube, currentCube)));
            nextCube = GetNextCubeInDirection(currentCube, currentSpriteDirection);
        }

        if (nextCube)
        {
            if (nextCube.sprite == homeSprite)
            {
                return true;
            }

            // Example: moving right into a cell gives inDir "left"; if outDir "top" is chosen, the
            // cell gets bendSprites[3], the top-left bend.
            string inDir = GetOppositeDirection(GetDirection(currentCube, nextCube));
            string outDir = GetValidOutDirection(inDir, nextCube);

            // A cell with no free neighbour besides its entry is a dead end; the sprites already
            // placed stay until ResetGrid.
            if (outDir.Equals("none"))
            {
                return false;
            }

            nextCube.sprite = GetSpriteForDirections(inDir, outDir);

            return DrawPath(nextCube, currentCube);
        }
        return false;
    }

    private string GetValidOutDirection(string inDir, Image cube)
    {
        // Picks at random among the sides other than the entry whose neighbour is free; returns
        // the marker "none" if there is none.
        List<string> validDir = new List<string>();

        for (int i = 0; i < directions.Length; i++)
        {
            if (!directions[i].Equals(inDir) && GetNextCubeInDirection(cube, directions[i]) != null)
            {
                validDir.Add(directions[i]);
            }
        }

        if (validDir.Count > 0)
        {
            return validDir[UnityEngine.Random.Range(0, validDir.Count)];
        }
        else
        {
            return "none";
        }
    }

    private Sprite GetSpriteForDirections(string dir1, string dir2)
    {
        // Maps an unordered pair of openings to the unlocked road sprite; a pair matching no
        // shape, such as the same side twice, gives null.
        if (DirectionsMatchStrings(dir1, dir2, "top", "bottom"))
        {
            return straightSprites[1];
        }
        else if (DirectionsMatchStrings(dir1, dir2, "left", "right"))
        {
            return straightSprites[0];
        }
        else if (DirectionsMatchStrings(dir1, dir2, "top", "right"))
        {
            return bendSprites[0];
        }
        else if (DirectionsMatchStrings(dir1, dir2, "bottom", "right"))
        {
            return bendSprites[1];
        }
        else if (DirectionsMatchStrings(dir1, dir2, "bottom", "left"))
        {
            return bendSprites[2];
        }
        else if (DirectionsMatchStrings(dir1, dir2, "top", "left"))
        {
            return bendSprites[3];
        }

        return null;
    }

    private bool DirectionsMatchStrings(string dir1, string dir2, string str1, string str2)
    {
        return (dir1.Equals(str1) && dir2.Equals(str2)) || (dir1.Equals(str2) && dir2.Equals(str1));
    }

    private string GetOppositeDirection(string dir)
    {
        // Returns the opposite side, or an empty string for any other input.
        string[][] oppositeDirs = new string[][]   { new string[] { "right", "left" },
                                                    new string[] { "left", "right" },
                                                    new string[] { "bottom", "top" },
                                                    new string[] { "top", "bottom" } };
        foreach (string[] strings in oppositeDirs)
        {
            if (strings[0].Equals(dir))
            {
                return strings[1];
            }
        }
        return string.Empty;
    }

    private string GetDirection(Image from, Image to)
    {
        // The direction of travel between two cells, checking columns first; empty if neither
        // column nor row differs by one.
        int[] fromPos = GetCubePos(from);
        int[] toPos = GetCubePos(to);

        if (toPos[0] == fromPos[0] + 1)
        {
            return "right";
        }
        else if (toPos[0] == fromPos[0] - 1)
        {
            return "left";
        }
        else if (toPos[1] == fromPos[1] + 1)
        {
            return "bottom";
        }
        else if (toPos[1] == fromPos[1] - 1)
        {
            return "top";
        }

        return string.Empty;
    }

    private Image GetRandomCubeNotInList(List<Image> list)
    {
        // Draws random cells until one not in list comes up, so at least one cell must be outside
        // the list.
        Image newPathBegin = null;

        while (!newPathBegin)
        {
            newPathBegin = cubes[UnityEngine.Random.Range(0, noOfColumns)][UnityEngine.Random.Range(0, noOfRows)];
            if (list.Contains(newPathBegin))
            {
                newPathBegin = null;
            }
        }

        return newPathBegin;
    }

    private int GetIndexInList(Sprite sprite, Sprite[] list)
    {
        // Index of the sprite by reference, or -1.
        for (int i = 0; i < list.Length; i++)
        {
            if (list[i] == sprite)
            {
                return i;
            }
        }
        return -1;
    }

    private string GetString(Sprite[][] puzzle)
    {
        // Serialises by drawing the puzzle onto the live cells and reading them back, which
        // changes what cubes shows. Fields joined by "-": home column + 1, start "column,row",
        // start direction, tile list, gap "column,row". Home at column 2, start at (1,3) facing
        // top and the gap at (4,2) give "3-1,3-top-<tiles>-4,2".
        for (int j = 0; j < noOfRows; j++)
        {
            for (int i = 0; i < noOfColumns; i++)
            {
                if (puzzle[i][j] == null)
                {
                    cubes[i][j].sprite = grassSprite;
                    cubes[i][j].enabled = false;
                }
                else
                {
                    cubes[i][j].sprite = puzzle[i][j];
                    cubes[i][j].enabled = true;
                }
            }
        }

        // The home column is stored one-based; PopulatePuzzle subtracts 1.
        string puzzleString = (GetCubeWithSprite(homeSprite)[0] + 1) + "-";
        int[] startCube = GetStartCube();
        puzzleString += startCube[0] + "," + startCube[1] + "-";
        puzzleString += GetStartDirection(cubes[startCube[0]][startCube[1]]) + "-";
        puzzleString += GetTilesString() + "-";

        int[] missingCube = GetMissingCube();
        puzzleString += missingCube[0] + "," + missingCube[1];

        return puzzleString;
    }

    private Sprite[][] PopulatePuzzle(Sprite[][] puzzle, string s)
    {
        // Parses a line written by GetString into puzzle, which must already be sized
        // [column][row]; home always goes on row 0.
        string[] cubeArray = s.Split(new[] { "-" }, StringSplitOptions.None);
        puzzle[int.Parse(cubeArray[0]) - 1][0] = homeSprite;

        int[] startCube = new int[] { int.Parse(Split(cubeArray[1], ",")[0]), int.Parse(Split(cubeArray[1], ",")[1]) };
        // The start sprite is chosen by the index of the stored direction in directions.
        puzzle[startCube[0]][startCube[1]] = startSprites[new List<string>(directions).IndexOf(cubeArray[2])];

        string[] otherCubes = Split(cubeArray[3], ",");
        // Tiles come in groups of four comma-separated fields: column, row, unlocked sprite name
        // and locked flag.
        for (int i = 0; i < otherCubes.Length; i += 4)
        {
            puzzle[int.Parse(otherCubes[i])][int.Parse(otherCubes[i + 1])] = GetSpriteWithName(otherCubes[i + 2], bool.Parse(otherCubes[i + 3]));
        }

        int[] missingCube = new int[] { int.Parse(Split(cubeArray[4], ",")[0]), int.Parse(Split(cubeArray[4], ",")[1]) };
        puzzle[missingCube[0]][missingCube[1]] = null;

        return puzzle;
    }

    private Sprite GetSpriteWithName(string n, bool locked)
    {
        // Searches straight sprites, then bend sprites, from the red lists when locked; the stored
        // name has "Red" removed, and a red name still starts with it.
        Sprite[] firstList = locked ? straightSpritesRed : straightSprites;
        foreach (Sprite sprite in firstList)
        {
            if (sprite.name.StartsWith(n))
            {
                return sprite;
            }
        }

        firstList = locked ? bendSpritesRed : bendSprites;

        foreach (Sprite sprite in firstList)
        {
            if (sprite.name.StartsWith(n))
            {
                return sprite;
            }
        }

        return null;
    }

    private string[] Split(string str, string split)
    {
        return str.Split(new[] { split }, StringSplitOptions.None);
    }

    private string GetStartDirection(Image startCube)
    {
        // The start direction is the entry of directions at the start sprite's index.
        return directions[GetIndexInList(startCube.sprite, startSprites)];
    }

    private string GetTilesString()
    {
        // Lists each non-grass, non-home, non-start cell as "column,row,name,locked". The name
        // loses its last three characters when it ends in "Red", locked is written "true" or
        // "false", and the trailing comma is dropped. The gap is skipped because GetString leaves
        // it grass.
        string tiles = string.Empty;
        for (int j = 0; j < noOfRows; j++)
        {
            for (int i = 0; i < noOfColumns; i++)
            {
                if (cubes[i][j].sprite != grassSprite && cubes[i][j].sprite != homeSprite && GetIndexInList(cubes[i][j].sprite, startSprites) == -1)
                {
                    tiles += i + "," + j + "," + (cubes[i][j].sprite.name.EndsWith("Red") ? cubes[i][j].sprite.name.Substring(0, cubes[i][j].sprite.name.Length - 3) : cubes[i][j].sprite.name) + "," + cubes[i][j].sprite.name.EndsWith("Red").ToString().ToLower() + ",";
                }
            }
        }

        return tiles.Substring(0, tiles.Length - 1);
    }

    private int[] GetMissingCube()
    {
        // Row-major position of the first disabled cell, which is the gap.
        for (int j = 0; j < noOfRows; j++)
        {
            for (int i = 0; i < noOfColumns; i++)
            {
                if (!cubes[i][j].enabled)
                {
                    return new int[] { i, j };
                }
            }
        }
        return null;
    }

    private int[] GetStartCube()
    {
        // Row-major position of the first cell with a start sprite.
        for (int j = 0; j < noOfRows; j++)
        {
            for (int i = 0; i < noOfColumns; i++)
            {
                if (GetIndexInList(cubes[i][j].sprite, startSprites) > -1)
                {
                    return new int[] { i, j };
                }
            }
        }

        return null;
    }

    private int[] GetHomeCube()
    {
        // Scans only row 0, where CreatePuzzle puts home.
        for (int i = 0; i < noOfColumns; i++)
        {
            if (cubes[i][0].sprite == homeSprite)
            {
                return new int[] { i, 0 };
            }
        }
        return null;
    }

    private int[] GetCubePos(Image cube)
    {
        // Linear search for the cell's grid position; null if it is not in cubes.
        for (int j = 0; j < noOfRows; j++)
        {
            for (int i = 0; i < noOfColumns; i++)
            {
                if (cubes[i][j] == cube)
                {
                    return new int[] { i, j };
                }
            }
        }

        return null;
    }

    private int[] GetCubeWithSprite(Sprite sprite)
    {
        // Row-major position of the first cell showing the sprite, or null.
        for (int j = 0; j < noOfRows; j++)
        {
            for (int i = 0; i < noOfColumns; i++)
            {
                if (cubes[i][j].sprite == sprite)
                {
                    return new int[] { i, j };
                }
            }
        }

        return null;
    }
}
