/*
 * Loads the prefabs the game uses from Resources folders once, into static readonly fields shared
 * by all code. The static initializers run when the type is initialized, before any field is first
 * read. Paths are relative to a Resources folder, and an asset that cannot be found leaves its
 * field null instead of throwing. Some particle prefabs are loaded on their own and also sit under
 * the folder paths passed to LoadAll for the arrays.
 */
using UnityEngine;


public class Prefabs : MonoBehaviour
{

    public static readonly GameObject Spaceman = Resources.Load<GameObject>("Prefabs/Humans/Spaceman");
    public static readonly GameObject Earthman = Resources.Load<GameObject>("Prefabs/Humans/Earthman");
    public static readonly GameObject Spaceship = Resources.Load<GameObject>("Prefabs/UFO/UFO");


    public static readonly GameObject RocketFromSky = Resources.Load<GameObject>("Prefabs/Hazards/Aerial/RocketFromSky");
    public static readonly GameObject FighterPlane1 = Resources.Load<GameObject>("Prefabs/Hazards/Aerial/FighterPlane1");
    public static readonly GameObject FighterPlane2 = Resources.Load<GameObject>("Prefabs/Hazards/Aerial/FighterPlane2");
    public static readonly GameObject FighterPlane3 = Resources.Load<GameObject>("Prefabs/Hazards/Aerial/FighterPlane3");
    public static readonly GameObject Satellite = Resources.Load<GameObject>("Prefabs/Hazards/Aerial/Satellite");

    /// <summary>
    /// LoadAll returns every GameObject asset under this folder as an array; the code here sets no
    /// order, so callers should not rely on a given prefab being at a given index.
    /// </summary>
    public static readonly GameObject[] SkyObjects = Resources.LoadAll<GameObject>("Prefabs/Hazards/Sky To Ground");

    public static readonly GameObject AALaserProjectile = Resources.Load<GameObject>("Prefabs/Hazards/AA Weapons/AALaserProjectile");
    public static readonly GameObject Rocket = Resources.Load<GameObject>("Prefabs/Hazards/Aerial/Rocket");

    public static readonly GameObject AALaserImpact = Resources.Load<GameObject>("Prefabs/Hazards/AA Weapons/AALaserImpact");
    /// <summary>
    /// The paths of Asteroid_Hit_01 and _02 below lie in this folder; PoolController uses those
    /// single fields, not the arrays.
    /// </summary>
    public static readonly GameObject[] AsteroidHit = Resources.LoadAll<GameObject>("Prefabs/Hazards/Sky To Ground Particles/AsteroidHit");
    public static readonly GameObject[] AsteroidCrash = Resources.LoadAll<GameObject>("Prefabs/Hazards/Sky To Ground Particles/AsteroidCrash");

    /// <summary>
    /// No pool in PoolController is built from this prefab.
    /// </summary>
    public static readonly GameObject UfoShieldHit = Resources.Load<GameObject>("Prefabs/UFO Particles/UFO_Shield_Hit");
    public static readonly GameObject RocketHit = Resources.Load<GameObject>("Prefabs/Hazards/Aerial Particles/Rocket_Hit");
    public static readonly GameObject RocketExplosion = Resources.Load<GameObject>("Prefabs/Hazards/Aerial Particles/Rocket_Explosion");

    /// <summary>
    /// These single-asset paths point inside the same folders that AsteroidHit and AsteroidCrash
    /// load as a whole.
    /// </summary>
    public static readonly GameObject Asteroid_Hit_01 = Resources.Load<GameObject>("Prefabs/Hazards/Sky To Ground Particles/AsteroidHit/Asteroid_Hit_01");
    public static readonly GameObject Asteroid_Hit_02 = Resources.Load<GameObject>("Prefabs/Hazards/Sky To Ground Particles/AsteroidHit/Asteroid_Hit_02");

    public static readonly GameObject Asteroid_Crash_01 = Resources.Load<GameObject>("Prefabs/Hazards/Sky To Ground Particles/AsteroidCrash/Asteroid_Crash_01");
    public static readonly GameObject Asteroid_Crash_02 = Resources.Load<GameObject>("Prefabs/Hazards/Sky To Ground Particles/AsteroidCrash/Asteroid_Crash_02");

    public static readonly GameObject Asteroid_Explosion = Resources.Load<GameObject>("Prefabs/Hazards/Sky To Ground Particles/Asteroid_Explosion");

    public static readonly GameObject RocketFromSky_Hit = Resources.Load<GameObject>("Prefabs/Hazards/Aerial Particles/RocketFromSky_Hit");
    public static readonly GameObject RocketFromSky_Explosion = Resources.Load<GameObject>("Prefabs/Hazards/Aerial Particles/RocketFromSky_Explosion");

    public static readonly GameObject Satellite_Explosion = Resources.Load<GameObject>("Prefabs/Hazards/Aerial Particles/Satellite_Explosion");
}
