/*
 * Makes a sprite work as a link button. It tints on press and restores its starting colour on
 * release. On a full click, when allowClick is set, it plays a sound through the main camera's
 * GameManager and opens a web page.
 */
using UnityEngine;

public class LogoButtonHandler : MonoBehaviour {

	public Color pressColor_Bg;

    public bool allowClick;

	private SpriteRenderer sr;

	private Color initColor_Bg;

    GameManager gm;

	private void Awake() {
        gm = Camera.main.GetComponent<GameManager>();

        sr = GetComponent<SpriteRenderer>();

		initColor_Bg = sr.color;
	}

    private void OnMouseDown() {
        if (!allowClick) { return; }

		sr.color = pressColor_Bg;
	}

	private void OnMouseUp() {
		sr.color = initColor_Bg;
    }

    private void OnMouseUpAsButton() {
        if (!allowClick) { return; }

        gm.PlaySound(0, 0);

        Application.OpenURL("http://www.ralnoria.com/");
    }
}
