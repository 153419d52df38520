/// <summary>
/// Lists two control choices, with B_TILT at 0 and B_THUMB at 1.
/// </summary>
public enum ChooseControlsPanelElementEnum {

    B_TILT,
    B_THUMB,
}
