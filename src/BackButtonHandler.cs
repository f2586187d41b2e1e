using UnityEngine;

public class BackButtonHandler : MonoBehaviour
{
    public Color pressColor;
    public bool allowClick;

    private SpriteRenderer sr;
    private Color initColor;

    private GameManager gm;

    /// <summary>
    /// Once set by Deactivate, every click handler returns early for good.
    /// </summary>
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
        if (_gameCompleted)
            return;

        sr.color = initColor;
    }

    private void OnMouseUpAsButton()
    {
        if (allowClick == false || _gameCompleted)
            return;

        gm.PlaySound(0, 0);
        allowClick = false;
        gm.BackButtonClicked();
    }
}
