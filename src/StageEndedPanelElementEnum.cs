/// <summary>
/// G_OBJECTIVES is set to 2, so no member is 1 and B_TO_BE_CONTINUED_RETRY is 9.
/// </summary>
public enum StageEndedPanelElementEnum {

    I_STATUS,
    G_OBJECTIVES = 2,
    B_NEXT_STAGE,
    B_REPLAY_STAGE,
    B_BACK_TO_LEVELS,
    I_COLLIDER,
    I_TO_BE_CONTINUED,
    B_TO_BE_CONTINUED_MENU,
    B_TO_BE_CONTINUED_RETRY,
}
