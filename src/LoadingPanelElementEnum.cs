/// <summary>
/// Names two loading panel elements: I_SLIDER is 0 and I_VINAL is 1.
/// </summary>
public enum LoadingPanelElementEnum {

    I_SLIDER,
    I_VINAL,
}
