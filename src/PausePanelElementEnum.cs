/*
 * Names pause panel elements, valued 0 (B_CLOSE) through 5 (B_MOVEMENT).
 */
using UnityEngine;

public enum PausePanelElementEnum {

    B_CLOSE,
    B_RESUME,
    B_EXIT,
    B_SOUND,
    B_MUSIC,
    B_MOVEMENT,
}
