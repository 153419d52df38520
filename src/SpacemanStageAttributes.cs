/*
 * Serializable stage settings for one spaceman type: spawning, limits and the chances of each
 * reaction when alerted, fleeing, dumb or fighting. Each instance takes the next number from the
 * shared static counter as its id when constructed. Ids therefore follow creation order within a
 * run; nothing here resets the counter.
 */
using UnityEngine;

[System.Serializable]
public class SpacemanStageAttributes {
	public static int ID = 0;
	
	public int id { get; private set; }
	
	public SpacemanType spacemanType;
	public StageObjectiveType objectiveType;
	public float spawnInterval = 5;
	public int initialSpawnAmount = 3;
	public int maximumAllowed = 10;
	public float weight = 80;
	public float alertFromSpaceshipDistance = 10;
	[Color(1F, 0.3F, 0.3F)]
	public float chanceToSpawnWithMetalDetector = 1;
	[Color(0F, 1F, 0F)]
	public float chanceToFleeOnAlerted = 0.2f;
	[Color(0F, 1F, 0F)]
	public float chanceToAlertOthersOnAlerted = 0.2f;
	[Color(0F, 1F, 0F)]
	public float chanceToBeDumbOnAlerted = 0.2f;
	[Color(0F, 1F, 0F)]
	public float chanceToFightOnAlerted = 0.4f;
	[Color(1F, 0.3F, 0.3F)]
	public float chanceToRunOffScreenWhenFleeing = 0.4f;
	[Color(1F, 0.3F, 0.3F)]
	public float chanceToRunToNearestBunkerWhenFleeing = 0.3f;
	[Color(1F, 0.3F, 0.3F)]
	public float chanceToRunToRandomBunkerWhenFleeing = 0.3f;
	[Color(0F, 1F, 0F)]
	public float chanceToCrouchWhenDumb = 1f;
	[Color(1F, 0.3F, 0.3F)]
	public float chanceToEnterAAGunWhenFighting = 0.5f;
	[Color(1F, 0.3F, 0.3F)]
	public float chanceToEnterRocketTowerWhenFighting = 0.5f;
	/// <summary>
	/// Only this chance is held to 0 through 1 by the inspector's Range slider; the other chances
	/// accept any float.
	/// </summary>
	[Range(0, 1)]
	public float chanceToBeAlertedByOtherSpaceman = 0.5f;

    [Color(1F, 0.3F, 0.3F)]
    public float chanceToSpawnWithHandScanner;
    [Color(1F, 0.3F, 0.3F)]
    public float chanceToSpawnWithBackpack;
    [Color(0F, 1F, 0F)]
    public float chanceToSmackHeadWhenDumb;
    [Color(0F, 1F, 0F)]
    public float chanceToScratchHeadWhenDumb;

	/// <summary>
	/// Every construction, including any made during deserialization, advances the counter.
	/// </summary>
	public SpacemanStageAttributes() {
		id = ID++;
	}
}
