using UnityEngine;

public class CategoryAnimationPrefs : MonoBehaviour {

    public AnimDirection animDirection;
}
