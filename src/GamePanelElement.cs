/*
 * Component holding this object's key within the game panel.
 */
using UnityEngine;

public class GamePanelElement : MyElement<GamePanelElementEnum> { }
