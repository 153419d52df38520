/*
 * Serializable settings for one stage. It holds the ship X position, level bounds, time, spaceman
 * cap, and spawn settings for sky objects, rockets and fighters. It also holds the objectives and
 * the spaceman types.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class StageData {
	public int shipXPosition;
	public int leftBound;
	public int rightBound;
	public int levelTime;
	public int maximumSpacemenAllowed;
	public LevelSkyObjectAttributes LevelSkyObjectAttributes;
	public LevelRocketAttributes levelRocketAttributes;
	public FighterPlaneAttributes fighterPlaneAttributes;
	public List<StageObjectives> stageObjectives;
	public List<SpacemanStageAttributes> spacemanAttributes;
}
