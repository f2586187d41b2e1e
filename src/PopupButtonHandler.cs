/*
 * Popup button that greys its sprite and its first child's text while pressed. On a completed
 * click it passes buttonIndex to the PopupManager on the main camera.
 */
using UnityEngine;

public class PopupButtonHandler : MonoBehaviour {

    public int buttonIndex;

	private PopupManager pm;
	private TextMesh tm;
	private SpriteRenderer sr;

	private void Awake() {
		pm = Camera.main.GetComponent<PopupManager>();

		tm = transform.GetChild(0).GetComponent<TextMesh>();
		sr = GetComponent<SpriteRenderer>();
	}

	private void OnMouseDown() {
		tm.color = new Color(0.8f, 0.8f, 0.8f, 1.0f);
		sr.color = new Color(0.8f, 0.8f, 0.8f, 1.0f);
	}

	private void OnMouseUp() {
		tm.color = Color.white;
		sr.color = Color.white;
    }

    private void OnMouseUpAsButton() {
        pm.ButtonClicked(buttonIndex);
    }
}
