/*
 * Sound toggle that stores 0 or 1 under the "Sound" PlayerPrefs key. It shows _sprites[0] for off
 * and _sprites[1] for on, and sets every AudioSource on the main camera to that volume.
 */
using UnityEngine;

public class SoundButtonHandler : MonoBehaviour {

    public Sprite[] _sprites;

    private SpriteRenderer sr;

    /// <summary>
    /// Defaults to on when no saved value exists.
    /// </summary>
    private int _sound = 1;

    private AudioSource[] sources;

    private void Start() {
        sr = sr ?? GetComponent<SpriteRenderer>();
        
        sources = Camera.main.GetComponents<AudioSource>();
        if (PlayerPrefs.HasKey("Sound")) {
            _sound = PlayerPrefs.GetInt("Sound");
            sr.sprite = _sound == 0 ? _sprites[0] : _sprites[1];
        } else {
            sr.sprite = _sprites[1];
        }

        foreach (AudioSource source in sources) {
            source.volume = _sound * 1.0f;
        }
    }

    private void OnMouseDown() {
		sr.color = new Color(0.7f, 0.7f, 0.7f, 1.0f);
	}

	private void OnMouseUp() {
		sr.color = Color.white;
    }

    private void OnMouseUpAsButton() {
        // Flips 1 to 0 and any other value to 1.
        int _s = _sound == 1 ? 0 : 1;
        PlayerPrefs.SetInt("Sound", _s);
        _sound = _s;
        sr.sprite = _sprites[_s];

        foreach (AudioSource source in sources) {
            source.volume = _sound * 1.0f;
        }
    }
}
