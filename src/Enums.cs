/*
 * Shared enums, plus a delegate that takes one string argument.
 */
using UnityEngine;


public enum DragDrop {
    DRAG,
    DROP
}

public enum AnimDirection {
    LEFT, RIGHT, BOTTOM
}

public enum ScreenMode {
    CONTEST, DICTIONARY
}

public delegate void MethodCaller(string parameter);
