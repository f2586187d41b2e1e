/*
 * Shows and hides one popup by scaling the first child of popupParent along an easing curve. The
 * scaling runs in string-named coroutines so they can be stopped by name. ShowPopup and
 * ShowPopupEndOfGame fill the Header and Content text meshes, stop any running show or close, and
 * start a fresh show. ClosePopup restarts only the close. Popup buttons call ButtonClicked, which
 * reloads scene 0, quits, or closes.
 */
using UnityEngine;
using System.Collections;

public class PopupManager : MonoBehaviour {

	public GameObject popupParent;

    public AnimationCurve popupInOutEasing;

    public GameObject gameEndButtons;

    private GameObject popup;
    private TextMesh header;
    private TextMesh content;

    DatabaseManager dm;

	private void Awake() {
        dm = GetComponent<DatabaseManager>();

		popup = popupParent.transform.GetChild(0).gameObject;

		header = popup.transform.FindChild("Header").GetComponent<TextMesh>();
		content = popup.transform.FindChild("Content").GetComponent<TextMesh>();

		// The parent starts hidden, and ShowPopupPanel reactivates it after its delay.
		popupParent.SetActive(false);
	}

    public void ShowPopup(string headerText, string contentText, float delay = 0.0f) {
        header.text = headerText;
        content.text = contentText;

        // Stopping first keeps two show animations from fighting over the scale when shows
        // overlap, and a close still running from hiding the new popup.
        StopCoroutine("ClosePopupPanel");
        StopCoroutine("ShowPopupPanel");
		StartCoroutine("ShowPopupPanel", delay);
    }

    public void ShowPopupEndOfGame() {
        header.text = "Tebrikler!";
        content.text = "Bütün kategorileri başarıyla tamamladınız.\n\n";

        gameEndButtons.SetActive(true);

        StopCoroutine("ClosePopupPanel");
        StopCoroutine("ShowPopupPanel");
        StartCoroutine("ShowPopupPanel", 0.0f);
    }

    public void ClosePopup(float delay = 0.0f) {
        StopCoroutine("ClosePopupPanel");
		StartCoroutine("ClosePopupPanel", delay);
    }

    IEnumerator ShowPopupPanel(float delay) {
        yield return new WaitForSeconds(delay);

        popupParent.SetActive(true);

        float timer = 0.0f;
        // The timer is clamped to 1, so the last frame always evaluates the curve at exactly 1.
        // The scale runs from the curve's start value to its end value over about one second.
        while (timer < 1.0f) {
            timer += Time.smoothDeltaTime;
            timer = Mathf.Clamp01(timer);
            float currentValue = popupInOutEasing.Evaluate(timer);
            popup.transform.localScale = Vector3.one * currentValue;
            yield return null;
        }
        yield return null;
    }

	IEnumerator ClosePopupPanel(float delay) {
        yield return new WaitForSeconds(delay);

        float timer = 1.0f;
        // Mirrors the show loop backwards, ending on the curve value at 0, and only then
        // deactivates the parent.
        while (timer > 0.0f) {
            timer -= Time.smoothDeltaTime;
            timer = Mathf.Clamp01(timer);
            float currentValue = popupInOutEasing.Evaluate(timer);
            popup.transform.localScale = Vector3.one * currentValue;
            yield return null;
        }
        popupParent.SetActive(false);
        yield return null;
    }

    public void ButtonClicked(int _index) {
        Debug.Log("Button Clicked: " + _index);

        if (_index == 0) {
            // The cache is cleared before scene 0 reloads.
            dm.ClearCache();
            Application.LoadLevel(0);
        }
        else if (_index == 1) {
            Application.Quit();
        }
        else if (_index == 2) {
            ClosePopup(0.0f);
        }
    }
}
