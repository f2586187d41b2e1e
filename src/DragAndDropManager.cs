/*
 * Lets the player drag word objects with the mouse and keeps a list of rows, each pairing a left
 * word with the right word placed beside it. WordClicked starts a drag: it takes the word out of
 * its row and stores it in currentObject. Update then moves that word by the mouse delta each
 * frame, and on button release it handles the drop according to GameManager.screenMode. In contest
 * mode, a drop near a left word connects the pair, and any word already there is pushed into the
 * first empty row. In dictionary mode, a drop on a rect shows the word's number. ShowResult later
 * colours connected rows by whether their numbers match.
 */
using UnityEngine;
using System.Collections.Generic;

public class DragAndDropManager : MonoBehaviour
{
    /// <summary>
    /// One row of the board: a left word, the right word currently beside it (null while the slot
    /// is vacant), and the slot position that the row's right word rests at.
    /// </summary>
    [System.Serializable]
    public class RowInfo
    {
        public DragAndDropPrefs leftHandSide;
        public DragAndDropPrefs rightHandSide;
        /// <summary>
        /// True only after a right word was dropped onto this row's left word; a word parked in the
        /// slot after a miss or a displacement leaves it false.
        /// </summary>
        public bool isConnected;
        /// <summary>
        /// Resting slot for the row's right word; AddRowInfo fixes its x at 1.5 and copies y and z
        /// from the right word.
        /// </summary>
        public Vector3 rightHandSidePos;

        public RowInfo(DragAndDropPrefs _left, DragAndDropPrefs _right, Vector3 _rightHandSidePos)
        {
            leftHandSide = _left;
            rightHandSide = _right;
            isConnected = false;
            rightHandSidePos = _rightHandSidePos;
        }
    }

    public AnimationCurve backToInitEasing;
    public AnimationCurve connectEasing;

    /// <summary>
    /// Indices as used below: 0 idle, 1 connected or being dragged, 2 matching pair, 3 mismatching
    /// pair, so each array needs at least four sprites.
    /// </summary>
    public Sprite[] leftSprites;
    public Sprite[] rightSprites;

    public List<RowInfo> rowInfos;

    /// <summary>
    /// Word being dragged, or null when no drag is active; Update does nothing while it is null.
    /// </summary>
    private DragAndDropPrefs currentObject;

    private Vector2 campoint;
    private Vector2 prePos;
    private Vector2 deltaPos;
    /// <summary>
    /// Half the dragged word's BoxCollider2D size, set in WordClicked and used to build the drop
    /// query area around the word.
    /// </summary>
    private Vector2 boxSize;

    /// <summary>
    /// Holds five results, so OverlapAreaNonAlloc reports at most five colliders and ignores any
    /// others.
    /// </summary>
    private Collider2D[] bufferredColls;

    private GameManager gm;

    /// <summary>
    /// Set by a successful tutorial drop so that WordClicked ignores further clicks; ShowResult
    /// clears it.
    /// </summary>
    private bool tutorialDragCompleted;

    private void Start()
    {
        // GameManager must be on this same GameObject, which words find through Camera.main.
        gm = GetComponent<GameManager>();
        bufferredColls = new Collider2D[5];

        tutorialDragCompleted = false;
    }

    public void Init()
    {
        // Replaces the row list with an empty one, discarding any rows already added; AddRowInfo
        // appends to this list.
        rowInfos = new List<RowInfo>();
    }

    public GameManager GetGm()
    {
        return gm;
    }

    public void AddRowInfo(Transform _left, Transform _right)
    {
        // Example: a right word at (-2, 0.8, 0) gets the slot (1.5, 0.8, 0).
        RowInfo rowInfo = new RowInfo(_left.GetComponent<DragAndDropPrefs>(),
                                        _right.GetComponent<DragAndDropPrefs>(), 
                                            new Vector3(1.5f, _right.position.y, _right.position.z));
        rowInfos.Add(rowInfo);
    }

    private void Update()
    {
        if (currentObject != null)
        {
            // Assigning to a Vector2 drops the z of the world point, so movement stays in the x/y
            // plane.
            campoint = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            deltaPos = campoint - prePos;

            // Moving by the delta instead of snapping to the cursor keeps the offset at which the
            // word was grabbed.
            currentObject.transform.position += new Vector3(deltaPos.x, deltaPos.y, 0);

            prePos = campoint;

            if (Input.GetMouseButtonUp(0))
            {
                if(gm.screenMode == ScreenMode.CONTEST)
                {
                    // Corners are top-left and bottom-right of a box the size of the dragged
                    // word's collider, centred on its current position.
                    int found = Physics2D.OverlapAreaNonAlloc(new Vector2(currentObject.transform.position.x - boxSize.x, currentObject.transform.position.y + boxSize.y),
                                                        new Vector2(currentObject.transform.position.x + boxSize.x, currentObject.transform.position.y - boxSize.y),
                                                    bufferredColls);

                    Collider2D col = null;
                    // Picks the nearest left word within 100 units; because of <=, a later
                    // collider at an equal distance replaces an earlier one.
                    float dist = 100;
                    for (int i = 0; i < found; i++)
                    {
                        if (bufferredColls[i] != null)
                        {
                            if (bufferredColls[i].name.Contains("Word Left"))
                            {
                                if (Vector3.Distance(currentObject.transform.position, bufferredColls[i].transform.position) <= dist)
                                {
                                    col = bufferredColls[i];
                                    dist = Vector3.Distance(currentObject.transform.position, bufferredColls[i].transform.position);
                                }
                            }
                        }    
                    }

                    // A hit on a left word hides tutorial hint 1 and schedules ActivateTutorial3
                    // one second later.
                    if (col != null && col.name.Contains("Word Left"))
                    {
                        if (gm.tutorial)
                        {
                            gm.tutorials[1].gameObject.SetActive(false);
                            tutorialDragCompleted = true;
                            gm.Invoke("ActivateTutorial3", 1);
                        }

                        DragAndDropPrefs ddPref = col.GetComponent<DragAndDropPrefs>();
                        // Finds the row that owns the target left word; the break after handling
                        // means only the first such row is used.
                        for (int i = 0; i < rowInfos.Count; i++)
                        {
                            if (rowInfos[i].leftHandSide == ddPref)
                            {
                                // Vacant slot: the dragged word connects, the right word slides to
                                // x 1.1 and the left word to x -1.1, both at the row's y.
                                if (rowInfos[i].rightHandSide == null)
                                {
                                    rowInfos[i].rightHandSide = currentObject;
                                    rowInfos[i].isConnected = true;

                                    rowInfos[i].leftHandSide.SetSprite(leftSprites[1]);
                                    rowInfos[i].rightHandSide.SetSprite(rightSprites[1]);

                                    rowInfos[i].rightHandSide.MoveToConnectPos(rowInfos[i].rightHandSidePos, 1, true);
                                    rowInfos[i].leftHandSide.MoveToConnectPos(rowInfos[i].rightHandSidePos, -1);
                                }
                                else
                                {
                                    // The target already has a partner: that word moves to the
                                    // first vacant row. WordClicked emptied the dragged word's own
                                    // row, so at least one row is vacant if the word came from a
                                    // row.
                                    for (int j = 0; j < rowInfos.Count; j++)
                                    {
                                        if(rowInfos[j].rightHandSide == null)
                                        {
                                            rowInfos[j].rightHandSide = rowInfos[i].rightHandSide;
                                            rowInfos[j].isConnected = false;

                                            rowInfos[j].leftHandSide.SetSprite(leftSprites[0]);
                                            rowInfos[j].rightHandSide.SetSprite(rightSprites[0]);

                                            // The displaced word takes the vacant row's slot as
                                            // its new home and eases back there; that row's left
                                            // word also returns with the idle sprite.
                                            rowInfos[j].rightHandSide.SetInitPos(rowInfos[j].rightHandSidePos);
                                            rowInfos[j].rightHandSide.BackToInitPos(false);
                                            rowInfos[j].leftHandSide.BackToInitPos(false);

                                            break;
                                        }
                                    }

                                    rowInfos[i].rightHandSide = currentObject;
                                    rowInfos[i].isConnected = true;

                                    rowInfos[i].leftHandSide.SetSprite(leftSprites[1]);
                                    rowInfos[i].rightHandSide.SetSprite(rightSprites[1]);

                                    rowInfos[i].rightHandSide.MoveToConnectPos(rowInfos[i].rightHandSidePos, 1, true);
                                    rowInfos[i].leftHandSide.MoveToConnectPos(rowInfos[i].rightHandSidePos, -1);
                                }
                                break;
                            }
                        }
                    }
                    else
                    {
                        if (gm.tutorial)
                        {
                            gm.tutorials[1].gameObject.SetActive(true);
                        }

                        // Missed every left word: the dragged word takes the first vacant row as
                        // its home, and that row's left word returns to its start and goes idle.
                        for (int i = 0; i < rowInfos.Count; i++)
                        {
                            if (rowInfos[i].rightHandSide == null)
                            {
                                rowInfos[i].leftHandSide.BackToInitPos();
                                rowInfos[i].leftHandSide.SetSprite(leftSprites[0]);
                                rowInfos[i].isConnected = false;
                                rowInfos[i].rightHandSide = currentObject;
                                currentObject.SetInitPos(rowInfos[i].rightHandSidePos);
                                break;
                            }
                        }
                                              
                        // Passing true marks this as the end of a drag, so the move lowers the
                        // drop word's render order by the 5 that WordClicked added.
                        currentObject.SetSprite(rightSprites[0]);
                        currentObject.BackToInitPos(true);
                    }
                }
                else if(gm.screenMode == ScreenMode.DICTIONARY)
                {
                    // In dictionary mode only a single collider is checked, and only one whose
                    // name contains "Rect" counts as a target.
                    Collider2D col = Physics2D.OverlapArea(new Vector2(currentObject.transform.position.x - boxSize.x, currentObject.transform.position.y + boxSize.y),
                                                        new Vector2(currentObject.transform.position.x + boxSize.x, currentObject.transform.position.y - boxSize.y));

                    if(col != null && col.name.Contains("Rect"))
                    {
                        // Passes the text of the word's Circle/Number child and whether the word's
                        // name contains "Right".
                        gm.ShowTextInDictionary(currentObject.transform.FindChild("Circle/Number").GetComponent<TextMesh>().text,
                                                currentObject.name.Contains("Right"));

                        if (gm.tutorial)
                        {
                            gm.tutorials[3].gameObject.SetActive(false);
                            tutorialDragCompleted = true;
                            gm.Invoke("ActivateTutorial5", 3);
                        }
                    }
                    else
                    {
                        if (gm.tutorial)
                        {
                            gm.tutorials[3].gameObject.SetActive(true);
                        }
                    }

                    // Every dictionary drop, hit or miss, sends the word back to where it was
                    // grabbed.
                    currentObject.BackToDictPos();
                }

                // Ends the drag; until the next WordClicked, Update does no work.
                currentObject = null;
            }
        }
    }

    public void WordClicked(DragAndDropPrefs ddPref)
    {
        // In tutorial mode a click hides the current hint. After a successful tutorial drop,
        // clicks are ignored until ShowResult clears the flag.
        if (gm.tutorial)
        {
            if (gm.screenMode == ScreenMode.CONTEST)
            {
                gm.tutorials[1].gameObject.SetActive(false);
            }
            else if (gm.screenMode == ScreenMode.DICTIONARY)
            {
                gm.tutorials[3].gameObject.SetActive(false);
            }

            if (tutorialDragCompleted)
                return;
        }

        // Stays disabled while dragging so the drop queries cannot find the dragged word itself;
        // the move coroutines turn it back on when they finish.
        ddPref.GetComponent<Collider2D>().enabled = false;

        // Frees the word's slot, leaving that row's rightHandSide null, which the drop logic
        // treats as the vacant row.
        for(int i = 0; i < rowInfos.Count; i++)
        {
            if(rowInfos[i].rightHandSide == (ddPref))
            {
                rowInfos[i].rightHandSide = null;
                break;
            }
        }

        // Starting prePos at the click point makes the first frame's delta only the movement since
        // the click.
        prePos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        Renderer[] rs = ddPref.GetComponentsInChildren<Renderer>(true);
        foreach (Renderer r in rs)
        {
            // Raises every child renderer by 5 so the dragged word draws above the others; the
            // return moves take the 5 off again.
            r.sortingOrder += 5;
        }

        boxSize = ddPref.GetComponent<BoxCollider2D>().size * 0.5f;

        currentObject = ddPref;

        if (gm.screenMode == ScreenMode.CONTEST)
        {
            // In contest mode the dragged word shows the connected sprite while it is held.
            currentObject.SetSprite(rightSprites[1]);
        }
    }

    /// <summary>
    /// Ends a drag without a mouse release: the held word takes the first vacant row, unconnected
    /// and idle, and eases back to that slot.
    /// </summary>
    public void DropCurrentObj()
    {
        if(currentObject != null)
        {
            for (int i = 0; i < rowInfos.Count; i++)
            {
                if (rowInfos[i].rightHandSide == null)
                {
                    rowInfos[i].rightHandSide = currentObject;

                    rowInfos[i].leftHandSide.SetSprite(leftSprites[0]);
                    rowInfos[i].rightHandSide.SetSprite(rightSprites[0]);

                    rowInfos[i].leftHandSide.BackToInitPos();

                    rowInfos[i].rightHandSide.SetInitPos(rowInfos[i].rightHandSidePos);
                    rowInfos[i].isConnected = false;
                    currentObject.BackToInitPos(true);

                    break;
                }
            }

            currentObject = null;
        }
    }

    public void ShowResult()
    {
        // Shows both number circles on every row. Only connected rows are recoloured: sprite 2
        // when the two numbers' text is equal, sprite 3 otherwise.
        foreach (RowInfo rowInfo in rowInfos)
        {
            TextMesh left = rowInfo.leftHandSide.transform.FindChild("Circle/Number").GetComponent<TextMesh>();
            TextMesh right = rowInfo.rightHandSide.transform.FindChild("Circle/Number").GetComponent<TextMesh>();

            left.transform.parent.gameObject.SetActive(true);
            right.transform.parent.gameObject.SetActive(true);

            if (rowInfo.isConnected)
            {
                if (left.text.Equals(right.text))
                {
                    rowInfo.leftHandSide.SetSprite(leftSprites[2]);
                    rowInfo.rightHandSide.SetSprite(rightSprites[2]);
                }
                else
                {
                    rowInfo.leftHandSide.SetSprite(leftSprites[3]);
                    rowInfo.rightHandSide.SetSprite(rightSprites[3]);
                }
            }
        }

        if (gm.tutorial)
        {
            // Clears the tutorial lock so words can be dragged again, and shows hint 3.
            tutorialDragCompleted = false;
            gm.tutorials[3].gameObject.SetActive(true);
        }
    }
}
