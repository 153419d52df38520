/*
 * Main menu: RegisterButtonCallbacks wires the buttons, caches the images on the sound and music
 * buttons, and syncs them with the current settings. Start opens the level select at the highest
 * unlocked level. Resume goes straight into play one stage before the highest unlocked stage. The
 * toggles flip LocalSettings and refresh the on/off labels.
 */
using UnityEngine;
using UnityEngine.UI;

public class StartPanel : MyPanel<StartPanelElement, StartPanelElementEnum>
{
  // Constants
    // -- none currently --

  // Inspector assigned
    private Image soundImage;
    private Image musicImage;

  // Public -- none --

  // Private -- none --

  // Unity Calls -------------------- ------------------------ ---------------------- ---------------------- ---------------------

  // Public Methods
    protected override void RegisterButtonCallbacks()
    {
        GetButton(StartPanelElementEnum.B_START).AddEvent(StartClicked);
        GetButton(StartPanelElementEnum.B_RESUME).AddEvent(ResumeClicked);
        GetButton(StartPanelElementEnum.B_EXIT).AddEvent(ExitClicked);

        Button soundButton = GetButton(StartPanelElementEnum.B_SOUND);
        soundButton.AddEvent(SoundClicked);
        // The button's own image doubles as the on/off label updated by UpdateSoundAndMusic.
        soundImage = soundButton.image;

        Button musicButton = GetButton(StartPanelElementEnum.B_MUSIC);
        musicButton.AddEvent(MusicClicked);
        musicImage = musicButton.image;

        // Labels are synced here so the menu reflects saved settings before any toggle is pressed.
        UpdateSoundAndMusic();
    }// void RegisterButtonCallbacks

    public void UpdateSoundAndMusic()
    {
        soundImage.sprite = Singleton<LocalSettings>.instance.soundOn ? Textures.MenuOnText : Textures.MenuOffText;
        // The on and off sprites may differ in size, so the image is resized to match each swap.
        soundImage.SetNativeSize();

        musicImage.sprite = Singleton<LocalSettings>.instance.musicOn ? Textures.MenuOnText : Textures.MenuOffText;
        musicImage.SetNativeSize();
    }// void UpdateSoundAndMusic
    
  // Private Methods
    private void StartClicked()
    {
        Singleton<SoundManager>.instance.Play2D(Sounds.ABDUCTOR_UI_click, 1f);
        UI.instance.ShowPanel<LevelSelectPanel>(x => x.UpdateLevelSelectMenu(Singleton<LocalSettings>.instance.progressData.GetMaxLevelUnlocked()));
    }//void StartClicked

    private void ResumeClicked()
    {
        Singleton<SoundManager>.instance.Play2D(Sounds.ABDUCTOR_UI_click, 1f);

        int level = Singleton<LocalSettings>.instance.progressData.GetResumeLevelNumber();
        int stage = Singleton<LocalSettings>.instance.progressData.GetResumeStageNumber();

        // Steps back one stage from the resume point. Examples: (1,0) becomes (0, last stage),
        // (1,3) becomes (1,2), and (0,0) stays (0,0).
        if (stage == 0)
        {
            if (level > 0)
            {
                level--;
                stage = GameController.NUMBER_OF_STAGES_PER_LEVEL - 1;
            }
        }
        else if (stage > 0)
        {
            stage--;
        }

        Singleton<GameController>.instance.BeginLevel(level, stage);
    }//void ResumeClicked

    private void ExitClicked()
    {
        Singleton<SoundManager>.instance.Play2D(Sounds.ABDUCTOR_UI_click, 1f);
        Application.Quit();
    }//void ExitClicked

    private void SoundClicked()
    {
        Singleton<LocalSettings>.instance.soundOn = !Singleton<LocalSettings>.instance.soundOn;
        UpdateSoundAndMusic();
        // The pause panel is refreshed too, so both menus show the new sound state.
        UI.instance.GetPanel<PausePanel>().UpdateSound();
        
        // The click plays after the toggle, whereas MusicClicked plays it before.
        Singleton<SoundManager>.instance.Play2D(Sounds.ABDUCTOR_UI_click, 0.2f);
    }//void SoundClicked

    private void MusicClicked()
    {
        Singleton<SoundManager>.instance.Play2D(Sounds.ABDUCTOR_UI_click, 0.2f);
        Singleton<LocalSettings>.instance.musicOn = !Singleton<LocalSettings>.instance.musicOn;
        UpdateSoundAndMusic();
    }// void MusicClicked
}// class StartPanel
