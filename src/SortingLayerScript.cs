/*
 * Applies soritngOrder to the renderer on Awake, also in the editor.
 */
using UnityEngine;

[ExecuteInEditMode]
public class SortingLayerScript : MonoBehaviour {

	public int soritngOrder = 10;

	private void Awake() {
		GetComponent<Renderer>().sortingOrder = soritngOrder;
	}
}
