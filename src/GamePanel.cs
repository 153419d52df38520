/*
 * Drives the in-game HUD: the beam, shield and health fill bars, the level timer, the stage and
 * level titles, three star-rated objective counters, a row of collectible slots, and the joystick
 * and control-hint images. RegisterButtonCallbacks runs from the base panel's Awake, looks up each
 * widget once and allocates the per-objective star arrays. Game code then pushes new values
 * through the public Update methods. The bar methods compare each incoming fill with the fill the
 * bar still shows, so the old value serves as the previous state. Star flags persist across
 * updates until RemoveStageObjectives clears them.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class GamePanel : MyPanel <GamePanelElement, GamePanelElementEnum> {
	
	private Image 		beamFg;
	private Image 		beamIcon;

	private Image 		shieldFg;
	private Image 		shieldIcon;

	private Image 		healthFg;
	private Image 		healthIcon;

	private Text		levelTimer;
	private Text		levelStageText;
	private Text		levelLevelText;

	private GameObject	objective1Go;
	private GameObject	objective2Go;
	private GameObject	objective3Go;

	private Image[]		objective1Stars;
	private Image[]		objective2Stars;
	private Image[]		objective3Stars;

	private Text		objective1LeftText;
	private Text		objective2LeftText;
	private Text		objective3LeftText;

	private Image		objective1Icon;
	private Image		objective2Icon;
	private Image		objective3Icon;


	/// <summary>
	/// One flag per star tier (index 0 to 2) marks a star as already lit, so its yellow tint and
	/// pulse happen once per stage instead of on every update.
	/// </summary>
	private bool[]		objective1StarComplete;
	private bool[]		objective2StarComplete;
	private bool[]		objective3StarComplete;

	private GameObject	objective4Go;

	private Image 		joystickPad;
	private Image		joystickThumb;
	private Transform 	joystick;
	private JoystickController	joystickController;

	private Image		tiltControls;
	private Image		thumbControls;

	/// <summary>
	/// Fill runs from 0 to 1 and is compared with exact equality, so callers must pass exactly 1.0f
	/// or 0.0f at the ends. Rising to 1 from below brightens and pulses the icon, and 0 dims it.
	/// Leaving 0 brightens the icon without a pulse. For example, 0.8 then 1.0 pulses, but 1.0 then
	/// 1.0 does not.
	/// </summary>
	public void UpdateBeamCooldown(float fillAmount) {
		if (fillAmount == 1.0f && beamFg.fillAmount < 1.0f) {
			ActivateIcon(beamIcon);
			PulseIcon(beamIcon.gameObject);
		} else if (fillAmount == 0.0f) {
			DeactivateIcon(beamIcon);
		} else if (beamFg.fillAmount == 0.0f && fillAmount > 0) {
			ActivateIcon(beamIcon);
		}
		// This assignment comes last because the checks above read the old value as the previous
		// state; assigning first would stop the full-recharge case from ever firing.
		beamFg.fillAmount = fillAmount;
	}

	/// <summary>
	/// The shield follows the same transitions as the beam bar. Health only pulses when it returns
	/// to exactly 1.0 from below, and its icon tint is never changed here.
	/// </summary>
	public void UpdateShieldAndHealth(float shieldFillAmount, float healthFillAmount) {
		if (shieldFillAmount == 1.0f && shieldFg.fillAmount < 1.0f) {
			// just fully recharged
			ActivateIcon(shieldIcon);
			PulseIcon(shieldIcon.gameObject);

		} else if (shieldFillAmount == 0.0f) {
			DeactivateIcon(shieldIcon);

		} else if (shieldFg.fillAmount == 0.0f && shieldFillAmount > 0) {
			ActivateIcon(shieldIcon);
		}

		if (healthFillAmount == 1.0f && healthFg.fillAmount < 1.0f) {
			PulseIcon(healthIcon.gameObject);

		}

		shieldFg.fillAmount = shieldFillAmount;
		healthFg.fillAmount = healthFillAmount;
	}

	public void UpdateLevelTimer(int time) {
		levelTimer.text = string.Format("{0}", time);
	}

	/// <summary>
	/// The controller is told about the change at the same time as the joystick root (the thumb's
	/// parent) is toggled, so the two stay in step.
	/// </summary>
	public void ShowJoystick(bool state) {
		if (state) {
			joystickController.UsingJoystick(true);
			joystick.gameObject.SetActive(true);
		} else {
			joystickController.UsingJoystick(false);
			joystick.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Hides the three counters, whitens every star and clears the flags so the next stage can
	/// light and pulse them again, then hides every collectible slot. One loop over
	/// objective1Stars.Length covers all three arrays, which are each sized three.
	/// </summary>
	public void RemoveStageObjectives() {

		objective1Go.SetActive(false);
		objective2Go.SetActive(false);
		objective3Go.SetActive(false);

		for (int i = 0; i < objective1Stars.Length; i++) {
			objective1Stars[i].color = Color.white;
			objective2Stars[i].color = Color.white;
			objective3Stars[i].color = Color.white;
			objective1StarComplete[i] = false;
			objective2StarComplete[i] = false;
			objective3StarComplete[i] = false;
		}

		foreach (Transform child in objective4Go.transform) {
			child.gameObject.SetActive(false);
		}		
	}

	/// <summary>
	/// Level and stage are zero-based and are shown one-based, so stage 0 of level 2 reads STAGE 1
	/// and LEVEL 3.
	/// </summary>
	public void UpdateStageLevelTitle(int level, int stage) {
		levelStageText.SetText("STAGE " + (stage + 1));
		levelLevelText.SetText("LEVEL " + (level + 1));
	}

	/// <summary>
	/// Only objective types present in the collected totals are made visible; counters for absent
	/// types keep their current visibility.
	/// </summary>
	public void UpdateStageObjectives(StageObjectivesProgress stageObjectivesProgress) {
		foreach (KeyValuePair<StageObjectiveType, int> pair in stageObjectivesProgress.GetTotalObjectivesCollected()) {
			StarHolder starAmountRequired = null;
			int overage1 = 0;
			int overage2 = 0;
			int missing1 = 0;
			int missing2 = 0;
			int missing3 = 0;

			switch (pair.Key) {

			case StageObjectiveType.Spaceman:
				objective1Go.SetActive(true);

				starAmountRequired = stageObjectivesProgress.GetStarAmountsForObjective(StageObjectiveType.Spaceman);

				overage1 = 0;
				overage2 = 0;
				// Each tier counts its own gap, and the overage carries progress into the next
				// tier. With thresholds 3, 5, 8 and 4 collected: overage1 = 1, missing1 = 0,
				// overage2 = 0, missing2 = 5-3-1 = 1, missing3 = 8-5-0 = 3. With 6 collected:
				// overage1 = 3, overage2 = 1, missing2 = 0, missing3 = 2.
				if (pair.Value > starAmountRequired.OneStar) {
					overage1 = pair.Value - starAmountRequired.OneStar;
				}
				missing1 = Mathf.Max(starAmountRequired.OneStar - pair.Value, 0);


				if (pair.Value > starAmountRequired.TwoStar) {
					overage2 = pair.Value - starAmountRequired.TwoStar;
				}

				missing2 = Mathf.Max(starAmountRequired.TwoStar - starAmountRequired.OneStar - overage1, 0);
				missing3 = Mathf.Max(starAmountRequired.ThreeStar - starAmountRequired.TwoStar - overage2, 0);



				// A star lights when its tier's gap reaches zero. Its flag keeps the tint and
				// pulse to one time, and the objective icon pulses with each newly lit star.
				if (missing1 <= 0 && objective1StarComplete[0] == false) {
					objective1StarComplete[0] = true;
					objective1Stars[0].color = Color.yellow;
					PulseIcon(objective1Stars[0].gameObject);
					PulseIcon(objective1Icon.gameObject);
				} 
				if (missing2 <= 0 && objective1StarComplete[1] == false) {
					objective1StarComplete[1] = true;
					objective1Stars[1].color = Color.yellow;
					PulseIcon(objective1Stars[1].gameObject);
					PulseIcon(objective1Icon.gameObject);
				}
				if (missing3 <= 0 && objective1StarComplete[2] == false) {
					objective1StarComplete[2] = true;
					objective1Stars[2].color = Color.yellow;
					PulseIcon(objective1Stars[2].gameObject);
					PulseIcon(objective1Icon.gameObject);
				}

				// The counter shows the gap of the lowest unfinished tier, so the example with 4
				// collected shows 1. It goes blank once all three stars are earned.
				if (missing1 > 0) {
					objective1LeftText.text = string.Format("{0}", missing1);
				} else if (missing2 > 0) {
					objective1LeftText.text = string.Format("{0}", missing2);
				} else if (missing3 > 0) {
					objective1LeftText.text = string.Format("{0}", missing3);
				} else {
					objective1LeftText.text = string.Format("");
				}
				break;

			// Uses the same tier arithmetic and star latching as the Spaceman case, applied to the
			// second counter's own arrays.
			case StageObjectiveType.Scientist:

				objective2Go.SetActive(true);

				starAmountRequired = stageObjectivesProgress.GetStarAmountsForObjective(StageObjectiveType.Scientist);

				overage1 = 0;
				overage2 = 0;
				if (pair.Value > starAmountRequired.OneStar) {
					overage1 = pair.Value - starAmountRequired.OneStar;
				}
				missing1 = Mathf.Max(starAmountRequired.OneStar - pair.Value, 0);


				if (pair.Value > starAmountRequired.TwoStar) {
					overage2 = pair.Value - starAmountRequired.TwoStar;
				}

				missing2 = Mathf.Max(starAmountRequired.TwoStar - starAmountRequired.OneStar - overage1, 0);
				missing3 = Mathf.Max(starAmountRequired.ThreeStar - starAmountRequired.TwoStar - overage2, 0);

				if (missing1 <= 0 && objective2StarComplete[0] == false) {
					objective2StarComplete[0] = true;
					objective2Stars[0].color = Color.yellow;
					PulseIcon(objective2Stars[0].gameObject);
					PulseIcon(objective2Icon.gameObject);
				} 
				if (missing2 <= 0 && objective2StarComplete[1] == false) {
					objective2StarComplete[1] = true;
					objective2Stars[1].color = Color.yellow;
					PulseIcon(objective2Stars[1].gameObject);
					PulseIcon(objective2Icon.gameObject);
				}
				if (missing3 <= 0 && objective2StarComplete[2] == false) {
					objective2StarComplete[2] = true;
					objective2Stars[2].color = Color.yellow;
					PulseIcon(objective2Stars[2].gameObject);
					PulseIcon(objective2Icon.gameObject);
				}

				if (missing1 > 0) {
					objective2LeftText.text = string.Format("{0}", missing1);
				} else if (missing2 > 0) {
					objective2LeftText.text = string.Format("{0}", missing2);
				} else if (missing3 > 0) {
					objective2LeftText.text = string.Format("{0}", missing3);
				} else {
					objective2LeftText.text = string.Format("");
				}
				break;

			// Same logic again, for the third counter.
			case StageObjectiveType.Engineer:
				
				objective3Go.SetActive(true);

				starAmountRequired = stageObjectivesProgress.GetStarAmountsForObjective(StageObjectiveType.Engineer);

				overage1 = 0;
				overage2 = 0;
				if (pair.Value > starAmountRequired.OneStar) {
					overage1 = pair.Value - starAmountRequired.OneStar;
				}
				missing1 = Mathf.Max(starAmountRequired.OneStar - pair.Value, 0);


				if (pair.Value > starAmountRequired.TwoStar) {
					overage2 = pair.Value - starAmountRequired.TwoStar;
				}

				missing2 = Mathf.Max(starAmountRequired.TwoStar - starAmountRequired.OneStar - overage1, 0);
				missing3 = Mathf.Max(starAmountRequired.ThreeStar - starAmountRequired.TwoStar - overage2, 0);

				if (missing1 <= 0 && objective3StarComplete[0] == false) {
					objective3StarComplete[0] = true;
					objective3Stars[0].color = Color.yellow;
					PulseIcon(objective3Stars[0].gameObject);
					PulseIcon(objective3Icon.gameObject);
				} 
				if (missing2 <= 0 && objective3StarComplete[1] == false) {
					objective3StarComplete[1] = true;
					objective3Stars[1].color = Color.yellow;
					PulseIcon(objective3Stars[1].gameObject);
					PulseIcon(objective3Icon.gameObject);
				}
				if (missing3 <= 0 && objective3StarComplete[2] == false) {
					objective3StarComplete[2] = true;
					objective3Stars[2].color = Color.yellow;
					PulseIcon(objective3Stars[2].gameObject);
					PulseIcon(objective3Icon.gameObject);
				}

				if (missing1 > 0) {
					objective3LeftText.text = string.Format("{0}", missing1);
				} else if (missing2 > 0) {
					objective3LeftText.text = string.Format("{0}", missing2);
				} else if (missing3 > 0) {
					objective3LeftText.text = string.Format("{0}", missing3);
				} else {
					objective3LeftText.text = string.Format("");
				}
				break;

			// The slots are this object's children, taken in sibling order. A slot is shown while
			// its index is below the target returned for star level 1, and it takes the collected
			// icon while its index is below the collected count. With a target of 3 and 2
			// collected, three slots show and the first two look collected.
			case StageObjectiveType.MiscObject:
				int i = 0;
				foreach (Transform child in objective4Go.transform) {
					child.gameObject.SetActive((i < stageObjectivesProgress.GetObjectiveStarLevelTarget(1, StageObjectiveType.MiscObject)));
					Image slotImage = child.gameObject.GetComponent<Image>();
					slotImage.SetImage(i < pair.Value ? Textures.MiscObjectCollectedIcon : Textures.MiscObjectIcon);
					i++;
				}
				break;

			}



		}

	}

	/// <summary>
	/// This runs after the base class fills its element tables, so each Get call needs a registered
	/// element with that enum value or it throws. Objective children are found by path, so a
	/// missing I_Icon, I_Icon/T_Text or I_StarN child makes its GetComponent call throw.
	/// </summary>
	protected override void RegisterButtonCallbacks ()
	{
		beamFg 			= GetImage(GamePanelElementEnum.I_BEAM_COOLDOWN);
		beamIcon		= GetImage(GamePanelElementEnum.I_BEAM_ICON);

		shieldFg 		= GetImage(GamePanelElementEnum.I_SHIELD);
		shieldIcon		= GetImage(GamePanelElementEnum.I_SHIELD_ICON);

		healthFg 		= GetImage(GamePanelElementEnum.I_HEALTH);
		healthIcon		= GetImage(GamePanelElementEnum.I_HEALTH_ICON);

		levelTimer		= GetText (GamePanelElementEnum.T_LEVEL_TIMER);
		levelStageText	= GetText (GamePanelElementEnum.T_LEVEL_STAGE);
		levelLevelText	= GetText (GamePanelElementEnum.T_LEVEL_LEVEL);

		objective1Go	= GetGameObject (GamePanelElementEnum.G_OBJECTIVE_1);
		objective2Go	= GetGameObject (GamePanelElementEnum.G_OBJECTIVE_2);
		objective3Go	= GetGameObject (GamePanelElementEnum.G_OBJECTIVE_3);

		objective1Icon	= objective1Go.transform.FindChild("I_Icon").GetComponent<Image>();
		objective2Icon	= objective2Go.transform.FindChild("I_Icon").GetComponent<Image>();
		objective3Icon	= objective3Go.transform.FindChild("I_Icon").GetComponent<Image>();

		objective1Stars	= new Image[3];
		objective2Stars	= new Image[3];
		objective3Stars	= new Image[3];

		objective1LeftText	= objective1Go.transform.FindChild("I_Icon/T_Text").GetComponent<Text>();
		objective2LeftText	= objective2Go.transform.FindChild("I_Icon/T_Text").GetComponent<Text>();
		objective3LeftText	= objective3Go.transform.FindChild("I_Icon/T_Text").GetComponent<Text>();


		objective1StarComplete = new bool[3];
		objective2StarComplete = new bool[3];
		objective3StarComplete = new bool[3];

		// i runs from 1 to 3 to match the child names and is stored at i-1, so index 0 is the
		// one-star tier.
		for (int i = 1; i < 4; i++) {
			objective1Stars[i-1] = objective1Go.transform.FindChild("I_Star" + i).GetComponent<Image>();
			objective2Stars[i-1] = objective2Go.transform.FindChild("I_Star" + i).GetComponent<Image>();
			objective3Stars[i-1] = objective3Go.transform.FindChild("I_Star" + i).GetComponent<Image>();
		}

		objective4Go	= GetGameObject (GamePanelElementEnum.G_OBJECTIVE_4);

		GetButton(GamePanelElementEnum.B_PAUSE).AddEvent(delegate() {
			PauseClicked();
		});

		joystickPad = GetImage(GamePanelElementEnum.I_JOYSTICKPAD);
		joystickThumb = GetImage(GamePanelElementEnum.I_JOYSTICKTHUMB);
		// The joystick root is the thumb's parent; ShowJoystick toggles it and GetJoystick returns
		// it.
		joystick = joystickThumb.transform.parent;
		joystickController = joystickThumb.GetComponent<JoystickController>();

		tiltControls = GetImage(GamePanelElementEnum.I_TILT_CONTROLS);
		thumbControls = GetImage(GamePanelElementEnum.I_THUMB_CONTROLS);
		tiltControls.gameObject.SetActive(false);
		thumbControls.gameObject.SetActive(false);
	}

	public void ShowTiltControls(bool state) {
		tiltControls.gameObject.SetActive(state);
	}

	public void ShowThumbControls(bool state) {
		thumbControls.gameObject.SetActive(state);
	}


	public Transform GetJoystick() {
		return joystick;
	}

	public Vector2 GetJoystickDirection() {
		return joystickController.direction;
	}

	/// <summary>
	/// The coroutine runs on GameController.instance, not on this panel, so deactivating the panel
	/// does not stop a pulse in progress.
	/// </summary>
	private void PulseIcon(GameObject go) {
		GameController.instance.StartCoroutine(PulseIconCo(go));
	}

	/// <summary>
	/// Grows the scale by 0.1 per fixed step for five steps (to 1.5), shrinks it by 0.1 for five
	/// more, then snaps it to one to remove float drift. Fixed updates do not run while
	/// Time.timeScale is 0, so a pulse stalls during pause.
	/// </summary>
	IEnumerator PulseIconCo(GameObject go) {
		go.transform.localScale = Vector3.one;
		yield return new WaitForFixedUpdate();
		for (int i = 0; i < 10; i++) {
			float speed = (i < 5) ? 0.1f : -0.1f;
			go.transform.localScale += new Vector3(speed, speed, 0);
			yield return new WaitForFixedUpdate();
		}
		go.transform.localScale = Vector3.one;
	}

	/// <summary>
	/// Opaque white marks an icon as available, and the half-grey, half-alpha tint below marks it
	/// as unavailable.
	/// </summary>
	private void ActivateIcon(Image icon) {
		icon.color = new Color(1, 1, 1, 1);
	}

	private void DeactivateIcon(Image icon) {
		icon.color = new Color(0.5f, 0.5f, 0.5f, 0.5f);
	}

	/// <summary>
	/// The pause panel's toggle sprites are refreshed before it is shown, then timeScale is set to
	/// 0 to freeze game time; PausePanel's close and exit handlers set it back to 1.
	/// </summary>
	private void PauseClicked() {
		SoundManager.instance.Play2D(Sounds.ABDUCTOR_UI_click);
		SoundManager.instance.PauseLevelTheme();
		UI.instance.GetPanel<PausePanel>().GotShown();
		UI.instance.ShowPanel<PausePanel>();
		Time.timeScale = 0.0f;
	}
}
