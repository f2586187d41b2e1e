/*
 * Vertical touch scrolling for scrollParent, with momentum and spring-back. A touch that begins on
 * a collider whose name contains "Box" starts a drag. Each move shifts the parent by the finger's
 * world-space delta, and release turns the last delta into a velocity. When no drag is active, a
 * parent past either limit eases back, and otherwise the velocity decays. enableScrolling must be
 * set by other code.
 */
using UnityEngine;

public class ScrollScript : MonoBehaviour {

	public GameObject scrollParent;

    public float minY;
    public float maxY;

    public AnimationCurve easingSlowDown;

    [HideInInspector]
    public bool enableScrolling;

    [HideInInspector]
	public bool isDragging;

	private Vector2 prePos, campoint;

	private float deltaY, _deltaY;

    private float timer, height;

    private bool isScrollOut;

    private float lastY;

    private Vector3 targetPos;

    private void Awake() {
        // Only touch 0 is ever read.
        Input.multiTouchEnabled = false;
    }

    private void Start() {
        height = scrollParent.GetComponent<Collider2D>().bounds.size.y;
    }

	private void Update() {
        if (!enableScrolling || !scrollParent.activeSelf) { return; }

        // Recomputed while zero, because Start may have read empty bounds.
        if (height == 0) { height = scrollParent.GetComponent<Collider2D>().bounds.size.y; }

		if (Input.touchCount > 0) {
			if (Input.GetTouch(0).phase == TouchPhase.Began) {
				Vector2 point = Camera.main.ScreenToWorldPoint(Input.GetTouch(0).position);
				Collider2D col = Physics2D.OverlapPoint(point);
                if (col != null) {
                    if (col.name.Contains("Box")) {
                        campoint = point;
						isDragging = true;
						prePos = campoint;
                    }
                }
			}
			else if (Input.GetTouch(0).phase == TouchPhase.Moved) {
				if (isDragging) {
					campoint = Camera.main.ScreenToWorldPoint(Input.GetTouch(0).position);
					deltaY = campoint.y - prePos.y;
                    // Moves only while the top stays above maxY - 1 and the bottom (top minus
                    // height) stays below minY + 1. Otherwise it snaps one unit past the limit it
                    // crossed, and the release code then eases it back.
                    if ((scrollParent.transform.position.y + deltaY + 1) > maxY && (scrollParent.transform.position.y + deltaY - height - 1) < minY) {
                        scrollParent.transform.position += new Vector3(0, deltaY, 0);
                    }
                    else {
                        if (scrollParent.transform.position.y < maxY) {
                            scrollParent.transform.position = new Vector3(scrollParent.transform.position.x, maxY - 1, scrollParent.transform.position.z);
                        }
                        else {
                            scrollParent.transform.position = new Vector3(scrollParent.transform.position.x, minY + 1 + height, scrollParent.transform.position.z);
                        }
                    }
					prePos = campoint;
				}
			}
			else if (Input.GetTouch(0).phase == TouchPhase.Ended) {
				if (isDragging) {
					isDragging = false;
					// Turns the last frame's movement into units per second. For example, 0.05
					// moved in a 0.0166 s frame gives about 3, which the momentum step below
					// applies as 0.03 per frame.
					deltaY /= Time.deltaTime;
					_deltaY = deltaY;
                    timer = 0.0f;
					lastY = scrollParent.transform.position.y;
					Debug.Log(deltaY);
				}
			}
		}

		if (!isDragging) {
            if (scrollParent.transform.position.y < maxY) {
                // The timer resets only on the first frame of a spring-back, so the ease from
                // lastY runs once.
                if (!isScrollOut) { timer = 0.0f; }
                isScrollOut = true;
                deltaY = 0.0f;
				_deltaY = deltaY;
                timer += (Time.smoothDeltaTime * 2);
                timer = Mathf.Clamp01(timer);
                // Eases at twice the frame-time rate, so the return takes about half a second.
                float newY = Mathf.Lerp(lastY, maxY, easingSlowDown.Evaluate(timer));
                scrollParent.transform.position = new Vector3(scrollParent.transform.position.x, newY, scrollParent.transform.position.z);
            } else if ((scrollParent.transform.position.y - height) > minY) {
                if (!isScrollOut) { timer = 0.0f; }
				isScrollOut = true;
                deltaY = 0.0f;
				_deltaY = deltaY;
                timer += (Time.smoothDeltaTime * 2);
                timer = Mathf.Clamp01(timer);
                float newY = Mathf.Lerp(lastY, minY + height, easingSlowDown.Evaluate(timer));
                scrollParent.transform.position = new Vector3(scrollParent.transform.position.x, newY, scrollParent.transform.position.z);
            } else {
				isScrollOut = false;
            }

			// Momentum lerps the release velocity to zero as the timer reaches 1. It stops once
			// its magnitude drops below 1, and lastY follows the position so a later spring-back
			// starts from there.
			if (Mathf.Abs(deltaY) >= 1 && !isScrollOut) {
                timer += (Time.smoothDeltaTime * 2);
                timer = Mathf.Clamp01(timer);

                deltaY = Mathf.Lerp(_deltaY, 0.0f, timer);

				scrollParent.transform.position += new Vector3(0, deltaY * 0.01f, 0);

				lastY = scrollParent.transform.position.y;
			}

		}
	}
}
