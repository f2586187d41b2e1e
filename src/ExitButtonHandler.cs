/*
 * Greys the button while it is pressed, restores white on release, and quits the application when
 * the release lands on the button.
 */
using UnityEngine;

public class ExitButtonHandler : MonoBehaviour
{
    private SpriteRenderer sr;

    void Start()
    {
        sr = sr == null ? GetComponent<SpriteRenderer>() : sr;
    }

    void OnMouseDown()
    {
        sr.color = new Color(0.7f, 0.7f, 0.7f, 1f);
    }

    void OnMouseUp()
    {
        sr.color = Color.white;
    }

    void OnMouseUpAsButton()
    {
        Application.Quit();
    }
}
