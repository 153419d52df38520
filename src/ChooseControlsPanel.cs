/*
 * Records whether the player picked tilt or thumb control, then swaps this panel for the
 * objectives briefing and sets normal game speed.
 */
using UnityEngine;

public class ChooseControlsPanel : MyPanel<ChooseControlsPanelElement, ChooseControlsPanelElementEnum> {
	protected override void RegisterButtonCallbacks() {
		GetButton(ChooseControlsPanelElementEnum.B_TILT).AddEvent(() => ChooseControlTilt(true));
		GetButton(ChooseControlsPanelElementEnum.B_THUMB).AddEvent(() => ChooseControlTilt(false));
	}

	private void ChooseControlTilt(bool useTilt) {
		Singleton<SoundManager>.instance.Play2D(Sounds.ABDUCTOR_UI_click, 0.2f);
		
		// Tilt is stored as its opposite: the tilt button sets useJoystick false, and the thumb
		// button sets it true.
		Singleton<LocalSettings>.instance.useJoystick = !useTilt;
		
		UI.instance.HidePanel<ChooseControlsPanel>();
		UI.instance.ShowPanel<CollectObjectivesPanel>();
		
		UI.instance.GetPanel<CollectObjectivesPanel>().Showed(Singleton<GameController>.instance.GetStageData().stageObjectives);
		
		Time.timeScale = 1;
	}
}
