/*
 * Component holding this object's key within the loading panel.
 */
using UnityEngine;

public class LoadingPanelElement : MyElement<LoadingPanelElementEnum> { }
