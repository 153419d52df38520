/*
 * One component for four kinds of sky hazard, chosen by flags checked in this order: rocket from
 * sky, fighter plane, satellite, and otherwise asteroid. SpawnFighterPlane stores damage, motion
 * and bullet settings and finds the gun children for planes and satellites. Spawn sets damage,
 * speed, direction and the looping sound for rockets, satellites and asteroids, plus a random spin
 * for rockets and asteroids. FixedUpdate spins and moves the object each physics step, removes
 * rockets past x ±400 and asteroids that reach the ground, and has planes and satellites fire
 * pooled bullets that the GameController tracks. Remove plays the effects for the kind and
 * destroys the GameObject, which is not pooled.
 */
using UnityEngine;

public class SkyObject : MonoBehaviour
{
    public bool isSmallAsteroid;
    public bool isRocketFromSky;
    public bool isFighterPlane;
    public bool isSatellite;
    public GameObject satelliteHitParticles;
    public GameObject satelliteExplosionParticles;
    /// <summary>
    /// Spin ranges in degrees per physics step: rockets spin about z only, and asteroids about all
    /// three axes, with a separate draw for each.
    /// </summary>
    public float minRotationSpeed;
    public float maxRotationSpeed;

    /// <summary>
    /// Offset of the RocketFromSky_Explosion child, read in Awake only when isRocketFromSky is set.
    /// </summary>
    private Vector3 localRocketFromSkyExplosionPosition;
    /// <summary>
    /// Units moved per physics step, not per second, because FixedUpdate uses it without a time
    /// factor; each move is capped at the length of direction.
    /// </summary>
    private float speed;
    private Vector3 direction;
    private Vector3 rotation;
    /// <summary>
    /// SphereCollider radius, read only for asteroids; it drives the ground test and puts crash
    /// effects at the leading edge.
    /// </summary>
    private float radius;

    /// <summary>
    /// Planes and satellites both use these fighter-plane settings.
    /// </summary>
    private float fighterPlaneFireRange;
    private float fighterPlaneFireSpeed;
    private float fighterPlaneBulletDamage;
    private float fighterPlaneBulletSpeed;
    private float fireCooldown;
    /// <summary>
    /// Two gun points for a plane, or one for a satellite in slot 0.
    /// </summary>
    private Transform[] actualGuns = new Transform[2];
    private int actualGunIndex;

    private AudioSource audioRocketJet;
    private AudioSource audioAsteroidFalling;
    private AudioSource audioSatelliteFlying;

    /// <summary>
    /// Collision damage: the collisionDamage argument for SpawnFighterPlane, otherwise the damage
    /// passed to Spawn.
    /// </summary>
    public float damage
    {
        get; private set;
    }

    public void SpawnFighterPlane(
        float collisionDamage, float bulletDamage, float speed,
        Vector3 direction, float bulletSpeed, float attackSpeed,
        float attackRange)
    {
        this.damage = collisionDamage;
        this.speed = speed;
        this.direction = direction;
        fighterPlaneBulletDamage = bulletDamage;
        fighterPlaneBulletSpeed = bulletSpeed;
        fighterPlaneFireSpeed = attackSpeed;
        fighterPlaneFireRange = attackRange;
        if (isFighterPlane)
        {
            actualGuns[0] = transform.FindChild("ActualGun1");
            actualGuns[1] = transform.FindChild("ActualGun2");
            // A plane moving right fires from ActualGun2, and one moving left fires from
            // ActualGun1; it keeps that gun for the whole flight.
            actualGunIndex = direction.x > 0f ? 1 : 0;
        }
        else if (isSatellite)
        {
            actualGuns[0] = transform.FindChild("ActualGun");
        }
    }

    public void Spawn(float damage, float speed, Vector3 direction)
    {
        // Only an asteroid must carry a SphereCollider, whose radius is read here.
        if (!isRocketFromSky && !isFighterPlane && !isSatellite)
        {
            radius = transform.GetComponent<SphereCollider>().radius;
        }
        this.damage = damage;
        this.speed = speed;
        this.direction = direction;
        if (isRocketFromSky)
        {
            this.rotation = new Vector3(0f, 0f, 
                                        UnityEngine.Random.Range(minRotationSpeed, maxRotationSpeed));
            ParticleSystem rocketJet = transform.Find("JetLarge").GetComponent<ParticleSystem>();
            // The jet is turned half a turn when the rocket moves right, as on tower rockets.
            rocketJet.startRotation = direction.x > 0f ? Mathf.PI : 0f;

            // A looping source is fetched only when none is held; Remove hands it back and clears
            // the field.
            if (audioRocketJet == null)
            {
                audioRocketJet = Singleton<SoundManager>.instance.Play3DLoop(Sounds.ABDUCTOR_rocket_jet, this.transform.position, 0.6f);
                if (audioRocketJet != null)
                {
                    audioRocketJet.rolloffMode = AudioRolloffMode.Linear;
                    audioRocketJet.maxDistance = 120f;
                    audioRocketJet.transform.SetParent(this.transform);
                }
            }

            if (Singleton<LocalSettings>.instance.soundOn)
            {
                audioRocketJet.Play();
            }
        }
        else if (isSatellite)
        {
            if (audioSatelliteFlying == null)
            {
                // Satellites reuse the rocket jet clip, with the same 120-unit linear range.
                audioSatelliteFlying = Singleton<SoundManager>.instance.Play3DLoop(Sounds.ABDUCTOR_rocket_jet, this.transform.position, 0.6f);
                if (audioSatelliteFlying != null)
                {
                    audioSatelliteFlying.rolloffMode = AudioRolloffMode.Linear;
                    audioSatelliteFlying.maxDistance = 120f;
                    audioSatelliteFlying.transform.SetParent(this.transform);
                }
            }

            if (Singleton<LocalSettings>.instance.soundOn)
            {
                audioSatelliteFlying.Play();
            }
        }
        else
        {
            if (audioAsteroidFalling == null)
            {
                audioAsteroidFalling = Singleton<SoundManager>.instance.Play3DLoop(Sounds.ABDUCTOR_meteor_falling, this.transform.position, 1f);
                if (audioAsteroidFalling != null)
                {
                    // Asteroid falls are heard out to 400 units, fading linearly.
                    audioAsteroidFalling.maxDistance = 400f;
                    audioAsteroidFalling.rolloffMode = AudioRolloffMode.Linear;
                    audioAsteroidFalling.transform.SetParent(this.transform);
                }
            }

            if (Singleton<LocalSettings>.instance.soundOn)
            {
                audioAsteroidFalling.Play();
            }

            this.rotation = new Vector3(
                UnityEngine.Random.Range(minRotationSpeed, maxRotationSpeed),
                UnityEngine.Random.Range(minRotationSpeed, maxRotationSpeed),
                UnityEngine.Random.Range(minRotationSpeed, maxRotationSpeed));
        }
    }

    public void Remove(bool hitSpaceship, Vector3 hitPoint)
    {
        // Starts at the hit point; each branch moves it before placing its explosion.
        Vector3 spawnLocation = hitPoint;

        if (isRocketFromSky)
        {
            if (audioRocketJet != null)
            {
                audioRocketJet.Stop();
                Singleton<SoundManager>.instance.SetAudioSourceParent(audioRocketJet);
                audioRocketJet = null;
            }

            // Hit particles on the ship appear only when its shield is at or below zero; the
            // explosion plays either way.
            if (hitSpaceship && Singleton<GameController>.instance.GetSpaceshipController().shield <= 0f)
            {
                Singleton<PoolController>.instance.SpawnRocketFromSkyHitParticles(spawnLocation);
            }

            // The explosion goes at the rocket's own explosion offset, not the hit point, and is
            // turned 180 degrees for a rocket flying left.
            spawnLocation = transform.position + localRocketFromSkyExplosionPosition;
            GameObject explosion = Singleton<PoolController>.instance.SpawnRocketFromSkyExplosionParticles(spawnLocation);
            if (this.direction.x < 0f)
            {
                explosion.transform.Rotate(new Vector3(0f, 180f, 0f));
            }
            Singleton<SoundManager>.instance.Play3DRandomPitch (Sounds.ABDUCTOR_rocket_explosion, this.transform.position, 0.75f, 1.25f, 1f);
        }
        else if (isFighterPlane)
        {
        }
        else if (isSatellite)
        {
            if (audioSatelliteFlying != null)
            {
                audioSatelliteFlying.Stop();
                Singleton<SoundManager>.instance.SetAudioSourceParent(audioSatelliteFlying);
                audioSatelliteFlying = null;
            }

            if (hitSpaceship && Singleton<GameController>.instance.GetSpaceshipController().shield <= 0f)
            {
                Singleton<PoolController>.instance.SpawnRocketFromSkyHitParticles(spawnLocation);
            }

            spawnLocation = transform.position + localRocketFromSkyExplosionPosition;
            GameObject explosion = Singleton<PoolController>.instance.SpawnSatelliteExplosionParticles(spawnLocation);
            Singleton<SoundManager>.instance.Play3DRandomPitch (Sounds.ABDUCTOR_satellite_explode, this.transform.position, 0.75f, 1.25f, 1f);
            if (this.direction.x < 0f)
            {
                explosion.transform.Rotate(new Vector3(0f, 180f, 0f));
            }
        }
        else
        {
            if (audioAsteroidFalling != null)
            {
                audioAsteroidFalling.Stop();
                Singleton<SoundManager>.instance.SetAudioSourceParent(audioAsteroidFalling);
                audioAsteroidFalling = null;
            }

            // A hit on the ship plays the meteor sound with no distance fade, while a ground crash
            // scales its sound by distance.
            if (hitSpaceship)
            {
                if (Singleton<GameController>.instance.GetSpaceshipController().shield <= 0f)
                {
                    Singleton<PoolController>.instance.SpawnAsteroidHitParticles(isSmallAsteroid, spawnLocation);
                }

                Singleton<SoundManager>.instance.Play2DRandomPitch (Sounds.ABDUCTOR_meteor_UFO, 1f, 1.25f, 1f);
            }
            else
            {
                // The crash effect goes at the asteroid's leading edge, the centre plus direction
                // times radius; radius 2 falling along (0,-1,0) puts it 2 units below the centre.
                spawnLocation = transform.position + direction * radius;
                Singleton<PoolController>.instance.SpawnAsteroidCrashParticles(isSmallAsteroid, spawnLocation);

                AudioSource source = Singleton<SoundManager>.instance.Play2DRandomPitch(Sounds.ABDUCTOR_meteor_ground, 1f, 1.25f, 1f);
                if (source != null)
                {
                    // The volume is 12 over the distance to the ship, capped at 0.75: at 24 units
                    // it is 0.5, and at 16 units or nearer it is 0.75.
                    source.volume = 12f / Vector3.Distance(transform.position, Singleton<GameController>.instance.GetSpaceshipController().transform.position);
                    source.volume = Mathf.Clamp(source.volume, 0f, 0.75f);
                }
            }

            // Hits and crashes both place the explosion at this same leading edge.
            spawnLocation = transform.position + direction * radius;
            Singleton<PoolController>.instance.SpawnAsteroidExplosionParticles(spawnLocation);
        }

        // Every kind ends here with Destroy; any looping source was stopped and handed to the
        // SoundManager first.
        Destroy(gameObject);
    }

    private void Awake()
    {
        if (isRocketFromSky)
        {
            this.localRocketFromSkyExplosionPosition = this.transform.FindChild("RocketFromSky_Explosion").transform.localPosition;
        }
    }

    private void FixedUpdate()
    {
        // Rotation is applied as Euler degrees each physics step, so the spin rate depends on the
        // fixed timestep.
        transform.Rotate(this.rotation);
        // Speed 0.5 with direction (1,0,0) moves half a unit each FixedUpdate.
        transform.position = Vector3.MoveTowards(transform.position, transform.position + direction, speed);

        if (isRocketFromSky)
        {
            // The return skips the rest of the step once Remove has run.
            if (this.direction.x > 0f)
            {
                if (transform.position.x > 400f)
                {
                    Remove (false, Vector3.zero);
                    return;
                }
            }
            if (this.direction.x < 0f)
            {
                if (transform.position.x < -400f)
                {
                    Remove (false, Vector3.zero);
                    return;
                }
            }
        }
        else if (isFighterPlane)
        {
            // Range uses x and y only, like the gun's tracking.
            float dist = Vector2.Distance(transform.position, Singleton<GameController>.instance.GetSpaceshipController().transform.position);
            if (dist < this.fighterPlaneFireRange)
            {
                if (this.direction.x > 0f)
                {
                    // A plane fires only while the ship is more than 10 units ahead: flying right
                    // with the ship at x 50, it fires at x 39 but not at x 45.
                    if (transform.position.x < Singleton<GameController>.instance.GetSpaceshipController().transform.position.x - 10f)
                    {
                        actualGuns[this.actualGunIndex].transform.LookAt(Singleton<GameController>.instance.GetSpaceshipController().transform.position);
                        Fire(actualGuns[this.actualGunIndex]);
                    }
                }
                else
                {
                    if (transform.position.x > Singleton<GameController>.instance.GetSpaceshipController().transform.position.x + 10f)
                    {
                        actualGuns[this.actualGunIndex].transform.LookAt(Singleton<GameController>.instance.GetSpaceshipController().transform.position);
                        Fire(actualGuns[this.actualGunIndex]);
                    }
                }
            }
        }
        else if (isSatellite)
        {
            float dist = Vector2.Distance(transform.position, Singleton<GameController>.instance.GetSpaceshipController().transform.position);
            if (dist < this.fighterPlaneFireRange)
            {
                // A satellite fires whenever the ship is in range, with no check on which side the
                // ship is.
                actualGuns[0].transform.LookAt(Singleton<GameController>.instance.GetSpaceshipController().transform.position);
                Fire (actualGuns[0]);
            }
        }
        else
        {
            if (transform.position.y - radius < 0f)
            {
                Remove(false, Vector3.zero);
            }
        }
    }

    private void Fire(Transform gunTrans)
    {
        // The cooldown is kept per object; with attackSpeed 2, shots come at most every 2 seconds.
        if (fireCooldown < Time.time)
        {
            fireCooldown = Time.time + fighterPlaneFireSpeed;
            GameObject bulletObject = Singleton<PoolController>.instance.SpawnBullet(gunTrans.position, gunTrans.rotation);
            Bullet bullet = bulletObject.GetComponent<Bullet>();
            // This Setup gives the bullet no gun, so its timeout and hits report to the
            // GameController, which is handed the bullet through AddFighterPlaneBullet.
            bullet.Setup(fighterPlaneBulletDamage, fighterPlaneBulletSpeed);
            Singleton<GameController>.instance.AddFighterPlaneBullet(bullet);
        }
    }
}
