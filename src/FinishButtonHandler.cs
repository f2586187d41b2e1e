/*
 * Button that tints while pressed and, on a completed click, plays a sound and sends GameManager
 * the finish or next call for the current screen mode.
 */
using UnityEngine;

public class FinishButtonHandler : MonoBehaviour
{
    public Color pressColor;
    public bool allowClick;

    private SpriteRenderer sr;
    private Color initColor;

    private GameManager gm;

    private bool _gameCompleted;

    private void Awake()
    {
        gm = Camera.main.GetComponent<GameManager>();

        sr = GetComponent<SpriteRenderer>();
        initColor = sr.color;

        _gameCompleted = false;
    }

    public void Deactivate()
    {
        allowClick = false;
        _gameCompleted = true;
        sr.color = pressColor;
    }

    private void OnMouseDown()
    {
        if (allowClick == false || _gameCompleted)
            return;

        sr.color = pressColor;
    }

    private void OnMouseUp()
    {
        // After Deactivate, a release leaves the pressed colour in place.
        if (_gameCompleted)
            return;

        sr.color = initColor;
    }

    private void OnMouseUpAsButton()
    {
        if (allowClick == false || _gameCompleted)
            return;

        gm.PlaySound(0, 0);
        // Allows only one click per enable: allowClick must be set true again from outside before
        // the next click is accepted.
        allowClick = false;
        if (gm.screenMode == ScreenMode.CONTEST)
        {
            gm.FinishButtonClicked();
        }
        else if(gm.screenMode == ScreenMode.DICTIONARY)
        {
            gm.NextButtonClicked();
        }
        
    }
}
