/*
 * Marks a spawn point for spacemen. Awake registers the bunker with the game controller and works
 * out where spawns appear. SpawnSpaceman instantiates the chosen prefab there facing the spawn
 * point's forward, applies its attributes, registers the new AI and records the spawn time.
 */
using UnityEngine;

public class BunkerSpawner : MonoBehaviour
{
    public const int RADIUS_TO_FRONT_DOOR = 5;


    void Awake()
    {
        Singleton<GameController>.instance.RegisterBunker(this);
        if (spawnPosition == null)
        {
            // Uses a child named SpawnPosition when one exists, otherwise the bunker's own
            // transform.
            if (transform.FindChild("SpawnPosition") == null)
                spawnPosition = transform;
            else
                spawnPosition = transform.FindChild("SpawnPosition");
        }
    }

    public float timeOfLastSpawn {get; private set;}

    public Transform spawnPosition {get; private set;}

    public void SpawnSpaceman(SpacemanStageAttributes spacemanAttribute)
    {
        GameObject prefab = spacemanAttribute.spacemanType == SpacemanType.Spaceman ? Prefabs.Spaceman : Prefabs.Earthman;
        GameObject g = GameObject.Instantiate(prefab, spawnPosition.position, Quaternion.LookRotation(spawnPosition.forward));
		SpacemanAI spaceman = g.GetComponent<SpacemanAI>();

		spaceman.SetAttributes(spacemanAttribute);

        Singleton<GameController>.instance.RegisterSpaceman(spaceman);

        timeOfLastSpawn = Time.realtimeSinceStartup;
    }
}
