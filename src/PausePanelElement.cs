/*
 * Component holding this object's key within the pause panel.
 */
using UnityEngine;

public class PausePanelElement : MyElement<PausePanelElementEnum> { }
