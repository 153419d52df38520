/*
 * Shows the end-of-stage results. UpdateScreen hides the buttons, plays the victory or failure
 * theme, and on a win records stars through GameController.PassedStage and picks the next button's
 * handler. It then reveals one row per collected objective and starts a fill coroutine for each
 * row. Each coroutine animates its bar and star icons, then calls ShowButtonsAfterDelay, so the
 * buttons appear once the first bar finishes. RegisterButtonCallbacks must run first to map the
 * objective rows into the per-type dictionaries. The static barFillMaxAmount and the star sound
 * fields are shared across the concurrent coroutines and reset on each UpdateScreen.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class StageEndedPanel : MyPanel<StageEndedPanelElement, StageEndedPanelElementEnum>
{
  // Constants
    // -- none currently --

  // Inspector assigned
    private Image statusTitle;
    private Image colliderImage;
    private Button nextStageButton;
    private Button backToMenuButton;
    private Button replayButton;
    private Button toBeContinuedBackToMenuButton;
    private Button toBeContinuedReplayButton;
    private Image toBeContinuedImage;
    private AudioSource audioFailed;
    private AudioSource audioVictory;

  // Public -- none --

  // Private
    private static float barFillMaxAmount;
    /// <summary>
    /// These per-objective lookups are filled by RegisterButtonCallbacks, one entry per row under
    /// G_OBJECTIVES, so StageObjectiveType.None has no key in them.
    /// </summary>
    private Dictionary<StageObjectiveType, GameObject> objectiveGos = new Dictionary<StageObjectiveType, GameObject>();
    private Dictionary<StageObjectiveType, Image> objectiveCompleteIcons = new Dictionary<StageObjectiveType, Image>();
    private Dictionary<StageObjectiveType, Image> objectiveBoxTickIcons = new Dictionary<StageObjectiveType, Image>();
    private Dictionary<StageObjectiveType, Image> objectiveBoxCrossIcons = new Dictionary<StageObjectiveType, Image>();
    private Dictionary<StageObjectiveType, Image> objectiveFillFgs = new Dictionary<StageObjectiveType, Image>();
    /// <summary>
    /// Three star images per row, index 0 lit first (fill above 0.5) and index 2 last (above 0.9).
    /// </summary>
    private Dictionary<StageObjectiveType, Image[]> objectiveStarIcons = new Dictionary<StageObjectiveType, Image[]>();
    private Dictionary<StageObjectiveType, Image> objectiveImages = new Dictionary<StageObjectiveType, Image>();
    private Dictionary<StageObjectiveType, Text> objectiveTexts = new Dictionary<StageObjectiveType, Text>();
    private Dictionary<StageObjectiveType, Image> objectiveIcons = new Dictionary<StageObjectiveType, Image>();
    /// <summary>
    /// Each holds the first sound started for one star tier since the last UpdateScreen, so that
    /// tier's sound plays once per results screen even when several rows light the same star.
    /// </summary>
    private AudioSource audioStar1;
    private AudioSource audioStar2;
    private AudioSource audioStar3;

  // Accessors
    // -- none --

  // Unity Calls --------------------- ------------------------ ---------------------- ---------------------- ---------------------

    private void OnDisable()
    {
        // The themes are created lazily inside UpdateScreen's delayed callback, so either may
        // still be null when the panel is hidden.
        if (audioFailed != null)
        {
            audioFailed.VolumeFade(0.03f, 0, 0.5f);
        }
        if (audioVictory != null)
        {
            audioVictory.VolumeFade(0.03f, 0, 0.5f);
        }
    }// void OnDisable

  // Public Methods
    public void UpdateScreen(bool isAlive, int currentLevel, int currentStage, StageObjectivesProgress stageObjectives)
    {
        // Buttons stay hidden until a fill coroutine finishes and calls ShowButtonsAfterDelay.
        this.backToMenuButton.gameObject.SetActive(false);
        this.replayButton.gameObject.SetActive(false);
        this.nextStageButton.gameObject.SetActive(false);
        toBeContinuedImage.gameObject.SetActive(false);

        int starLevel = 0;
        // Read again after PassedStage records a win, so the next-world check counts this result.
        int totalNumberOfStars = Singleton<LocalSettings>.instance.progressData.GetTotalLevelStars(currentLevel);
        // A win needs both survival and completed objectives; dying with objectives done still
        // takes the failure branch.
        if (isAlive && stageObjectives.HasCompletedObjectives())
        {
            // Other scene audio is turned down before the theme starts.
            foreach (var au in FindObjectsOfType<AudioSource>())
            {
                if (au.clip != audioVictory)
                {
                    au.volume = 0;
                }
            }

            // The theme source is attached on the first win and reused on later ones, and it plays
            // only when music is enabled.
            Singleton<GameController>.instance.ExecuteAfter(0.05f, () =>
            {
                if (audioVictory == null)
                {
                    audioVictory = gameObject.Attach3DAudioSource(Sounds.ABDUCTOR_victory_theme);
                    audioVictory.spatialBlend = 0;
                }

                if (Singleton<LocalSettings>.instance.musicOn)
                {
                    audioVictory.volume = 0.7f;
                    audioVictory.Play();
                }
            }); // don't like having to do this, but sound isn't playing otherwise!!!!

            statusTitle.SetImage(Textures.LevelCompleteTitle);
            statusTitle.SetNativeSize();

            // Stars are computed here and recorded by PassedStage before the total is re-read, so
            // totalNumberOfStars includes this result.
            starLevel = stageObjectives.GetStarLevelBasedOnObjectives();
            Singleton<GameController>.instance.PassedStage(starLevel);
            totalNumberOfStars = Singleton<LocalSettings>.instance.progressData.GetTotalLevelStars(currentLevel);
            // Stages before the last of the level, and the last level's last stage ("to be
            // continued"), lead to the next stage; the last stage of other levels leads to the next
            // world only with enough stars, otherwise the button keeps its earlier handler.
            if (currentStage < GameController.NUMBER_OF_STAGES_PER_LEVEL - 1 || currentLevel == GameController.NUMBER_OF_LEVELS - 1)
            {                
                // Clearing first keeps handlers from stacking with the one added in
                // RegisterButtonCallbacks or by an earlier results screen.
                nextStageButton.ClearAllEvents();
                nextStageButton.AddEvent(NextStageClicked);
            }
            else if (totalNumberOfStars >= GameController.NUMBER_STARS_TO_ADVANCE_TO_NEXT_LEVEL)
            {
                nextStageButton.ClearAllEvents();
                nextStageButton.AddEvent(NextWorldClicked);
            }
        }
        else
        {
            // Failure mirrors the win path with the failure theme and title, and records no stars.
            foreach (var au in FindObjectsOfType<AudioSource>())
            {
                if (au.clip != audioFailed)
                {
                    au.volume = 0;
                }
            }

            Singleton<GameController>.instance.ExecuteAfter(0.05f, () =>
            {
                if (audioFailed == null)
                {
                    audioFailed = gameObject.Attach3DAudioSource(Sounds.ABDUCTOR_failure_theme);
                    audioFailed.spatialBlend = 0;
                }

                if (Singleton<LocalSettings>.instance.musicOn)
                {
                    audioFailed.volume = 1f;
                    audioFailed.Play();
                }
            }); // don't like having to do this, but sound isn't playing otherwise!!!!
        
            statusTitle.SetImage(Textures.LevelFailedTitle);
            statusTitle.SetNativeSize();
        }

        StageObjectiveType[] objectives = (StageObjectiveType[])Enum.GetValues(typeof(StageObjectiveType));

        // Every row is hidden first; the loop below re-shows only the objectives present in the
        // collected totals.
        foreach (StageObjectiveType type in objectives)
        {
            // None has no row in the objectives list, so indexing it would throw
            // KeyNotFoundException.
            if (type != StageObjectiveType.None)
            {
                objectiveGos[type].SetActive(false);
            }
        }

        // Reset before any coroutine starts, so bar-length comparisons and star sounds begin fresh
        // for this screen.
        barFillMaxAmount = 0;
        audioStar1 = audioStar2 = audioStar3 = null;

        foreach (KeyValuePair<StageObjectiveType, int> kvp in stageObjectives.GetTotalObjectivesCollected())
        {
            objectiveGos[kvp.Key].SetActive(true);

            // A row passes once its count reaches the one-star target, e.g. 5 collected against a
            // target of 5 shows the tick.
            bool passedLevel = kvp.Value >= stageObjectives.GetObjectiveStarLevelTarget(1,kvp.Key);

            // Each row overwrites these button positions, so the last row processed decides the
            // final layout.
            replayButton.transform.localPosition = new Vector3(passedLevel ? -80 : -40, replayButton.transform.localPosition.y,replayButton.transform.localPosition.z);
            backToMenuButton.transform.localPosition = new Vector3(passedLevel ? 0 : 42, backToMenuButton.transform.localPosition.y,backToMenuButton.transform.localPosition.z);
            colliderImage.color = new Color(colliderImage.color.r,colliderImage.color.g, colliderImage.color.b, passedLevel ? 0.7f : 0.7f);

            objectiveCompleteIcons[kvp.Key].SetImage(Textures.FillingBallIcon);
            objectiveBoxTickIcons[kvp.Key].gameObject.SetActive(passedLevel);
            objectiveBoxCrossIcons[kvp.Key].gameObject.SetActive(!passedLevel);

            float fillAmount = GetObjectiveFgFillAmount(kvp.Value,kvp.Key,stageObjectives);
            // Runs on the GameController instance, so the animation is tied to that object's
            // lifetime rather than this panel's.
            Singleton<GameController>.instance.StartCoroutine(FillObjectiveBarsCo(kvp.Key, kvp.Value, fillAmount, stageObjectives, passedLevel, isAlive, currentStage, totalNumberOfStars));
        }
    }// void UpdateScreen

  // Private Methods
    private IEnumerator FillObjectiveBarsCo(StageObjectiveType key, int value, float fillAmount, StageObjectivesProgress stageObjectives, bool passedLevel, bool isAlive, int currentStage, int totalLevelStars)
    {
        // barFillMaxAmount only grows as coroutines start; the fill sound plays for a bar only if
        // no earlier bar was longer, and stops when that bar ends, even if a later bar is longer.
        if (fillAmount > barFillMaxAmount)
        {
            barFillMaxAmount = fillAmount;
        }

        // The bar restarts from empty on every showing, even when the panel is reused.
        objectiveFillFgs[key].fillAmount = 0;
        objectiveFillFgs[key].SetImage(Textures.FillingBar);

        // MiscObject rows have their stars hidden by RegisterButtonCallbacks, so star updates are
        // skipped for them.
        if (key != StageObjectiveType.MiscObject)
        {
            ResetStarPops(key);
        }

        AudioSource audioFill = null;
        // A zero target gets no sound, and the loop below never runs, so that coroutine reaches
        // ShowButtonsAfterDelay immediately.
        if (fillAmount != 0 && barFillMaxAmount == fillAmount)
        {
            audioFill = Singleton<SoundManager>.instance.Play2D(Sounds.ABDUCTOR_star_meter, 0.35f);
        }

        // Rises 0.01 per physics step, e.g. a target of 0.575 takes 58 steps and ends at about
        // 0.58.
        while (objectiveFillFgs[key].fillAmount < fillAmount)
        {
            objectiveFillFgs[key].fillAmount += 0.01f;

            if (key != StageObjectiveType.MiscObject)
            {
                SetStarPops(objectiveFillFgs[key].fillAmount, key);
            }
            yield return new WaitForFixedUpdate();
        }

        if (audioFill != null)
        {
            audioFill.Stop();
        }

        // After filling, the icon and bar switch to their completed or uncompleted images based on
        // the one-star target.
        objectiveCompleteIcons[key].SetImage(passedLevel ? Textures.CompletedBallIcon : Textures.UncompletedBallIcon);
        objectiveFillFgs[key].SetImage(GetFillBarEndImage(value, key, stageObjectives));

        // Every coroutine calls this; the first to finish reveals the buttons and later calls
        // repeat the same state.
        ShowButtonsAfterDelay(isAlive, currentStage, totalLevelStars, stageObjectives);
    }// void FillObjectiveBarsCo

    private void ShowButtonsAfterDelay(bool isAlive, int currentStage, int totalLevelStars, StageObjectivesProgress stageObjectives)
    {
        this.backToMenuButton.gameObject.SetActive(true);
        this.replayButton.gameObject.SetActive(true);

        // On a win the next button is always shown. It is clickable for earlier stages, or on the
        // last stage with enough stars; otherwise it is shown but its Button component is
        // disabled.
        if (isAlive && stageObjectives.HasCompletedObjectives())
        {
            if (currentStage < GameController.NUMBER_OF_STAGES_PER_LEVEL - 1)
            {   
                nextStageButton.gameObject.SetActive(true);
                nextStageButton.enabled = true;
            }
            else if (totalLevelStars >= GameController.NUMBER_STARS_TO_ADVANCE_TO_NEXT_LEVEL)
            {
                nextStageButton.gameObject.SetActive(true);
                nextStageButton.enabled = true;
            }
            else
            {
                nextStageButton.gameObject.SetActive(true);
                nextStageButton.enabled = false;
            }
        }
        else
        {
            nextStageButton.gameObject.SetActive(false);
        }
    }//void ShowButtonsAfterDelay

    private void ResetStarPops(StageObjectiveType key)
    {
        // Returns all three stars to the unlit image before the bar starts rising.
        for (int i = 0; i < 3; ++i)
        {
            objectiveStarIcons[key][i].SetImage(Textures.LevelFinishedStarIcon);
            objectiveStarIcons[key][i].SetNativeSize();
        }
    }// void ResetStarPops

    private void SetStarPops(float fillAmount, StageObjectiveType key)
    {
        // The thresholds sit between the fill levels from GetObjectiveFgFillAmount: 0.575 lights
        // star 0, 0.795 lights stars 0–1, and 1 lights all three. Because the bar climbs in 0.01
        // steps, the stars light one after another.
        if (fillAmount > 0.9f)
        {
            // The sprite check makes each star pulse and swap only once, although this runs on
            // every fill step above its threshold.
            if (objectiveStarIcons[key][2].sprite != Textures.LevelFinishedStarLitIcon)
            {
                if (audioStar1 == null)
                {
                    audioStar1 = Singleton<SoundManager>.instance.Play2D(Sounds.ABDUCTOR_star3, 0.35f);
                }

                PulseIcon(objectiveStarIcons[key][2].gameObject);
                objectiveStarIcons[key][2].SetImage(Textures.LevelFinishedStarLitIcon);
                objectiveStarIcons[key][2].SetNativeSize();
            }
        }
        else if (fillAmount > 0.75f)
        {
            if (objectiveStarIcons[key][1].sprite != Textures.LevelFinishedStarLitIcon)
            {
                if (audioStar2 == null)
                {
                    audioStar2 = Singleton<SoundManager>.instance.Play2D(Sounds.ABDUCTOR_star2, 0.35f);
                }

                PulseIcon(objectiveStarIcons[key][1].gameObject);
                objectiveStarIcons[key][1].SetImage(Textures.LevelFinishedStarLitIcon);
                objectiveStarIcons[key][1].SetNativeSize();
            }
        }
        else if (fillAmount > 0.5f)
        {
            if (objectiveStarIcons[key][0].sprite != Textures.LevelFinishedStarLitIcon)
            {
                if (audioStar3 == null)
                {
                    audioStar3 = Singleton<SoundManager>.instance.Play2D(Sounds.ABDUCTOR_star1, 0.35f);
                }

                PulseIcon(objectiveStarIcons[key][0].gameObject);
                objectiveStarIcons[key][0].SetImage(Textures.LevelFinishedStarLitIcon);
                objectiveStarIcons[key][0].SetNativeSize();
            }
        }
    }

    private float GetObjectiveFgFillAmount(int amount, StageObjectiveType stageObjectiveType, StageObjectivesProgress stageObjectives)
    {
        // MiscObject bars are linear up to the one-star target and then full, e.g. 3 of 4 fills to
        // 0.75.
        if (stageObjectiveType == StageObjectiveType.MiscObject)
        {
            if (amount < stageObjectives.GetObjectiveStarLevelTarget(1, stageObjectiveType))
            {
                return amount / (float)stageObjectives.GetObjectiveStarLevelTarget(1, stageObjectiveType);
            }
            return 1;
        }
        else
        {
            if (amount < stageObjectives.GetObjectiveStarLevelTarget(1, stageObjectiveType))
            {
                // Below one star the bar is scaled into 0–0.45, staying under the first star
                // threshold of 0.5, e.g. 2 of 4 gives 0.225.
                return amount / (float)stageObjectives.GetObjectiveStarLevelTarget(1, stageObjectiveType) * 0.45f;
            }
            else if (amount < stageObjectives.GetObjectiveStarLevelTarget(2, stageObjectiveType))
            {
                // These fixed values land just past each star threshold: one star 0.575, two stars
                // 0.795, and all three at 1.
                return 0.575f;
            }
            else if (amount < stageObjectives.GetObjectiveStarLevelTarget(3, stageObjectiveType))
            {
                return 0.795f;
            }
            return 1;                
        }
    }// float GetObjectiveFgFillAmount

    private Sprite GetFillBarEndImage(int amount, StageObjectiveType stageObjectiveType, StageObjectivesProgress stageObjectives)
    {
        // The end image depends only on reaching the one-star target, the same test that sets the
        // row's tick or cross.
        if (amount < stageObjectives.GetObjectiveStarLevelTarget(1, stageObjectiveType))
        {
            return Textures.IncompleteBar;
        }
        return Textures.CompleteBar;
    }// Sprite GetFillBarEndImage

    private IEnumerator FillObjectiveBarCo(Image fg, float fillAmount)
    {
        float value = 0;
        while(value < fillAmount)
        {
            fg.fillAmount = value;
            value += Time.deltaTime;
            yield return new WaitForFixedUpdate();
        }
        fg.fillAmount = fillAmount;
    }//void FillObjectiveBarCo
    
    protected override void RegisterButtonCallbacks()
    {
        nextStageButton = GetButton(StageEndedPanelElementEnum.B_NEXT_STAGE);
        // This is the default handler; UpdateScreen may clear it and wire NextStageClicked or
        // NextWorldClicked instead.
        nextStageButton.AddEvent(NextStageClicked);

        replayButton = GetButton(StageEndedPanelElementEnum.B_REPLAY_STAGE);
        replayButton.AddEvent(ReplayStageClicked);

        backToMenuButton = GetButton(StageEndedPanelElementEnum.B_BACK_TO_LEVELS);
        backToMenuButton.AddEvent(BackToLevelsClicked);

        toBeContinuedReplayButton = GetButton(StageEndedPanelElementEnum.B_TO_BE_CONTINUED_RETRY);
        toBeContinuedReplayButton.AddEvent(ReplayStageClicked);

        toBeContinuedBackToMenuButton = GetButton(StageEndedPanelElementEnum.B_TO_BE_CONTINUED_MENU);
        toBeContinuedBackToMenuButton.AddEvent(BackToLevelsClicked);

        toBeContinuedImage = GetImage(StageEndedPanelElementEnum.I_TO_BE_CONTINUED);
        toBeContinuedImage.gameObject.SetActive(false);

        statusTitle = GetImage(StageEndedPanelElementEnum.I_STATUS);
        colliderImage = GetImage(StageEndedPanelElementEnum.I_COLLIDER);

        StageObjectiveType[] objectives = (StageObjectiveType[])Enum.GetValues(typeof(StageObjectiveType));
        
        GameObject goParent = GetGameObject(StageEndedPanelElementEnum.G_OBJECTIVES);
        // Starts at 1 so the enum's first value gets no row, so children under G_OBJECTIVES must
        // follow the enum's value order from its second value on. A child beyond the last value
        // would index past the array.
        int index = 1;
        foreach (Transform child in goParent.transform)
        {
            objectiveGos[objectives[index]] = child.gameObject;

            // Each row must contain children named I_Icon, I_Tick, I_Cross, I_Fg and I_Star1–3, or
            // GetComponent is called on a missing child.
            objectiveCompleteIcons[objectives[index]] = child.FindChild("I_Icon").GetComponent<Image>();
            objectiveBoxTickIcons[objectives[index]] = child.FindChild("I_Tick").GetComponent<Image>();
            objectiveBoxCrossIcons[objectives[index]] = child.FindChild("I_Cross").GetComponent<Image>();
            objectiveFillFgs[objectives[index]] = child.FindChild("I_Fg").GetComponent<Image>();

            objectiveStarIcons[objectives[index]] = new Image[3];
            objectiveStarIcons[objectives[index]][0] = child.FindChild("I_Star1").GetComponent<Image>();
            objectiveStarIcons[objectives[index]][1] = child.FindChild("I_Star2").GetComponent<Image>();
            objectiveStarIcons[objectives[index]][2] = child.FindChild("I_Star3").GetComponent<Image>();

            // MiscObject has no star rating, so its stars are hidden here and skipped by the fill
            // coroutine.
            if ( objectives[index] == StageObjectiveType.MiscObject)
            {
                objectiveStarIcons[objectives[index]][0].gameObject.SetActive(false);
                objectiveStarIcons[objectives[index]][1].gameObject.SetActive(false);
                objectiveStarIcons[objectives[index]][2].gameObject.SetActive(false);
            }

            ++index;
        }
    }//void RegisterButtonCallbacks

    private void NextStageClicked()
    {
        Singleton<SoundManager>.instance.Play2D(Sounds.ABDUCTOR_UI_click, 1f);
        Singleton<GameController>.instance.CheckShowAd();
        // On the final stage of the final level there is no next stage, so the "to be continued"
        // image is shown instead of advancing.
        if (Singleton<GameController>.instance.currentLevel == GameController.NUMBER_OF_LEVELS - 1 && Singleton<GameController>.instance.currentStage == GameController.NUMBER_OF_STAGES_PER_LEVEL - 1)
        {
            toBeContinuedImage.gameObject.SetActive(true);
        }
        else
        {
            toBeContinuedImage.gameObject.SetActive(false);
            Singleton<GameController>.instance.NextStage();
        }
    }//void NextStageClicked

    private void NextWorldClicked()
    {
        Singleton<SoundManager>.instance.Play2D(Sounds.ABDUCTOR_UI_click, 1f);
        // Each button handler asks GameController about an ad before performing its action.
        Singleton<GameController>.instance.CheckShowAd();
        Singleton<GameController>.instance.NextLevel();
    }//void NextWorldClicked

    private void ReplayStageClicked()
    {
        Singleton<SoundManager>.instance.Play2D(Sounds.ABDUCTOR_UI_click, 1f);
        Singleton<GameController>.instance.CheckShowAd();
        Singleton<GameController>.instance.ReplayLevel();
    }//void ReplayStageClicked

    private void BackToLevelsClicked()
    {
        Singleton<SoundManager>.instance.Play2D(Sounds.ABDUCTOR_UI_click, 1f);
        Singleton<GameController>.instance.CheckShowAd();
        Singleton<GameController>.instance.BackToLevelScreen();
    }//void BackToLevelsClicked

    private void PulseIcon(GameObject go)
    {
        StartCoroutine(PulseIconCo(go));
    }

    private IEnumerator PulseIconCo(GameObject go)
    {
        // Starting from unit scale avoids compounding if a pulse restarts on an icon
        // mid-animation.
        go.transform.localScale = Vector3.one;

        yield return new WaitForFixedUpdate();

        for (int i = 0; i < 10; ++i)
        {
            // Five steps up by 0.1 reach 1.5 and five steps down return to about 1.0; the final
            // assignment removes float drift. Z is left unchanged.
            float speed = i < 5 ? 0.1f : -0.1f;
            go.transform.localScale += new Vector3(speed,speed,0);
            yield return new WaitForFixedUpdate();
        }
        go.transform.localScale = Vector3.one;
    }
}// class StageEndedPanel
