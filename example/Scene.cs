using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Does what Unity and the scene would do: builds the scenes with the values the Inspector would
/// hold, and feeds the mouse.
/// </summary>
public static class Scene
{
    /// <summary>
    /// The level tool's scene: blank placeholder sprites, a tile prefab, the canvas, both buttons
    /// and the label. StreamingAssets is made, as a Unity project has it.
    /// </summary>
    public static MapCreationTool BuildGenerator()
    {
        Engine.Clear();
        Directory.CreateDirectory(Application.streamingAssetsPath);

        MapCreationTool tool = new GameObject("MapCreationTool").AddComponent<MapCreationTool>();
        tool.homeSprite = MakeSprite("home");
        tool.grassSprite = MakeSprite("grass");
        // In the order of the tool's directions: top, right, bottom, left.
        tool.startSprites = MakeSprites("startTop", "startRight", "startBottom", "startLeft");
        tool.straightSprites = MakeSprites("straightLeftRight", "straightTopBottom");
        tool.bendSprites = MakeSprites("bendTopRight", "bendBottomRight", "bendBottomLeft", "bendTopLeft");
        tool.straightSpritesRed = MakeSprites("straightLeftRightRed", "straightTopBottomRed");
        tool.bendSpritesRed = MakeSprites("bendTopRightRed", "bendBottomRightRed", "bendBottomLeftRed", "bendTopLeftRed");

        GameObject buttonPrefab = new GameObject("Tile");
        buttonPrefab.AddComponent<RectTransform>();
        buttonPrefab.AddComponent<Image>().sprite = tool.grassSprite;
        buttonPrefab.SetActive(false);
        tool.buttonPrefab = buttonPrefab;

        tool.canvas = new GameObject("Canvas").transform;
        tool.startButton = new GameObject("Start");
        tool.showButton = new GameObject("Show");
        GameObject showText = new GameObject("Text");
        showText.AddComponent<Text>().text = "Show";
        showText.transform.parent = tool.showButton.transform;
        tool.label = new GameObject("Label").AddComponent<Text>();
        tool.label.text = string.Empty;
        return tool;
    }

    /// <summary>
    /// The canvas as the screen shows it, a line a row: each tile's sprite name, the disabled tile
    /// as the gap.
    /// </summary>
    public static List<string> GridRows(Transform canvas)
    {
        List<string> rows = new List<string>();
        float rowY = float.NaN;
        for (int i = 0; i < canvas.childCount; i++)
        {
            Image tile = canvas.GetChild(i).GetComponent<Image>();
            float y = tile.GetComponent<RectTransform>().anchoredPosition.y;
            if (y != rowY)
            {
                rows.Add(string.Empty);
                rowY = y;
            }
            rows[rows.Count - 1] += (tile.enabled ? tile.sprite.name : "gap").PadRight(21);
        }
        return rows.ConvertAll(row => row.TrimEnd());
    }

    /// <summary>
    /// The board's scene: a camera looking down, a Game, and eight cubes on the cells x 1..3, z 1..3
    /// around the gap at (2, 2). Cubes are named A to H, row by row from the top.
    /// </summary>
    public static List<Cube> BuildBoard()
    {
        Engine.Clear();
        new GameObject("Main Camera").AddComponent<Camera>().transform.position = new Vector3(0, 10, 0);

        Game game = new GameObject("Game").AddComponent<Game>();
        game.gapPosition = new Vector3(2, 0, 2);

        List<Cube> cubes = new List<Cube>();
        for (int z = 3; z >= 1; z--)
        {
            for (int x = 1; x <= 3; x++)
            {
                if (x == 2 && z == 2)
                {
                    continue;
                }
                Cube cube = new GameObject(((char)('A' + cubes.Count)).ToString()).AddComponent<Cube>();
                cube.transform.position = new Vector3(x, 0, z);
                cube.game = game;
                // The Default layer, where the ground plane lies.
                cube.posMask = 1;
                cubes.Add(cube);
            }
        }
        return cubes;
    }

    /// <summary>
    /// Presses the mouse at from on the cube under it (none when no cube is there), moves it to to
    /// in five steps with a frame after each, releases it, and runs a second of frames, by which
    /// the cubes have settled.
    /// </summary>
    public static void Drag(List<Cube> cubes, Vector2 from, Vector2 to)
    {
        Input.mousePosition = from;
        RaycastHit hit;
        Physics.Raycast(Camera.main.ScreenPointToRay(from), out hit, 100, 1);
        Cube pressed = cubes.Find(cube => System.Math.Abs(cube.transform.position.x - hit.point.x) <= 0.5f &&
                                          System.Math.Abs(cube.transform.position.z - hit.point.z) <= 0.5f);
        if (pressed)
        {
            pressed.gameObject.SendMessage("OnMouseDown");
        }
        Engine.Frame();

        for (int step = 1; step <= 5; step++)
        {
            Input.mousePosition = new Vector2(from.x + (to.x - from.x) * step / 5, from.y + (to.y - from.y) * step / 5);
            Engine.Frame();
        }

        if (pressed)
        {
            pressed.gameObject.SendMessage("OnMouseUp");
        }
        for (int frame = 0; frame < 60; frame++)
        {
            Engine.Frame();
        }
    }

    private static Sprite MakeSprite(string name)
    {
        Sprite sprite = new Sprite();
        sprite.name = name;
        return sprite;
    }

    private static Sprite[] MakeSprites(params string[] names)
    {
        return System.Array.ConvertAll(names, MakeSprite);
    }
}
