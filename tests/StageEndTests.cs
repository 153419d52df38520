/*
 * Plays stages through the GameTest script commands and checks what happens when they end. It
 * checks which title, bars and stars the end panel shows, what goes into PlayerPrefs, and where
 * Replay, Next and the to-be-continued buttons lead. It also checks what pausing freezes and how
 * often ads appear. The private helpers capture figures directly through
 * GameController.DestroyBeamableObject rather than flying the beam. Progress builds a
 * StageObjectivesProgress by hand, so the end panel can be shown with chosen counts and no stage
 * played.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Advertisements;
using UnityEngine.UI;
using Xunit;

/// <summary>Stage end, pause, ads and saved progress.</summary>
public class StageEndTests : GameTest
{
    /// <summary>
    /// Read from UI.instance on every access rather than stored, so it follows whatever panel the
    /// UI holds after a Restart.
    /// </summary>
    static StageEndedPanel EndPanel { get { return UI.instance.GetPanel<StageEndedPanel>(); } }

    /// <summary>Captures up to count figures of the stage as the beam does.</summary>
    void Capture(int count)
    {
        // The list is copied before the loop, so the walk goes over a snapshot while figures are
        // destroyed. Take stops at count or at the end of the list, whichever comes first.
        foreach (SpacemanAI figure in GameController.instance.GetSpacemanAis().ToList().Take(count))
        {
            GameController.instance.DestroyBeamableObject(figure);
        }
        // The short wait lets the game handle the captures before the caller checks anything.
        Run("wait 0.1");
    }

    /// <summary>Captures every figure and misc object as they come until the stage ends (all three stars stop the timer), then lets the bars fill.</summary>
    void CaptureAllUntilStageEnds()
    {
        // Bounded to 40 one-second passes, so a stage that never ends stops the loop instead of
        // hanging. Each pass also takes the misc objects, which some rows of the objectives count.
        for (int i = 0; i < 40 && !Shown<StageEndedPanel>(); i++)
        {
            Capture(99);
            foreach (MiscObjectController misc in GameController.instance.GetMiscObjects().ToList())
            {
                GameController.instance.DestroyBeamableObject(misc);
            }
            Run("wait 1");
        }
        Run("wait 3");
    }

    /// <summary>Saves a level's stages as unlocked with these stars, as ProgressData reads them, and restarts.</summary>
    void SaveLevel(int level, params int[] stars)
    {
        PlayerPrefs.SetInt("Level" + level + "Unlocked", 1);
        for (int s = 0; s < stars.Length; s++)
        {
            // Stage keys are zero-based: stars[0] belongs to the stage clicked as Stage1, which
            // loads Level0Stage0.
            PlayerPrefs.SetInt("Level" + level + "Stage" + s + "Unlocked", 1);
            PlayerPrefs.SetInt("Level" + level + "Stage" + s + "StarLevel", stars[s]);
        }
        Restart();
    }

    static Image Row(StageObjectiveType type, string child)
    {
        // Rows are named after StageObjectiveType values, so the type's ToString locates the row.
        // The child name then picks its bar, star, tick or cross image.
        return EndPanel.transform.Search(type.ToString()).FindChild(child).GetComponent<Image>();
    }

    static int LitStars(StageObjectiveType type)
    {
        // Counts how many of the images I_Star1 to I_Star3 carry the lit star sprite.
        return Enumerable.Range(1, 3).Count(i => Row(type, "I_Star" + i).sprite == Textures.LevelFinishedStarLitIcon);
    }

    static AudioSource Theme(AudioClip clip)
    {
        // First throws when no AudioSource on the SoundManager has that clip, so a missing theme
        // fails the test at that point.
        return SoundManager.instance.GetComponents<AudioSource>().First(s => s.clip == clip);
    }

    [Fact]
    public void WinningSavesBetterStarsUnlocksTheNextStageAndLeadsOn()
    {
        // Capturing everything reaches three stars on the spaceman row, which ends the stage
        // early, so the bar is full and the saved star level is 3.
        PlayStage();
        CaptureAllUntilStageEnds();
        Assert.True(Shown<StageEndedPanel>());
        Assert.Same(Textures.LevelCompleteTitle, Element<Image>(EndPanel, "I_STATUS").sprite);
        // The upper bound leaves a small margin above a full bar.
        Assert.InRange(Row(StageObjectiveType.Spaceman, "I_Fg").fillAmount, 1f, 1.011f);
        Assert.Equal(3, LitStars(StageObjectiveType.Spaceman));
        Assert.Equal(3, PlayerPrefs.GetInt("Level0Stage0StarLevel"));
        Assert.Equal(1, PlayerPrefs.GetInt("Level0Stage1Unlocked"));

        // Replay, and a one-star win keeps the three saved stars.
        Run("click B_REPLAY_STAGE", "wait 12");
        Assert.Equal(0, GameController.instance.currentStage);
        Assert.True(Shown<GamePanel>());
        // Three captures meet only the one-star target, and waiting 62 s lets the 60 s timer run
        // out so the stage ends on time.
        Capture(3);
        Run("wait 62");
        Assert.Same(Textures.LevelCompleteTitle, Element<Image>(EndPanel, "I_STATUS").sprite);
        Assert.Equal(1, LitStars(StageObjectiveType.Spaceman));
        // The lower one-star result does not overwrite the saved 3.
        Assert.Equal(3, PlayerPrefs.GetInt("Level0Stage0StarLevel"));

        Run("click B_NEXT_STAGE", "wait 6");
        // Next loads the scene of stage index 1 and opens on the objectives panel.
        Assert.Equal("Level0Stage1", Application.loadedLevelName);
        Assert.True(Shown<CollectObjectivesPanel>());
        Assert.False(Shown<StageEndedPanel>());
    }

    [Fact]
    public void TooFewCapturesOrADeadSaucerFailTheStageAndSaveNothing()
    {
        PlayStage();
        // Two captures stay below the one-star target of 3, so the stage is failed when the timer
        // runs out.
        Capture(2);
        Run("wait 62");
        Assert.True(Shown<StageEndedPanel>());
        Assert.Same(Textures.LevelFailedTitle, Element<Image>(EndPanel, "I_STATUS").sprite);
        Assert.True(Row(StageObjectiveType.Spaceman, "I_Cross").gameObject.activeSelf);
        Assert.False(Row(StageObjectiveType.Spaceman, "I_Tick").gameObject.activeSelf);
        // A failed stage hides Next.
        Assert.False(Element<Button>(EndPanel, "B_NEXT_STAGE").gameObject.activeSelf);

        // Replay, meet the objective, then two heavy hits take the shield and the health.
        Run("click B_REPLAY_STAGE", "wait 12");
        Capture(3);
        // The loop stops as soon as the panel shows, so one rock that already ends the stage is
        // not followed by a second.
        for (int i = 0; i < 2 && !Shown<StageEndedPanel>(); i++)
        {
            SpaceshipController saucer = GameController.instance.GetSpaceshipController();
            // Each rock is a copy of the first sky-object prefab, placed on the saucer and sent
            // downward into it.
            GameObject rock = (GameObject)Object.Instantiate(Prefabs.SkyObjects[0], saucer.transform.position, Quaternion.identity);
            rock.GetComponent<SkyObject>().Spawn(1000f, 0f, Vector3.down);
            Run("wait 0.2");
        }
        Assert.True(Shown<StageEndedPanel>());
        Run("wait 3");
        Assert.Same(Textures.LevelFailedTitle, Element<Image>(EndPanel, "I_STATUS").sprite);
        // Neither the failed first try nor the lost second one writes a star level or unlocks the
        // next stage.
        Assert.False(PlayerPrefs.HasKey("Level0Stage0StarLevel"));
        Assert.False(PlayerPrefs.HasKey("Level0Stage1Unlocked"));
    }

    [Fact]
    public void PauseFreezesTheGameAndResumeCloseAndExitLeaveIt()
    {
        PlayStage();
        // Three seconds into play, the timer text and figure positions are recorded so they can be
        // compared with the paused state.
        Run("wait 3");
        Text timer = Element<Text>(UI.instance.GetPanel<GamePanel>(), "T_LEVEL_TIMER");
        List<Vector3> figures = GameController.instance.GetSpacemanAis().Select(f => f.transform.position).ToList();
        string time = timer.text;

        Run("click B_PAUSE", "wait 3");
        Assert.True(Shown<PausePanel>());
        // While paused, the timer text, every figure's position and the stopped theme all stay as
        // they were.
        Assert.Equal(time, timer.text);
        Assert.Equal(figures, GameController.instance.GetSpacemanAis().Select(f => f.transform.position).ToList());
        Assert.False(Theme(Sounds.ABDUCTOR_grey_theme).isPlaying);

        PausePanel pause = UI.instance.GetPanel<PausePanel>();
        // Each press flips LocalSettings.useJoystick. The button shows the tilt text while the
        // joystick is on and the joystick text while it is off.
        Run("click B_MOVEMENT");
        Assert.True(LocalSettings.instance.useJoystick);
        Assert.Same(Textures.PauseMovementTiltText, Element<Image>(pause, "B_MOVEMENT").sprite);
        Run("click B_MOVEMENT");
        Assert.False(LocalSettings.instance.useJoystick);
        Assert.Same(Textures.PauseMovementJoystickText, Element<Image>(pause, "B_MOVEMENT").sprite);

        Run("click B_RESUME", "wait 2");
        Assert.False(Shown<PausePanel>());
        Assert.True(Theme(Sounds.ABDUCTOR_grey_theme).isPlaying);
        // After two seconds of play following Resume, the timer has moved on from the recorded
        // text.
        Assert.NotEqual(time, timer.text);

        // Close ends the pause the same way Resume does: time scale goes back to 1 and the theme
        // plays again.
        Run("click B_PAUSE", "click B_CLOSE", "wait 1");
        Assert.False(Shown<PausePanel>());
        Assert.Equal(1f, Time.timeScale);
        Assert.True(Theme(Sounds.ABDUCTOR_grey_theme).isPlaying);

        // Exit takes the stage down: the saucer is gone, the level select shows and the time scale
        // is back at 1.
        Run("click B_PAUSE", "click B_EXIT", "wait 1");
        Assert.True(Shown<LevelSelectPanel>());
        Assert.False(Shown<GamePanel>());
        Assert.True(GameController.instance.GetSpaceshipController() == null);
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void EveryThirdExitOrStageEndChoiceShowsAnAd()
    {
        PlayStage();
        // Two pause exits, with a stage entered between them, are the first two counted choices,
        // so no ad has shown yet.
        Run("click B_PAUSE", "click B_EXIT", "click Stage1", "wait 12", "click B_PAUSE", "click B_EXIT");
        Assert.Equal(0, Advertisement.ShownCount);
        // Seventy-two seconds cover the twelve from the level select into play plus the 60 s
        // timer, so the stage ends on its own. Replay is then the third choice and shows the first
        // ad.
        Run("click Stage1", "wait 72", "click B_REPLAY_STAGE");
        Assert.Equal(1, Advertisement.ShownCount);
        // Six stages played in one run: the sixth choice shows the second ad.
        Run("wait 12", "click B_PAUSE", "click B_EXIT", "click Stage1", "wait 12", "click B_PAUSE", "click B_EXIT");
        Assert.Equal(1, Advertisement.ShownCount);
        Run("click Stage1", "wait 12", "click B_PAUSE", "click B_EXIT");
        Assert.Equal(2, Advertisement.ShownCount);
    }

    [Fact]
    public void CheckShowAdCountsEveryThirdCall()
    {
        // The ad count after each of seven calls: the third and the sixth call each add one ad,
        // and the seventh adds none.
        int[] expected = { 0, 0, 1, 1, 1, 2, 2 };
        foreach (int ads in expected)
        {
            GameController.instance.CheckShowAd();
            Assert.Equal(ads, Advertisement.ShownCount);
        }
    }

    [Fact]
    public void StarsAndUnlockedStagesShowAfterARestart()
    {
        // A one-star win saves stars and unlocks, and after Restart the level select builds itself
        // from them. Stage1 shows one star, Stage2 shows without its lock, and Stage3 stays
        // hidden.
        PlayStage();
        Capture(3);
        Run("wait 62");
        Restart();
        Run("click B_START");
        LevelSelectPanel select = UI.instance.GetPanel<LevelSelectPanel>();
        Assert.Same(Textures.StageStars[1], Element<Image>(select, "Star1").sprite);
        Assert.True(Element<Button>(select, "Stage2").gameObject.activeSelf);
        Assert.False(Element<Image>(select, "Lock2").gameObject.activeSelf);
        Assert.False(Element<Button>(select, "Stage3").gameObject.activeSelf);
    }

    /// <summary>A stand-in for a captured figure of one objective type.</summary>
    sealed class Captured : BeamableObject
    {
        public bool IsGettingBeamed { get; set; }
        public Transform MyTransform { get { return null; } }
        public float Weight { get { return 1; } }
        public StageObjectiveType ObjectiveType { get; set; }
        public Coroutine Coroutine_GettingBeamed { get; set; }
        public bool IsInteractable() { return true; }
        public void GettingBeamed() { }
        public void StoppedGettingBeamed() { }
        public void DestroyObject() { }
    }

    static StageObjectivesProgress Progress(params (StageObjectiveType type, int captured)[] rows)
    {
        // Every row gets the same targets of 3, 5 and 7. Each capture is counted by feeding
        // UpdateProgress one item of that row's type.
        StageObjectivesProgress progress = new StageObjectivesProgress();
        progress.SetObjectives(rows.Select(r => new StageObjectives { objectiveType = r.type, oneStar = 3, twoStars = 5, threeStars = 7 }).ToList());
        foreach (var row in rows)
        {
            for (int i = 0; i < row.captured; i++)
            {
                progress.UpdateProgress(new Captured { ObjectiveType = row.type });
            }
        }
        return progress;
    }

    [Fact]
    public void BarsFillToTheirTargetsAndLightOneStarPerTarget()
    {
        // Against targets 3/5/7, 2 spacemen fill about 0.3 with no star, 3 scientists about 0.58
        // with one, and 5 engineers about 0.8 with two. One misc object fills a third of its bar.
        // This set shows the failed title, while the next set, with its rows at their targets,
        // shows the complete one.
        StageObjectivesProgress progress = Progress((StageObjectiveType.Spaceman, 2), (StageObjectiveType.Scientist, 3), (StageObjectiveType.Engineer, 5), (StageObjectiveType.MiscObject, 1));
        UI.instance.ShowPanel<StageEndedPanel>(p => p.UpdateScreen(true, 0, 0, progress));
        Run("wait 3");
        Assert.InRange(Row(StageObjectiveType.Spaceman, "I_Fg").fillAmount, 0.3f, 0.311f);
        Assert.InRange(Row(StageObjectiveType.Scientist, "I_Fg").fillAmount, 0.575f, 0.586f);
        Assert.InRange(Row(StageObjectiveType.Engineer, "I_Fg").fillAmount, 0.795f, 0.806f);
        Assert.InRange(Row(StageObjectiveType.MiscObject, "I_Fg").fillAmount, 1 / 3f, 0.344f);
        Assert.Equal(new[] { 0, 1, 2 }, new[] { StageObjectiveType.Spaceman, StageObjectiveType.Scientist, StageObjectiveType.Engineer }.Select(LitStars));
        Assert.Same(Textures.IncompleteBar, Row(StageObjectiveType.Spaceman, "I_Fg").sprite);
        Assert.Same(Textures.CompleteBar, Row(StageObjectiveType.Scientist, "I_Fg").sprite);
        Assert.Same(Textures.LevelFailedTitle, Element<Image>(EndPanel, "I_STATUS").sprite);

        // Seven spacemen reach the three-star target and three misc objects fill their bar. The
        // scientist row is absent from these objectives and stays hidden.
        progress = Progress((StageObjectiveType.Spaceman, 7), (StageObjectiveType.MiscObject, 3));
        UI.instance.ShowPanel<StageEndedPanel>(p => p.UpdateScreen(true, 0, 0, progress));
        Run("wait 3");
        Assert.InRange(Row(StageObjectiveType.Spaceman, "I_Fg").fillAmount, 1f, 1.011f);
        Assert.InRange(Row(StageObjectiveType.MiscObject, "I_Fg").fillAmount, 1f, 1.011f);
        Assert.Equal(3, LitStars(StageObjectiveType.Spaceman));
        Assert.False(Row(StageObjectiveType.Scientist, "I_Fg").gameObject.activeInHierarchy);
        Assert.Same(Textures.LevelCompleteTitle, Element<Image>(EndPanel, "I_STATUS").sprite);
    }

    [Fact]
    public void Stage10LeadsToTheNextLevelAt16StarsAndTheLastOneIsToBeContinued()
    {
        // 12 stars before and 3 from this win: 15, Next shows but can't be clicked.
        SaveLevel(0, 2, 2, 2, 2, 2, 1, 1, 0, 0, 0);
        PlayStage("Stage10");
        CaptureAllUntilStageEnds();
        Button next = Element<Button>(EndPanel, "B_NEXT_STAGE");
        Assert.True(next.gameObject.activeSelf);
        Assert.False(next.enabled);
        Assert.Equal(0, PlayerPrefs.GetInt("Level1Unlocked"));

        // 13 and 3: 16, Next leads to the next level's first stage, now unlocked.
        SaveLevel(0, 2, 2, 2, 2, 2, 2, 1, 0, 0, 0);
        PlayStage("Stage10");
        CaptureAllUntilStageEnds();
        Assert.Equal(1, PlayerPrefs.GetInt("Level1Unlocked"));
        Run("click B_NEXT_STAGE", "wait 6");
        Assert.Equal("Level1Stage0", Application.loadedLevelName);
        Assert.Equal(1, GameController.instance.currentLevel);

        // The last stage of the last level: "to be continued", whose retry replays the stage.
        SaveLevel(3, 2, 2, 2, 2, 2, 2, 2, 2, 0, 0);
        PlayStage("Stage10");
        CaptureAllUntilStageEnds();
        Image end = Element<Image>(EndPanel, "I_TO_BE_CONTINUED");
        // The to-be-continued image stays hidden until Next is pressed on this last stage.
        Assert.False(end.gameObject.activeSelf);
        Run("click B_NEXT_STAGE");
        Assert.True(end.gameObject.activeInHierarchy);
        Run("click B_TO_BE_CONTINUED_RETRY", "wait 6");
        // Retry reloads the same stage, at level index 3 and stage index 9.
        Assert.Equal(new[] { 3, 9 }, new[] { GameController.instance.currentLevel, GameController.instance.currentStage });
        Assert.True(Shown<CollectObjectivesPanel>());
        // Showing the end panel again for a failed stage hides the to-be-continued image.
        UI.instance.ShowPanel<StageEndedPanel>(p => p.UpdateScreen(false, 3, 9, Progress((StageObjectiveType.Spaceman, 0))));
        Assert.False(end.gameObject.activeInHierarchy);

        // Its menu button goes back to the level select at level 4, with the menu music.
        Restart();
        PlayStage("Stage10");
        CaptureAllUntilStageEnds();
        Run("click B_NEXT_STAGE", "click B_TO_BE_CONTINUED_MENU", "wait 1");
        Assert.True(Shown<StartPanel>());
        Assert.True(Shown<LevelSelectPanel>());
        // Sprite index 3 of the level numbers is the fourth level.
        Assert.Same(Textures.LevelSelectLevelNumbers[3], Element<Image>(UI.instance.GetPanel<LevelSelectPanel>(), "I_LEVEL_NUMBER").sprite);
        Assert.True(Theme(Sounds.ABDUCTOR_main_theme).isPlaying);
    }
}
