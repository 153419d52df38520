/*
 * Component holding this object's key within the objectives panel.
 */
using UnityEngine;

public class CollectObjectivesPanelElement : MyElement<CollectObjectivesPanelElementEnum> { }
