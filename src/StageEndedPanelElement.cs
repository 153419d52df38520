/*
 * Component holding this object's key within the stage-ended panel.
 */
using UnityEngine;

public class StageEndedPanelElement : MyElement<StageEndedPanelElementEnum> { }
