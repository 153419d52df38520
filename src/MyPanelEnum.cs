/// <summary>
/// Identifies two panels: START_PANEL is 0 and STATUS_PANEL is 1.
/// </summary>
public enum MyPanelEnum {
    START_PANEL,
	STATUS_PANEL
}
