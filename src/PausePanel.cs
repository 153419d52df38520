/*
 * Pause menu: resume and close both unfreeze time and resume the level theme, and exit unfreezes
 * time and returns to the level screen. The sound, music and movement buttons toggle LocalSettings
 * flags and swap their sprites to match. GotShown, called by GamePanel before it shows this panel,
 * refreshes all three sprites from the current settings.
 */
using UnityEngine;
using UnityEngine.UI;

public class PausePanel : MyPanel <PausePanelElement, PausePanelElementEnum>
{

	private Button			closeButton;
	private Button			resumeButton;
	private Button			exitButton;
	private Button			soundButton;
	private Button			musicButton;
	private Button			movementButton;

	protected override void RegisterButtonCallbacks ()
	{
		//Register button inputs here
		closeButton 	= GetButton(PausePanelElementEnum.B_CLOSE);
		resumeButton 	= GetButton(PausePanelElementEnum.B_RESUME);
		exitButton 		= GetButton(PausePanelElementEnum.B_EXIT);
		soundButton 	= GetButton(PausePanelElementEnum.B_SOUND);
		musicButton 	= GetButton(PausePanelElementEnum.B_MUSIC);
		movementButton 	= GetButton(PausePanelElementEnum.B_MOVEMENT);

		closeButton.AddEvent(delegate() {
			ClickedClose();
		});
		resumeButton.AddEvent(delegate() {
			ClickedClose();
		});
		exitButton.AddEvent(delegate() {
			ClickedExit();
		});
		soundButton.AddEvent(delegate() {
			ClickedSound();
		});
		musicButton.AddEvent(delegate() {
			ClickedMusic();
		});
		movementButton.AddEvent(delegate() {
			ClickedMovement();
		});

		// Only the sound sprite is set at startup; GotShown sets all three each time the panel
		// opens.
		UpdateSound();
	}

	public void GotShown() {
		UpdateMusic();
		UpdateSound();
		UpdateMovement();
	}

	/// <summary>
	/// timeScale is set back to 1 first, undoing the freeze that GamePanel applies on pause.
	/// </summary>
	private void ClickedClose() {
		Time.timeScale = 1.0f;
		SoundManager.instance.Play2D(Sounds.ABDUCTOR_UI_click);
		SoundManager.instance.ResumeLevelTheme();
		UI.instance.HidePanel<PausePanel>();
		GameController.instance.CheckToShowControlInstructions();
	}

	private void ClickedExit() {
		Time.timeScale = 1.0f;
		SoundManager.instance.Play2D(Sounds.ABDUCTOR_UI_click);
		UI.instance.HidePanel<PausePanel>();
		GameController.instance.BackToLevelScreen();
		GameController.instance.CheckShowAd();
	}

	private void ClickedSound() {
		LocalSettings.instance.soundOn = !LocalSettings.instance.soundOn;
		UpdateSound();
		// Keeps the start panel's sound and music display in step with the flag changed here.
		UI.instance.GetPanel<StartPanel>().UpdateSoundAndMusic();
		SoundManager.instance.Play2D(Sounds.ABDUCTOR_UI_click, 0.2f);
	}

	private void ClickedMusic() {
		SoundManager.instance.Play2D(Sounds.ABDUCTOR_UI_click, 0.2f);
		LocalSettings.instance.musicOn = !LocalSettings.instance.musicOn;
		UpdateMusic();
		UI.instance.GetPanel<StartPanel>().UpdateSoundAndMusic();
	}

	private void ClickedMovement() {
		SoundManager.instance.Play2D(Sounds.ABDUCTOR_UI_click, 0.2f);
		LocalSettings.instance.useJoystick = !LocalSettings.instance.useJoystick;
		UpdateMovement();
	}

	public void UpdateSound() {
		// SetNativeSize resizes the image to the newly assigned sprite, so on and off sprites of
		// different sizes display correctly.
		soundButton.image.sprite = LocalSettings.instance.soundOn ?  Textures.PauseSoundOnText : Textures.PauseSoundOffText;
		soundButton.image.SetNativeSize();
	}

	public void UpdateMusic() {
		musicButton.image.sprite = LocalSettings.instance.musicOn ?  Textures.PauseMusicOnText : Textures.PauseMusicOffText;
		musicButton.image.SetNativeSize();
	}

	public void UpdateMovement() {
		movementButton.image.sprite = LocalSettings.instance.useJoystick ?  Textures.PauseMovementTiltText : Textures.PauseMovementJoystickText;
		movementButton.image.SetNativeSize();
	}

}
