/*
 * Drives one word object on the board. A mouse press hands the word to DragAndDropManager, except
 * that drop words ignore clicks outside dictionary mode. The manager then calls this component to
 * change its sprite and to ease it to its home slot, to a connection point, or back to its
 * dictionary spot. Each move is a coroutine that disables the collider for about half a second of
 * travel. For drop words, the moves also shift render sorting order by 5, so the order stays
 * balanced with the raise that WordClicked applies.
 */
using UnityEngine;
using System.Collections;

public class DragAndDropPrefs : MonoBehaviour
{
    public DragDrop dragDrop;
    private Vector3 initPos;

    private DragAndDropManager ddm;
    private SpriteRenderer sr;

    /// <summary>
    /// True when the move ends a drag of this word, whose order WordClicked raised; false for a
    /// word that is moved while resting.
    /// </summary>
    private bool intentionally;

    /// <summary>
    /// Set while a move has a drop word lowered, so a move cut short is not lowered twice.
    /// </summary>
    private bool lowered;

    private Vector3 dictPos;

    void Start()
    {
        // Expects the DragAndDropManager to sit on the main camera.
        ddm = Camera.main.GetComponent<DragAndDropManager>();
        sr = GetComponent<SpriteRenderer>();
    }

    private void OnMouseDown()
    {
        if (dragDrop == DragDrop.DROP && ddm.GetGm().screenMode != ScreenMode.DICTIONARY)
        {
            return;
        }
        // Records where the word was grabbed so BackToDictPos can return it there.
        dictPos = transform.position;
        ddm.WordClicked(this);
    }

    public void SetSprite(Sprite _sprite)
    {
        // Fetches the renderer lazily, because the manager may call this before Start has run.
        sr = sr == null ? GetComponent<SpriteRenderer>() : sr;
        sr.sprite = _sprite;
    }

    public void SetInitPos(Vector3 _pos)
    {
        initPos = _pos;
    }

    /// <summary>
    /// StopCoroutine with the same name cancels a move already running, so a new call restarts from
    /// the current position rather than running two moves at once.
    /// </summary>
    public void BackToInitPos(bool _intentionally = false)
    {
        this.intentionally = _intentionally;
        StopCoroutine("BackToInitPosRoutine");
        StartCoroutine("BackToInitPosRoutine");
    }

    public void BackToDictPos()
    {
        StopCoroutine("BackToDictPosRoutine");
        StartCoroutine("BackToDictPosRoutine");
    }

    private IEnumerator BackToInitPosRoutine()
    {
        GetComponent<Collider2D>().enabled = false;

        Vector3 startPos = transform.position;

        // A resting drop word is lowered by 5 during the move so it passes under other words. The
        // lowered flag keeps a restarted move from lowering it twice.
        if (dragDrop == DragDrop.DROP && intentionally == false && !lowered)
        {
            Renderer[] rs = GetComponentsInChildren<Renderer>(true);
            foreach (Renderer r in rs)
            {
                r.sortingOrder -= 5;
            }
            lowered = true;
        }

        float timer = 0;
        while (timer < 1)
        {
            // Doubling the step makes each move last about half a second. Clamping makes the last
            // frame evaluate the curve at exactly 1.
            timer += Time.smoothDeltaTime * 2;
            timer = Mathf.Clamp01(timer);

            transform.position = Vector3.Lerp(startPos, initPos, 
                                                    ddm.backToInitEasing.Evaluate(timer));

            yield return null;
        }

        // After a drag, the drop word loses the 5 that WordClicked added; a resting word that was
        // lowered gets its 5 back and clears the flag. Other words keep their order.
        if (dragDrop == DragDrop.DROP && intentionally == true)
        {
            Renderer[] rs = GetComponentsInChildren<Renderer>(true);
            foreach (Renderer r in rs)
            {
                r.sortingOrder -= 5;
            }
        }
        else if (dragDrop == DragDrop.DROP && intentionally == false && lowered)
        {
            Renderer[] rs = GetComponentsInChildren<Renderer>(true);
            foreach (Renderer r in rs)
            {
                r.sortingOrder += 5;
            }
            lowered = false;
        }

        GetComponent<Collider2D>().enabled = true;

        yield return null;
    }

    public void MoveToConnectPos(Vector3 _pos, int sign, bool _intentionally = false)
    {
        this.intentionally = _intentionally;
        // Only y and z come from the slot; sign picks the side. For example, sign 1 gives x 1.1
        // and sign -1 gives x -1.1.
        Vector3 lastPos = new Vector3(sign * 1.1f, _pos.y, _pos.z);
        StopCoroutine("MoveToConnectPosRoutine");
        StartCoroutine("MoveToConnectPosRoutine", lastPos);
    }

    private IEnumerator MoveToConnectPosRoutine(Vector3 lastPos)
    {
        GetComponent<Collider2D>().enabled = false;

        Vector3 startPos = transform.position;

        if (dragDrop == DragDrop.DROP && intentionally == false && !lowered)
        {
            Renderer[] rs = GetComponentsInChildren<Renderer>(true);
            foreach (Renderer r in rs)
            {
                r.sortingOrder -= 5;
            }
            lowered = true;
        }

        float timer = 0;
        while (timer < 1)
        {
            timer += Time.smoothDeltaTime * 2;
            timer = Mathf.Clamp01(timer);

            transform.position = Vector3.Lerp(startPos, lastPos, ddm.connectEasing.Evaluate(timer));

            yield return null;
        }

        if (dragDrop == DragDrop.DROP && intentionally == true)
        {
            Renderer[] rs = GetComponentsInChildren<Renderer>(true);
            foreach (Renderer r in rs)
            {
                r.sortingOrder -= 5;
            }                      
        }
        else if (dragDrop == DragDrop.DROP && intentionally == false && lowered)
        {
            Renderer[] rs = GetComponentsInChildren<Renderer>(true);
            foreach (Renderer r in rs)
            {
                r.sortingOrder += 5;
            }
            lowered = false;
        }

        GetComponent<Collider2D>().enabled = true;

        yield return null;
    }

    private IEnumerator BackToDictPosRoutine()
    {
        GetComponent<Collider2D>().enabled = false;

        Vector3 startPos = transform.position;

        float timer = 0;
        while (timer < 1)
        {
            timer += Time.smoothDeltaTime * 2;
            timer = Mathf.Clamp01(timer);

            transform.position = Vector3.Lerp(startPos, dictPos, ddm.connectEasing.Evaluate(timer));

            yield return null;
        }

        // Removes the 5 that WordClicked added, for any kind of word, once the word is back at its
        // grab position.
        Renderer[] rs = GetComponentsInChildren<Renderer>(true);
        foreach (Renderer r in rs)
        {
            r.sortingOrder -= 5;
        }

        GetComponent<Collider2D>().enabled = true;

        yield return null;
    }
}
