/// <summary>
/// Names the game panel's elements with implicit values from 0 (I_BEAM_COOLDOWN) to 20
/// (I_THUMB_CONTROLS), so inserting a member shifts every later value.
/// </summary>
public enum GamePanelElementEnum {

    I_BEAM_COOLDOWN,
    I_BEAM_ICON,
    I_SHIELD,
    I_HEALTH,
    T_LEVEL_TIMER,
    G_OBJECTIVE_1,
    G_OBJECTIVE_2,
    G_OBJECTIVE_3,
    G_OBJECTIVE_4,
    I_SHIELD_ICON,
    I_HEALTH_ICON,
    T_LEVEL_STAGE,
    T_LEVEL_LEVEL,
    B_PAUSE,
    I_JOYSTICKPAD,
    I_JOYSTICKTHUMB,
    B_CHOOSE_CONTROL_TILT,
    B_CHOOSE_CONTROL_THUMB,
    G_CHOOSE_TILT,
    I_TILT_CONTROLS,
    I_THUMB_CONTROLS
}
