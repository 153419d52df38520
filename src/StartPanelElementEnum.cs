/*
 * Names start panel elements, valued 0 (B_START) through 4 (B_MUSIC).
 */
using UnityEngine;

public enum StartPanelElementEnum {
    B_START,
    B_RESUME,
	B_EXIT,
    B_SOUND,
    B_MUSIC,
}
