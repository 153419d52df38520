/// <summary>
/// Numbering starts at 1, so G_OBJECTIVES is 1, T_TIMER is 2, and no member is 0.
/// </summary>
public enum CollectObjectivesPanelElementEnum {

    G_OBJECTIVES = 1,
    T_TIMER,
}
