/// <summary>
/// Names level-select panel elements, valued 0 (G_STAGE_NUMBERS) through 6 (B_CLOSE).
/// </summary>
public enum LevelSelectPanelElementEnum {
    
    G_STAGE_NUMBERS,
    G_STAGE_STARS,
    G_STAGE_LOCKS,
    B_LEVEL_LEFT,
    B_LEVEL_RIGHT,
    I_LEVEL_NUMBER,
    B_CLOSE
}
