/*
 * Central spawner for projectiles and particle effects, with one ObjectPool per prefab. Start
 * builds every pool with a fixed starting size under this object's transform, so no Spawn or
 * Remove method may be called before Start has run. A particle spawn plays the effect's child
 * particle systems and schedules its own return after 1.5 seconds. Bullets and rockets stay active
 * until a caller hands them back through RemoveBullet or RemoveRocket.
 */
using UnityEngine;
public class PoolController : Singleton<PoolController>
{
    private ObjectPool bullets;
    private ObjectPool rockets;


    private ObjectPool aaLaserImpactsParticles;
    private ObjectPool rocketHitParticles;
    private ObjectPool rocketExplosionParticles;

    private ObjectPool asteroidHit01Particles;
    private ObjectPool asteroidHit02Particles;
    private ObjectPool asteroidCrash01Particles;
    private ObjectPool asteroidCrash02Particles;
    private ObjectPool asteroidExplosionParticles;

    private ObjectPool rocketFromSkyHitParticles;
    private ObjectPool rocketFromSkyExplosionParticles;

    private ObjectPool satelliteExplosionParticles;




    public GameObject SpawnAALaserImpact(Vector3 position)
    {
        return SpawnParticles(aaLaserImpactsParticles, position, 1.5f);
    }
    public GameObject SpawnRocketHitParticles(Vector3 position)
    {
        return SpawnParticles(rocketHitParticles, position, 1.5f);
    }
    public GameObject SpawnRocketExplosionParticles(Vector3 position)
    {
        return SpawnParticles(rocketExplosionParticles,position, 1.5f);
    }
    /// <summary>
    /// When small is true the _01 variant pool is used, otherwise the _02 pool; each starts with 6
    /// instances.
    /// </summary>
    public GameObject SpawnAsteroidHitParticles(bool small, Vector3 position)
    {
        if (small)
        {
            return SpawnParticles(asteroidHit01Particles, position, 1.5f);
        }
        else
        {
            return SpawnParticles(asteroidHit02Particles, position, 1.5f);
        }
    }
    /// <summary>
    /// The small flag picks the pool as in SpawnAsteroidHitParticles; each crash pool starts with 5
    /// instances.
    /// </summary>
    public GameObject SpawnAsteroidCrashParticles(bool small, Vector3 position)
    {
        if (small)
        {
            return SpawnParticles(asteroidCrash01Particles, position, 1.5f);
        }
        else
        {
            return SpawnParticles(asteroidCrash02Particles, position, 1.5f);
        }
    }
    public GameObject SpawnAsteroidExplosionParticles(Vector3 position)
    {
        return SpawnParticles(asteroidExplosionParticles, position, 1.5f);
    }

    public GameObject SpawnRocketFromSkyHitParticles(Vector3 position)
    {
        return SpawnParticles(rocketFromSkyHitParticles, position, 1.5f);
    }
    public GameObject SpawnRocketFromSkyExplosionParticles(Vector3 position)
    {
        return SpawnParticles(rocketFromSkyExplosionParticles, position, 1.5f);
    }
    public GameObject SpawnSatelliteExplosionParticles(Vector3 position)
    {
        return SpawnParticles(satelliteExplosionParticles, position, 1.5f);
    }

    public GameObject SpawnBullet(Vector3 position, Quaternion rotation)
    {
        return SpawnGameObject(bullets, position, rotation);
    }
    public GameObject SpawnRocket(Vector3 position, Quaternion rotation)
    {
        return SpawnGameObject(rockets, position, rotation);
    }
    public void RemoveBullet(GameObject go)
    {
        // A delay of 0 still goes through BackToPool's coroutine instead of deactivating the
        // object directly.
        bullets.BackToPool(go, 0);
    }
    public void RemoveRocket(GameObject go)
    {
        rockets.BackToPool(go, 0);
    }

    /// <summary>
    /// Only the direct children of the spawned object are searched for a ParticleSystem, so a
    /// system on the root or deeper in the hierarchy is not started here.
    /// </summary>
    private GameObject SpawnParticles(ObjectPool pool, Vector3 position, float removeDelay = 0)
    {
        GameObject go = pool.Spawn(position);
        if (go != null)
        {
            foreach (Transform t in go.transform)
            {
                if (t.GetComponent<ParticleSystem>())
                {
                    t.GetComponent<ParticleSystem>().Play();
                }
            }
            // Every public caller passes 1.5, so the effect is deactivated 1.5 seconds after it
            // spawns; a delay of 0 or less would leave it active.
            if (removeDelay > 0)
            {
                pool.BackToPool(go, removeDelay);
            }
        }
        return go;
    }
    /// <summary>
    /// Callers pass no delay, so removeDelay stays 0 and the object remains active until
    /// RemoveBullet or RemoveRocket returns it.
    /// </summary>
    private GameObject SpawnGameObject(ObjectPool pool, Vector3 position, Quaternion rotation, float removeDelay = 0)
    {
        GameObject go = pool.Spawn(position, rotation);
        if (removeDelay > 0)
        {
            pool.BackToPool(go, removeDelay);
        }
        return go;
    }
    /// <summary>
    /// The counts are starting sizes only. For example, a 21st bullet in flight makes the bullets
    /// pool create one more copy. Each pool adds one instance per fixed update, so right after
    /// Start most instances do not exist yet.
    /// </summary>
    void Start()
    {
        bullets = new ObjectPool(transform, Prefabs.AALaserProjectile, 20);
        rockets = new ObjectPool(transform, Prefabs.Rocket, 10);

        aaLaserImpactsParticles = new ObjectPool(transform, Prefabs.AALaserImpact, 20);
        rocketHitParticles = new ObjectPool(transform, Prefabs.RocketHit, 10);
        rocketExplosionParticles = new ObjectPool(transform, Prefabs.RocketExplosion, 10);
        asteroidHit01Particles = new ObjectPool(transform, Prefabs.Asteroid_Hit_01, 6);
        asteroidHit02Particles = new ObjectPool(transform, Prefabs.Asteroid_Hit_02, 6);
        asteroidCrash01Particles = new ObjectPool(transform, Prefabs.Asteroid_Crash_01, 5);
        asteroidCrash02Particles = new ObjectPool(transform, Prefabs.Asteroid_Crash_02, 5);
        asteroidExplosionParticles = new ObjectPool(transform, Prefabs.Asteroid_Explosion, 5);
        rocketFromSkyHitParticles = new ObjectPool(transform, Prefabs.RocketFromSky_Hit, 4);
        rocketFromSkyExplosionParticles = new ObjectPool(transform, Prefabs.RocketFromSky_Explosion,4);
        satelliteExplosionParticles = new ObjectPool(transform, Prefabs.Satellite_Explosion, 4);
    }

}
