/*
 * Component holding this object's key within the level-select panel.
 */
using UnityEngine;

public class LevelSelectPanelElement : MyElement<LevelSelectPanelElementEnum> { }
