/*
 * Loads sprites and textures once into static readonly fields from Resources paths under
 * Textures/, so UI and game code can swap images by field. The fields initialize in written order
 * when the Textures type is first used. Only static members are declared, so no instance is
 * needed.
 */
using UnityEngine;

public class Textures : MonoBehaviour {

	/// <summary>
	/// Holds every sprite found under StageStars, one array entry per sprite, in the order
	/// Resources.LoadAll returns them.
	/// </summary>
	public static readonly Sprite[] 
		StageStars = Resources.LoadAll<Sprite> ("Textures/StageStars");

	/// <summary>
	/// On and off variants of the control tower image, loaded as Texture2D rather than as Sprite,
	/// unlike the other single images here.
	/// </summary>
	public static readonly Texture2D
		ControlTowerOn = Resources.Load<Texture2D> ("Textures/Game/Bunker_ControlTower_color"),
		ControlTowerOff = Resources.Load<Texture2D> ("Textures/Game/Bunker_ControlTower_color_off");

	/// <summary>
	/// Paired on and off images for the menu and pause toggles, plus the level complete and level
	/// failed titles.
	/// </summary>
	public static readonly Sprite
		MenuOnText = Resources.Load<Sprite> ("Textures/MenuOnText"),
		MenuOffText = Resources.Load<Sprite> ("Textures/MenuOffText"),

		PauseSoundOnText = Resources.Load<Sprite> ("Textures/PauseSoundOnText"),
		PauseSoundOffText = Resources.Load<Sprite> ("Textures/PauseSoundOffText"),
		PauseMusicOnText = Resources.Load<Sprite> ("Textures/PauseMusicOnText"),
		PauseMusicOffText = Resources.Load<Sprite> ("Textures/PauseMusicOffText"),
		PauseMovementTiltText = Resources.Load<Sprite> ("Textures/PauseMovementTiltText"),
		PauseMovementJoystickText = Resources.Load<Sprite> ("Textures/PauseMovementJoystickText"),

		LevelCompleteTitle = Resources.Load<Sprite> ("Textures/LevelCompleteTitle"),
		LevelFailedTitle = Resources.Load<Sprite> ("Textures/LevelFailedTitle");

	public static readonly Sprite
		LevelFinishedStarIcon = Resources.Load<Sprite> ("Textures/LevelFinished/StarIcon"),
		LevelFinishedStarLitIcon = Resources.Load<Sprite> ("Textures/LevelFinished/StarLitIcon"),
		CompleteBar = Resources.Load<Sprite> ("Textures/LevelFinished/CompleteBar"),
		IncompleteBar = Resources.Load<Sprite> ("Textures/LevelFinished/IncompleteBar"),
		FillingBar = Resources.Load<Sprite> ("Textures/LevelFinished/FillingBar"),
		CompletedBallIcon = Resources.Load<Sprite> ("Textures/LevelFinished/CompletedBallIcon"),
		UncompletedBallIcon = Resources.Load<Sprite> ("Textures/LevelFinished/UncompletedBallIcon"),
		FillingBallIcon = Resources.Load<Sprite> ("Textures/LevelFinished/FillingBallIcon"),
		TickIcon = Resources.Load<Sprite> ("Textures/LevelFinished/TickIcon"),
		CrossIcon = Resources.Load<Sprite> ("Textures/LevelFinished/CrossIcon");

	public static readonly Sprite
		LitStar = Resources.Load<Sprite> ("Textures/LitStar"),
		MiscObjectIcon = Resources.Load<Sprite> ("Textures/Game/MiscObjectIcon"),
		MiscObjectCollectedIcon = Resources.Load<Sprite> ("Textures/Game/MiscObjectCollectedIcon");

	/// <summary>
	/// Every sprite under LevelSelect/LevelNumbers, one entry per sprite, in the order LoadAll
	/// returns them.
	/// </summary>
	public static readonly Sprite[]
		LevelSelectLevelNumbers = Resources.LoadAll<Sprite> ("Textures/LevelSelect/LevelNumbers");



}
