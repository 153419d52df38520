/// <summary>
/// Serializable fighter plane settings for a stage: type, spawn cap and time range, speed range,
/// damage and attack values.
/// </summary>
[System.Serializable]
public class FighterPlaneAttributes {
	public FighterPlaneType type;
	public int maxSpawnAmount;
	public float collisionDamage;
	public float bulletDamage;
	public float bulletSpeed;
	public float attackRange;
	public float attackSpeed;
	public float minSpawnTime;
	public float maxSpawnTime;
	public float minSpeed;
	public float maxSpeed;
}
