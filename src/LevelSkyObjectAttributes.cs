/*
 * Serializable sky object settings: spawn cap, spawn time range and speed range.
 */
using UnityEngine;

[System.Serializable]
public class LevelSkyObjectAttributes {
	public int maxSpawnAmount;
	public float minSpawnTime;
	public float maxSpawnTime;
	public float minSpeed;
	public float maxSpeed;
}
