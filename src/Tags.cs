/*
 * Keeps tag name strings in static readonly fields so each is spelled in one place.
 */
using UnityEngine;
using UnityEngine.Assertions;

public static class Tags {

	public static readonly string
		GameController = "GameController",
		Canvas = "Canvas",
		Spaceship = "Spaceship",
		SkyObject = "SkyObject",
		Bullet = "Bullet",
		Rocket = "Rocket",
		Spaceman = "Spaceman";

}
