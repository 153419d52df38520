/*
 * Shows the stage's capture targets and runs a five-second countdown before play begins.
 * RegisterButtonCallbacks must run before Showed, because it fills the four objective slots and
 * the timer text that Showed and TimerCo use. Showed hides every slot, then shows and labels one
 * slot per objective type with its one-star count. It then restarts the countdown on
 * GameController. When the countdown ends, it hides this panel, shows the game panel and starts
 * the level and its music.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class CollectObjectivesPanel : MyPanel<CollectObjectivesPanelElement, CollectObjectivesPanelElementEnum> {
	/// <summary>
	/// Slots in fixed order, taken from children named 0 to 3: index 0 Spaceman, 1 Engineer, 2
	/// Scientist, 3 MiscObject.
	/// </summary>
	private List<GameObject> objectives = new List<GameObject>();
	private Text timerText;
	private int timer;
	private Coroutine coroutine_start;

	public void Showed(List<StageObjectives> objectivesList) {
		foreach (GameObject objective in objectives) {
			objective.SetActive(false);
		}
		
		// If two objectives share a type, both write to one slot and the later label wins.
		foreach (StageObjectives stageObjective in objectivesList) {
			if (stageObjective.objectiveType == StageObjectiveType.Spaceman) {
				objectives[0].transform.FindChild("Text").GetComponent<Text>().SetText(string.Format("Capture {0}", stageObjective.oneStar));
				objectives[0].SetActive(true);
			} else if (stageObjective.objectiveType == StageObjectiveType.Engineer) {
				objectives[1].transform.FindChild("Text").GetComponent<Text>().SetText(string.Format("Capture {0}", stageObjective.oneStar));
				objectives[1].SetActive(true);
			} else if (stageObjective.objectiveType == StageObjectiveType.Scientist) {
				objectives[2].transform.FindChild("Text").GetComponent<Text>().SetText(string.Format("Capture {0}", stageObjective.oneStar));
				objectives[2].SetActive(true);
			} else if (stageObjective.objectiveType == StageObjectiveType.MiscObject) {
				objectives[3].transform.FindChild("Text").GetComponent<Text>().SetText(string.Format("Capture {0}", stageObjective.oneStar));
				objectives[3].SetActive(true);
			}
		}
		
		// The coroutine runs on GameController, so it is stopped there.
		if (coroutine_start != null) {
			Singleton<GameController>.instance.StopCoroutine(coroutine_start);
		}
		coroutine_start = Singleton<GameController>.instance.StartCoroutine(TimerCo());
	}
	
	private IEnumerator TimerCo() {
		// Puts the camera five units left of the stage's ship X position and keeps its height and
		// depth.
		Camera.main.GetComponent<CameraController>().transform.position = new Vector3(Singleton<GameController>.instance.GetStageData().shipXPosition - 5, Camera.main.GetComponent<CameraController>().transform.position.y, Camera.main.GetComponent<CameraController>().transform.position.z);
		
		timer = 5;
		timerText.text = string.Format("Descending in {0}...", timer);
		Singleton<SoundManager>.instance.Play2D(Sounds.ABDUCTOR_UI_click, 0.1f);
		// Ticks once per scaled second, so the label reads 5, then 4, down to 0, with a click on
		// each; play starts about five seconds after Showed.
		for (int i = 0; i < 5; i++) {
			yield return new WaitForSeconds(1);
			Singleton<SoundManager>.instance.Play2D(Sounds.ABDUCTOR_UI_click, 0.1f);
			timer--;
			timerText.text = string.Format("Descending in {0}...", timer);
		}
		
		Time.timeScale = 1;
		
		UI.instance.HidePanel<CollectObjectivesPanel>();
		UI.instance.ShowPanel<GamePanel>();
		UI.instance.GetPanel<GamePanel>().ShowJoystick(false);
		
		Singleton<GameController>.instance.StartedLevel();
		Singleton<SoundManager>.instance.StopMenuTheme(true);
		Singleton<SoundManager>.instance.PlayLevelTheme(Singleton<GameController>.instance.currentLevel);
	}

	protected override void RegisterButtonCallbacks() {
		GameObject obj = GetGameObject(CollectObjectivesPanelElementEnum.G_OBJECTIVES);
		for (int i = 0; i < 4; i++) {
			objectives.Add(obj.transform.FindChild(i.ToString()).gameObject);
		}
		
		timerText = GetText(CollectObjectivesPanelElementEnum.T_TIMER);
	}

}
