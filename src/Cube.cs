/*
 * Lets the player drag this object one grid step in one of four directions. On press, it asks the
 * game which directions are open. While the press is held, each frame raycasts the pointer onto
 * the board and slides the target along a single axis. Once the target is more than half a unit
 * from the grid position, SnapIntoPlace commits a one-unit step and reports it to the game. Update
 * always eases the transform toward lerpPos, so every movement goes through that field.
 */
using UnityEngine;

public class Cube : MonoBehaviour {

    public LayerMask posMask;
    public bool top;
    public bool bottom;
    public bool left;
    public bool right;
    private Vector2 firstPressPos;
    private Vector2 secondPressPos;
    private Vector2 currentSwipe;
    /// <summary>
    /// Serves two roles: the snap distance in world units, and the limit on the off-axis part of
    /// the normalized swipe. A swipe of (0.4, 0.9) normalizes to about (0.41, 0.91), so it counts
    /// as vertical.
    /// </summary>
    private float scaledDistance = 0.5f;
    private bool mouseDown;
    public Game game;
    private bool canMoveLeft;
    private bool canMoveRight;
    private bool canMoveTop;
    private bool canMoveBottom;
    private Camera cam;
    private float offsetVertical;
    private float offsetHorizontal;
    private Vector3 lerpPos;
    private float startX;
    private float startZ;
    private bool snapped;
    private Vector3 accuratePos;
    private Vector3 lastHitPoint;
    private bool lockedVertical;
    private bool lockedHorizontal;
    private bool setToBegan;

    // Use this for initialization
    void Start () {
        lerpPos = transform.position;
        cam = Camera.main;
    }

    private void OnMouseDown()
    {


        // The array is read as index 0 left, 1 right, 2 top, 3 bottom.
        bool[] canMove = game.CanMove(transform);

        canMoveLeft = canMove[0];
        canMoveRight = canMove[1];
        canMoveTop = canMove[2];
        canMoveBottom = canMove[3];

        mouseDown = true;
        // Clearing this makes the next editor Swipe build a Began phase, which records the press
        // point, offsets and grid start.
        setToBegan = false;
        snapped = false;
        lockedVertical = false;
        lockedHorizontal = false;
    }

    private void OnMouseUp()
    {
        mouseDown = false;

        // With no snap, the target returns to the grid position captured at Began, so the piece
        // eases back.
        if (!snapped)
            lerpPos = accuratePos;
    }


    // Update is called once per frame
    void Update () {
        if (mouseDown)
        {
            
            Swipe();
        }

        // Each frame covers a fraction deltaTime*20 of the remaining gap, about a third at 60 fps,
        // which gives an ease-out.
        transform.position = Vector3.Lerp(transform.position, lerpPos, Time.deltaTime * 20);
    }

    private void SnapIntoPlace(string direction)
    {

        // Ending mouseDown stops further Swipe calls until a new press, and snapped keeps
        // OnMouseUp from overwriting the snapped target.
        snapped = true;
        mouseDown = false;
        lerpPos = accuratePos;

        // Top and bottom step along world z, and left and right along x, one unit from the grid
        // position.
        if (direction.Equals("top"))
        {
            lerpPos += new Vector3(0,0,1);
        }

        if (direction.Equals("bottom"))
        {
            lerpPos -= new Vector3(0, 0, 1);
        }

        if (direction.Equals("left"))
        {
            lerpPos -= new Vector3(1, 0, 0);
        }

        if (direction.Equals("right"))
        {
            lerpPos += new Vector3(1, 0, 0);
        }

        // The game receives the same direction literal that chose the step.
        game.MoveToNewPosition(transform, direction);
    }

    private void Swipe()
    {
        if (Application.isEditor || Input.touches.Length > 0)
        {

            Touch t;

            if (Application.isEditor)
            {
                // The mouse is turned into a fake touch: the first call after a press is Began,
                // and later calls are Moved.
                t = new Touch();
                t.phase = setToBegan ? TouchPhase.Moved : TouchPhase.Began;
                setToBegan = true;
                t.position = Input.mousePosition;
            }
            else
            {
                t = Input.GetTouch(0);
            }

            if (t.phase == TouchPhase.Began)
            {
                firstPressPos = t.position;

                Vector3 pos = GetPosition(firstPressPos);
                pos = new Vector3(pos.x,0, pos.z);

                // These offsets keep the grab point under the pointer, so the piece doesn't jump
                // to centre itself on the hit point.
                offsetVertical = transform.position.z - pos.z;
                offsetHorizontal = transform.position.x - pos.x;

                accuratePos = game.GetAccuratePosition(transform);
                startX = accuratePos.x;
                startZ = accuratePos.z;
            }
            if (t.phase == TouchPhase.Moved)
            {
                secondPressPos = t.position;

                currentSwipe = new Vector2(secondPressPos.x - firstPressPos.x, secondPressPos.y - firstPressPos.y);

                currentSwipe.Normalize();

                // Once a horizontal drag passes its start, vertical moves are blocked for the rest
                // of the press, and lockedVertical does the same the other way.
                if (!lockedHorizontal)
                {
                    if (currentSwipe.y > 0 && currentSwipe.x > -scaledDistance && currentSwipe.x < scaledDistance && canMoveTop)
                    {
                        Vector3 pos = GetPosition(secondPressPos);

                        // Example: startZ 2, offsetVertical 0.3, pointer hit at z 2.5 gives 2.8 >
                        // 2, so the target z is 2.8. The distance of 0.8 exceeds 0.5, so the piece
                        // snaps top.
                        bool pastStart = ((pos.z + offsetVertical) > startZ);
                        // When not past start, the target is pinned to startZ with no offset, so
                        // the piece can't slide backward.
                        pos = new Vector3(transform.position.x, 0, pastStart ? pos.z : startZ);

                        lerpPos = pos + new Vector3(0, 0, pastStart ? offsetVertical : 0);

                        lockedVertical = pastStart;

                        if (Vector3.Distance(accuratePos, lerpPos) > scaledDistance)
                        {
                            SnapIntoPlace("top");
                            return;
                        }
                    }

                    if (currentSwipe.y < 0 && currentSwipe.x > -scaledDistance && currentSwipe.x < scaledDistance && canMoveBottom)
                    {

                        Vector3 pos = GetPosition(secondPressPos);

                        // This mirrors the top case, with the comparison flipped for decreasing z.
                        bool pastStart = ((pos.z + offsetVertical) < startZ);
                        pos = new Vector3(transform.position.x, 0, pastStart ? pos.z : startZ);

                        lerpPos = pos + new Vector3(0, 0, pastStart ? offsetVertical : 0);

                        lockedVertical = pastStart;

                        if (Vector3.Distance(accuratePos, lerpPos) > scaledDistance)
                        {
                            SnapIntoPlace("bottom");
                            return;
                        }
                    }

                }

                if (!lockedVertical)
                {
                    if (currentSwipe.x < 0 && currentSwipe.y > -scaledDistance && currentSwipe.y < scaledDistance && canMoveLeft)
                    {

                        Vector3 pos = GetPosition(secondPressPos);

                        // The horizontal cases mirror the vertical ones on x, using
                        // offsetHorizontal and startX.
                        bool pastStart = ((pos.x + offsetHorizontal) < startX);
                        pos = new Vector3(pastStart ? pos.x : startX, 0, transform.position.z);

                        lerpPos = pos + new Vector3(pastStart ? offsetHorizontal : 0, 0, 0);

                        lockedHorizontal = pastStart;


                        if (Vector3.Distance(accuratePos, lerpPos) > scaledDistance)
                        {
                            SnapIntoPlace("left");
                            return;
                        }

                    }

                    if (currentSwipe.x > 0 && currentSwipe.y > -scaledDistance && currentSwipe.y < scaledDistance && canMoveRight)
                    {

                        Vector3 pos = GetPosition(secondPressPos);

                        bool pastStart = ((pos.x + offsetHorizontal) > startX);
                        pos = new Vector3(pastStart ? pos.x : startX, 0, transform.position.z);

                        lerpPos = pos + new Vector3(pastStart ? offsetHorizontal : 0, 0, 0);

                        lockedHorizontal = pastStart;

                        if (Vector3.Distance(accuratePos, lerpPos) > scaledDistance)
                        {
                            SnapIntoPlace("right");
                            return;
                        }

                    }
                }



                
            }
        }
    }

    private Vector3 GetPosition(Vector2 pos)
    {
        RaycastHit hit;
        // The ray runs from the camera through the screen point and is cast up to 100 units.
        Ray ray = cam.ScreenPointToRay(pos);
        
        // Only colliders in posMask count; a miss returns the last point hit, so the cube holds
        // while the finger is off the board.
        if (Physics.Raycast(ray, out hit, 100.0f, posMask))
        {
            lastHitPoint = hit.point;
            return hit.point;
        }

        return lastHitPoint;
    }



}
