/*
 * Serializable rocket settings: base damage, spawn cap, spawn time range and speed range.
 */
using UnityEngine;

[System.Serializable]
public class LevelRocketAttributes {
	public float baseDamage;
	public int maxSpawnAmount;
	public float minSpawnTime;
	public float maxSpawnTime;
	public float minSpeed;
	public float maxSpeed;
}
