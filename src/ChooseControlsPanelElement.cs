/*
 * Component holding this object's key within the choose-controls panel.
 */
using UnityEngine;

public class ChooseControlsPanelElement : MyElement<ChooseControlsPanelElementEnum> { }
