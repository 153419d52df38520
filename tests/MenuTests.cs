/*
 * Clicks through the menus with GameHost and checks the panels, sprites, PlayerPrefs keys,
 * progress data and audio volumes that result. Settings that must last are written, then Restart
 * brings the game up again on the same PlayerPrefs file and the rebuilt UI is read back.
 * EffectSources and MusicSources split every AudioSource in the scene by clip name against the
 * theme list, so the sound switch and the music switch can each be checked against their own
 * sources.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MenuTests : GameTest
{
    [Fact]
    public void LaunchShowsTheMainMenuAloneWithTheSavedSettings()
    {
        // At launch only the start panel is active, and both switches show MenuOnText, the state
        // used when nothing is saved.
        Assert.True(Shown<StartPanel>());
        Assert.False(Shown<LevelSelectPanel>());
        Assert.False(Shown<GamePanel>());
        Assert.False(Shown<PausePanel>());
        Assert.Equal(Textures.MenuOnText, Element<UnityEngine.UI.Image>(UI.instance.GetPanel<StartPanel>(), "B_SOUND").sprite);
        Assert.Equal(Textures.MenuOnText, Element<Image>(UI.instance.GetPanel<StartPanel>(), "B_MUSIC").sprite);
    }

    [Fact]
    public void SoundAndMusicSwitchesSaveMuteRestoreAndSurviveARestart()
    {
        StartPanel start = UI.instance.GetPanel<StartPanel>();
        // One click turns sound off: the flag, the "SoundOn" key, the images on both panels and
        // every effect source's volume all change. The key is read with a default of 1, so a
        // missing key fails.
        Run("click B_SOUND");
        Assert.False(LocalSettings.instance.soundOn);
        Assert.Equal(0, PlayerPrefs.GetInt("SoundOn", 1));
        Assert.Equal(Textures.MenuOffText, Element<Image>(start, "B_SOUND").sprite);
        Assert.Equal(Textures.PauseSoundOffText, Element<Image>(UI.instance.GetPanel<PausePanel>(), "B_SOUND").sprite);
        Assert.All(EffectSources(), s => Assert.Equal(0f, s.volume));

        Run("click B_SOUND");
        Assert.True(LocalSettings.instance.soundOn);
        Assert.Equal(Textures.PauseSoundOnText, Element<Image>(UI.instance.GetPanel<PausePanel>(), "B_SOUND").sprite);
        Assert.All(EffectSources(), s => Assert.True(s.volume > 0f));

        Run("click B_MUSIC");
        Assert.False(LocalSettings.instance.musicOn);
        Assert.Equal(0, PlayerPrefs.GetInt("MusicOn", 1));
        Assert.Equal(Textures.MenuOffText, Element<Image>(start, "B_MUSIC").sprite);
        // NotEmpty keeps the All checks below from passing on an empty list.
        Assert.NotEmpty(MusicSources());
        Assert.All(MusicSources(), s => Assert.Equal(0f, s.volume));
        Run("click B_MUSIC");
        Assert.True(LocalSettings.instance.musicOn);
        Assert.All(MusicSources(), s => Assert.True(s.volume > 0f));

        // Both switches are off before the restart; after it, the images and the music volume must
        // come back from PlayerPrefs.
        Run("click B_SOUND", "click B_MUSIC");
        Assert.Empty(EngineHost.Exceptions);
        Restart();
        start = UI.instance.GetPanel<StartPanel>();
        Assert.Equal(Textures.MenuOffText, Element<Image>(start, "B_SOUND").sprite);
        Assert.Equal(Textures.MenuOffText, Element<Image>(start, "B_MUSIC").sprite);
        Assert.Equal(Textures.PauseSoundOffText, Element<Image>(UI.instance.GetPanel<PausePanel>(), "B_SOUND").sprite);
        Assert.All(MusicSources(), s => Assert.Equal(0f, s.volume));
    }

    [Fact]
    public void LevelSelectBrowsesLevelsWithLocksAndSavedStars()
    {
        Run("click B_START");
        LevelSelectPanel panel = UI.instance.GetPanel<LevelSelectPanel>();
        Assert.True(Shown<LevelSelectPanel>());
        AssertLevelShown(panel, 0, 1);
        // With no progress only Stage1 is unlocked: Stage2 must be refused with an error, which
        // Execute returns without failing, and nothing starts loading.
        Assert.Contains("error:", Execute("click Stage2"));
        Assert.False(Shown<LoadingPanel>());

        // Left on the first level stays there; four clicks to the right end on index 3, so the
        // last click does not move past it, and that level has no stage unlocked.
        Run("click B_LEVEL_LEFT");
        AssertLevelShown(panel, 0, 1);
        Run("click B_LEVEL_RIGHT", "click B_LEVEL_RIGHT", "click B_LEVEL_RIGHT", "click B_LEVEL_RIGHT");
        AssertLevelShown(panel, 3, 0);
        Run("click B_CLOSE");
        Assert.False(Shown<LevelSelectPanel>());
        Assert.True(Shown<StartPanel>());

        // Three stars on every stage of level 1 opens level 2; two on its first stage opens its second.
        for (int stage = 0; stage < 10; stage++)
        {
            // Three stars on all ten stages of level 0 and two on level 1 stage 0: after the
            // restart the select opens on level 1 with two stages open, Star1 showing
            // StageStars[2] and Star2 the zero-star sprite, and level 0 shows all ten open with
            // Star10 at three.
            LocalSettings.instance.progressData.SetStageStars(0, stage, 3);
        }
        LocalSettings.instance.progressData.SetStageStars(1, 0, 2);
        Assert.Empty(EngineHost.Exceptions);
        Restart();
        Run("click B_START");
        panel = UI.instance.GetPanel<LevelSelectPanel>();
        AssertLevelShown(panel, 1, 2);
        Assert.Equal(Textures.StageStars[2], Element<Image>(panel, "Star1").sprite);
        Assert.Equal(Textures.StageStars[0], Element<Image>(panel, "Star2").sprite);
        Run("click B_LEVEL_LEFT");
        AssertLevelShown(panel, 0, 10);
        Assert.Equal(Textures.StageStars[3], Element<Image>(panel, "Star10").sprite);
    }

    [Fact]
    public void ExitEndsTheRun()
    {
        Run("click B_EXIT");
        Assert.True(EngineHost.QuitRequested);
        // Once quit is requested, the host refuses further commands and returns false.
        Assert.False(GameHost.Execute("wait 1", new StringWriter()));
    }

    [Fact]
    public void ResumeLoadsTheStageBeforeTheHighestUnlockedOne()
    {
        // Progress saved up to stage 4 of level 2.
        PlayerPrefs.SetInt("Level1Unlocked", 1);
        // Unlocks Level1Stage0 to Level1Stage3; Resume loads Level1Stage2, the stage before the
        // highest, and shows the controls chooser.
        for (int stage = 0; stage < 4; stage++)
        {
            PlayerPrefs.SetInt("Level1Stage" + stage + "Unlocked", 1);
        }
        Restart();
        Run("click B_RESUME", "wait 5");
        Assert.Equal("Level1Stage2", Application.loadedLevelName);
        Assert.True(Shown<ChooseControlsPanel>());
    }

    [Fact]
    public void ResumeStaysAtTheFirstStageAndCrossesBackOverALevelBoundary()
    {
        // With nothing unlocked, Resume stays at level 0 stage 0; with Level1Stage0 the highest,
        // the step back crosses to level 0 stage 9.
        Run("click B_RESUME");
        Assert.Equal(0, GameController.instance.currentLevel);
        Assert.Equal(0, GameController.instance.currentStage);

        // Highest unlocked is stage 1 of level 2: resume plays stage 10 of level 1.
        PlayerPrefs.SetInt("Level1Unlocked", 1);
        PlayerPrefs.SetInt("Level1Stage0Unlocked", 1);
        Restart();
        Run("click B_RESUME");
        Assert.Equal(0, GameController.instance.currentLevel);
        Assert.Equal(9, GameController.instance.currentStage);
    }

    [Fact]
    public void ProgressKeepsTheBestStarsAndUnlocksStagesAndLevels()
    {
        ProgressData progress = LocalSettings.instance.progressData;
        progress.SetStageStars(0, 0, 2);
        // A lower count does not replace the best, 2; stars on stage 0 unlock stage 1, while zero
        // stars on stage 1 leave stage 2 locked.
        progress.SetStageStars(0, 0, 1);
        Assert.Equal(2, progress.GetStageStars(0, 0));
        Assert.True(progress.IsStageUnlocked(0, 1));
        progress.SetStageStars(0, 1, 0);
        Assert.False(progress.IsStageUnlocked(0, 2));

        // Stage 10 unlocked with 15 stars: no next level; the 16th star opens it.
        for (int stage = 1; stage < 9; stage++)
        {
            progress.SetStageStars(0, stage, 1);
        }
        Assert.True(progress.IsStageUnlocked(0, 9));
        progress.SetStageStars(0, 9, 3);
        progress.SetStageStars(0, 1, 3);
        // 2 + 3 + 7 × 1 + 3 = 15 for stages 0, 1, 2 to 8 and 9; raising stage 2 to 2 makes 16,
        // which opens level 1 with only its stage 0.
        Assert.Equal(15, progress.GetTotalLevelStars(0));
        Assert.Equal(0, progress.GetMaxLevelUnlocked());
        progress.SetStageStars(0, 2, 2);
        Assert.Equal(1, progress.GetMaxLevelUnlocked());
        Assert.True(progress.IsStageUnlocked(1, 0));
        Assert.False(progress.IsStageUnlocked(1, 1));

        // 24 stars with stage 10 still locked: no next level.
        for (int stage = 0; stage < 8; stage++)
        {
            progress.SetStageStars(1, stage, 3);
        }
        // Eight stages at 3 give 24 stars, but stage 9 of level 1 stays locked without stars on
        // stage 8, and no next level opens.
        Assert.False(progress.IsStageUnlocked(1, 9));
        Assert.Equal(1, progress.GetMaxLevelUnlocked());

        // All of it was saved.
        ProgressData saved = new ProgressData();
        // A new ProgressData sees the same values, so every SetStageStars was stored.
        Assert.Equal(2, saved.GetStageStars(0, 0));
        Assert.Equal(3, saved.GetStageStars(0, 9));
        Assert.True(saved.IsStageUnlocked(1, 8));
        Assert.Equal(1, saved.GetMaxLevelUnlocked());
    }

    [Fact]
    public void SoundToggleRestoresEachSourcesOwnVolumeAndSkipsDestroyedOnes()
    {
        List<AudioSource> effects = EffectSources();
        for (int i = 0; i < effects.Count; i++)
        {
            // Each effect source gets its own volume from 0.1 up to just under 0.9: with four
            // sources, 0.1, 0.3, 0.5 and 0.7.
            effects[i].volume = 0.1f + 0.8f * i / effects.Count;
        }
        AudioSource gone = effects.Find(s => s.gameObject != SoundManager.instance.gameObject);
        float musicVolume = MusicSources()[0].volume;

        // Muting sets every effect to 0 and leaves the music volume as it was; one source away
        // from the SoundManager's own object is then destroyed while muted.
        LocalSettings.instance.soundOn = false;
        Assert.All(effects, s => Assert.Equal(0f, s.volume));
        Assert.Equal(musicVolume, MusicSources()[0].volume);
        Object.Destroy(gone.gameObject);
        Run("wait 0.1");

        // Unmuting must restore each remaining source to its exact earlier volume, and the
        // destroyed one must not make a script log an exception.
        LocalSettings.instance.soundOn = true;
        for (int i = 0; i < effects.Count; i++)
        {
            if (effects[i] != gone)
            {
                Assert.Equal(0.1f + 0.8f * i / effects.Count, effects[i].volume, 4);
            }
        }
    }

    /// <summary>
    /// Clip names that mark music; any other source, including one with no clip, counts as an
    /// effect.
    /// </summary>
    static readonly string[] themes = { "ABDUCTOR_main_theme", "ABDUCTOR_grey_theme", "ABDUCTOR_green_theme", "ABDUCTOR_red_theme", "ABDUCTOR_moon_theme" };

    static List<AudioSource> EffectSources()
    {
        return new List<AudioSource>(Object.FindObjectsOfType<AudioSource>()).FindAll(s => s.clip == null || System.Array.IndexOf(themes, s.clip.name) < 0);
    }

    static List<AudioSource> MusicSources()
    {
        return new List<AudioSource>(Object.FindObjectsOfType<AudioSource>()).FindAll(s => s.clip != null && System.Array.IndexOf(themes, s.clip.name) >= 0);
    }

    /// <summary>
    /// Unlike Run, returns the output without failing on "error:", so a refused command can be
    /// checked.
    /// </summary>
    static string Execute(string command)
    {
        StringWriter output = new StringWriter();
        GameHost.Execute(command, output);
        return output.ToString();
    }

    // The level number image shows level (0-based); only the first `unlocked` stages have buttons.
    static void AssertLevelShown(LevelSelectPanel panel, int level, int unlocked)
    {
        Assert.Equal(Textures.LevelSelectLevelNumbers[level], Element<Image>(panel, "I_LEVEL_NUMBER").sprite);
        for (int stage = 1; stage <= 10; stage++)
        {
            // Stage buttons are 1-based: with unlocked = 2, Stage1 and Stage2 are active and Lock3
            // to Lock10 are shown.
            Assert.Equal(stage <= unlocked, Element<Button>(panel, "Stage" + stage).gameObject.activeSelf);
            Assert.Equal(stage > unlocked, Element<Image>(panel, "Lock" + stage).gameObject.activeSelf);
        }
    }
}
