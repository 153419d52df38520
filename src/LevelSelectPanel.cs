/*
 * Shows one level's stages on the level-select screen: a level number image, plus a button, a star
 * image and a lock image per stage, each matched to its stage by child order under its group
 * object. UpdateLevelSelectMenu stores the level and redraws every stage from saved progress. The
 * arrow buttons step that stored level and redraw, and a stage button starts that stage of the
 * stored level.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class LevelSelectPanel : MyPanel <LevelSelectPanelElement, LevelSelectPanelElementEnum> {

	private List<Text>		stageNumbers;
	private List<Button>	stageButtons;

	private List<Image>		stageStars;
	private List<Image>		stageLocks;

	private Image			levelNumberImage;

	private int				currentLevelNumber;

	/// <summary>
	/// level indexes LevelSelectLevelNumbers directly, and each per-stage list is indexed up to
	/// NUMBER_OF_STAGES_PER_LEVEL - 1, so both must be in range.
	/// </summary>
	public void UpdateLevelSelectMenu(int level) {
		currentLevelNumber = level;
		levelNumberImage.SetImage(Textures.LevelSelectLevelNumbers[level]);
		levelNumberImage.SetNativeSize();

		for (int i = 0; i < GameController.NUMBER_OF_STAGES_PER_LEVEL; i++) {
			UpdateStageStar(level, i);
			UpdateStageLock(level, i);
		}
	}

	private void UpdateStageStar(int level, int stage) {
		int stars = LocalSettings.instance.progressData.GetStageStars(level, stage);
		stageStars[stage].SetImage(Textures.StageStars[stars]);
	}

	/// <summary>
	/// An unlocked stage shows its button and stars and hides its lock; a locked stage shows only
	/// the lock.
	/// </summary>
	private void UpdateStageLock(int level, int stage) {
		bool activated = LocalSettings.instance.progressData.IsStageUnlocked(level, stage);
		stageLocks[stage].gameObject.SetActive(!activated);
		stageButtons[stage].gameObject.SetActive(activated);
		stageStars[stage].gameObject.SetActive(activated);
	}

	protected override void RegisterButtonCallbacks ()
	{
		stageNumbers	= new List<Text>();
		stageButtons	= new List<Button>();

		GameObject stageNumberGo = GetGameObject(LevelSelectPanelElementEnum.G_STAGE_NUMBERS);
		int i = 0;
		foreach (Transform child in stageNumberGo.transform) {
			Text label = child.GetComponent<Text>();
			Button button = child.GetComponent<Button>();
			// A copy is made on each pass because the delegates would otherwise all capture the
			// single shared i and see its final value.
			int localStage = i;
			button.AddEvent(delegate() {
				LevelClicked(localStage);
			});
			stageNumbers.Add(label);
			stageButtons.Add(button);
			i++;
		}

		stageStars = new List<Image>();
		GameObject stageStarGo = GetGameObject(LevelSelectPanelElementEnum.G_STAGE_STARS);
		foreach (Transform child in stageStarGo.transform) {
			Image image = child.GetComponent<Image>();
			stageStars.Add(image);
		}

		stageLocks = new List<Image>();
		GameObject stageLockGo = GetGameObject(LevelSelectPanelElementEnum.G_STAGE_LOCKS);
		foreach (Transform child in stageLockGo.transform) {
			Image image = child.GetComponent<Image>();
			stageLocks.Add(image);
		}

		levelNumberImage = GetImage(LevelSelectPanelElementEnum.I_LEVEL_NUMBER);

		GetButton(LevelSelectPanelElementEnum.B_LEVEL_LEFT).AddEvent(LevelLeftClicked);
		GetButton(LevelSelectPanelElementEnum.B_LEVEL_RIGHT).AddEvent(LevelRightClicked);
		GetButton(LevelSelectPanelElementEnum.B_CLOSE).AddEvent(CloseClicked);

	}

	private void LevelClicked(int stage) {
		SoundManager.instance.Play2D(Sounds.ABDUCTOR_UI_click);
		GameController.instance.BeginLevel(currentLevelNumber, stage);
	}

	private void LevelLeftClicked() {
		SoundManager.instance.Play2D(Sounds.ABDUCTOR_UI_click);
		// The level is clamped to the range 0 to NUMBER_OF_LEVELS - 1; at either end the click
		// sound still plays but nothing is redrawn.
		if (currentLevelNumber > 0) {
			currentLevelNumber--;
			UpdateLevelSelectMenu(currentLevelNumber);
		}
	}

	private void LevelRightClicked() {
		SoundManager.instance.Play2D(Sounds.ABDUCTOR_UI_click);
		if (currentLevelNumber < GameController.NUMBER_OF_LEVELS - 1) {
			currentLevelNumber++;
			UpdateLevelSelectMenu(currentLevelNumber);
		}
	}

	private void CloseClicked() {
		SoundManager.instance.Play2D(Sounds.ABDUCTOR_UI_click);
		UI.instance.HidePanel<LevelSelectPanel>();

	}


}
