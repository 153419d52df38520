/*
 * Component holding this object's key within the start panel.
 */
using UnityEngine;

public class StartPanelElement : MyElement<StartPanelElementEnum> { }
