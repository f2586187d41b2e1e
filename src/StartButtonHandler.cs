/*
 * Start button that tints while pressed. On a full click it plays a sound and passes its sibling
 * index and GameObject to GameManager.StartButtonClicked. allowClick is cleared after one click,
 * so other code must set it again. Deavtivate locks the button in its pressed colours and makes
 * every later mouse event do nothing.
 */
using UnityEngine;

public class StartButtonHandler : MonoBehaviour {

	public Color pressColor_Text;
	public Color pressColor_Bg;

    public bool allowClick;

	private TextMesh tm;
	private SpriteRenderer sr;

	private Color initColor_Text;
	private Color initColor_Bg;

    GameManager gm;
    bool _gameCompleted;

	private void Awake() {
        gm = Camera.main.GetComponent<GameManager>();

		tm = transform.FindChild("Text").GetComponent<TextMesh>();
		sr = GetComponent<SpriteRenderer>();

        initColor_Text = tm.color;
        initColor_Bg = sr.color;

        _gameCompleted = false;
	}

    public void Deavtivate() {
        allowClick = false;
        _gameCompleted = true;
        tm.color = pressColor_Text;
        sr.color = pressColor_Bg;
    }

	private void OnMouseDown() {
        if (!allowClick || _gameCompleted) { return; }

		tm.color = pressColor_Text;
		sr.color = pressColor_Bg;
	}

	private void OnMouseUp() {
        // Skipped after Deavtivate so the locked pressed colours stay.
        if (_gameCompleted) { return; }

		tm.color = initColor_Text;
		sr.color = initColor_Bg;
    }

    private void OnMouseUpAsButton() {
        if (!allowClick || _gameCompleted) { return; }

        gm.PlaySound(0, 0);

        allowClick = false;
        gm.StartButtonClicked(transform.GetSiblingIndex(), gameObject);
    }
}
