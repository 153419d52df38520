/*
 * An anti-air gun that fires only while a spaceman sits in it. Manned parents the spaceman under
 * the stand and sets the manned flag, and SpacemanDied clears the flags. Each Update then aims the
 * gun and calls Fire when a ray from the barrel meets the spaceship layer. Fire spawns pooled
 * bullets and keeps them in a list. This gun moves those bullets at the end of every Update,
 * manned or not, so shots already fired keep flying. Bullets leave the list through RemoveBullet,
 * called by the bullet on a hit or after its timeout, or all at once through RemoveAllBullets.
 */
using System.Collections.Generic;
using UnityEngine;

public class AALaser : MonoBehaviour
{
    public float damage = 2f;
    public float fireRate = 1f;
    public float projectileSpeed = 2f;
    /// <summary>
    /// When false the gun never turns, and it fires only if the ship happens to cross the barrel's
    /// current line.
    /// </summary>
    public bool trackPlayer;
    /// <summary>
    /// These are degrees per second for Quaternion.RotateTowards; the stand only turns about its
    /// vertical axis, and the barrel only tilts.
    /// </summary>
    public float pivotTrackingSpeed;
    public float gunTrackingSpeed;
    /// <summary>
    /// Compared with a distance in x and y only, because Update measures it with Vector2.Distance.
    /// </summary>
    public float trackingRange;

    /// <summary>
    /// Holds the bullets fired by this gun that have not yet been returned; UpdateBullets moves
    /// them each frame.
    /// </summary>
    private List<Bullet> bullets = new List<Bullet>();

    private bool isManned;
    private bool isBeingManned;
    private SpacemanAI spacemanManningGun;
    private Transform gunPivot;
    private Transform actualGun;
    private Transform spacemanParent;
    /// <summary>
    /// The Time.time after which the next shot may leave; it starts at zero, so the first aligned
    /// frame fires at once.
    /// </summary>
    private float fireCooldown;
    private Transform gunTransform;
    /// <summary>
    /// A mask with a single bit, for the layer named Spaceship; if that layer were 8, the mask
    /// would be 1 &lt;&lt; 8 = 256.
    /// </summary>
    private int shipLayerMask;
    private AudioSource sourceFire;

    public void RemoveAllBullets()
    {
        // The list is cleared only after the loop, because changing it inside foreach would throw.
        foreach (Bullet bullet in bullets)
        {
            bullet.DestroyObject();
        }
        bullets.Clear();
    }

    public bool IsBeingManned()
    {
        return isBeingManned;
    }

    /// <summary>
    /// Marks the gun as claimed by a spaceman who is still on the way; the spaceman argument is not
    /// kept.
    /// </summary>
    public void BeingManned(SpacemanAI spaceman)
    {
        isBeingManned = true;
    }

    public void Manned(SpacemanAI spaceman)
    {
        spacemanManningGun = spaceman;
        // The spaceman is snapped onto the SpacemanParent child with zero offset, a -90 degree yaw
        // and unit scale, so he turns with the stand.
        spaceman.transform.SetParent(spacemanParent);
        spaceman.transform.localPosition = Vector3.zero;
        spaceman.transform.localEulerAngles = new Vector3(0f, -90f, 0f);
        spaceman.transform.localScale = Vector3.one;
        isManned = true;

        AudioSource source = Singleton<SoundManager>.instance.Play2D(Sounds.ABDUCTOR_AA_mount, 1f);
        if (source != null)
        {
            // Loudness falls with distance to the ship: at 60 units it is 12 / 60 = 0.2, and
            // anything nearer than 40 units hits the 0.3 cap.
            source.volume = 12f / Vector3.Distance(transform.position, Singleton<GameController>.instance.GetSpaceshipController().transform.position);
            source.volume = Mathf.Clamp (source.volume, 0f, 0.3f);
        }
    }

    public void Unmanned()
    {
        if (spacemanManningGun != null)
        {
            // Detaches the spaceman to the scene root, keeping his world position.
            spacemanManningGun.transform.SetParent(null);
        }
        isManned = false;
    }

    public void SpacemanDied()
    {
        isManned = false;
        isBeingManned = false;
    }

    private void Awake()
    {
        shipLayerMask = 1 << LayerMask.NameToLayer("Spaceship");
        Singleton<GameController>.instance.RegisterAALaser(this);
        // These FindChild paths fix the prefab layout the gun needs: the stand that yaws, the
        // barrel nested two levels down that pitches, and the spaceman seat; the muzzle point is
        // taken through Search.
        gunPivot = transform.FindChild("SpaceGunStand");
        actualGun = transform.FindChild("SpaceGunStand/SpaceGunStand/SpaceGun");
        spacemanParent = transform.FindChild("SpaceGunStand/SpacemanParent");
        gunTransform = this.transform.Search("GunShootingPosition");
    }

    private void Update()
    {
        // Without a spaceship nothing is aimed or fired, but bullets still move.
        if (Singleton<GameController>.instance.GetSpaceshipController() != null)
        {
            if (isManned)
            {
                if (trackPlayer)
                {
                    float dist = Vector2.Distance(
                                     Singleton<GameController>.instance.GetSpaceshipController().transform.position,
                                     gunPivot.position);
                    if (dist < trackingRange)
                    {
                        Quaternion lookPivot = Quaternion.LookRotation(
                                                   Singleton<GameController>.instance.GetSpaceshipController().transform.position - gunPivot.position,
                                                   this.transform.up);
                        // Only the yaw of the look rotation is kept for the stand.
                        Quaternion lookPivotEuler = Quaternion.Euler(0f, lookPivot.eulerAngles.y, 0f);
                        gunPivot.localRotation = Quaternion.RotateTowards(gunPivot.localRotation, lookPivotEuler, Time.deltaTime * pivotTrackingSpeed);

                        Quaternion lookGun = Quaternion.LookRotation(
                                                 Singleton<GameController>.instance.GetSpaceshipController().transform.position - gunPivot.position,
                                                 this.transform.up);
                        // Only the pitch is kept for the barrel, which sits inside the stand and
                        // so inherits its yaw.
                        Quaternion lookGunEuler = Quaternion.Euler(lookGun.eulerAngles.x, 0f, 0f);
                        actualGun.localRotation = Quaternion.RotateTowards(actualGun.localRotation, lookGunEuler, Time.deltaTime * gunTrackingSpeed);

                        RaycastHit hit;
                        // The 100-unit ray runs along the barrel and sees only the Spaceship
                        // layer, so firing waits until the barrel has turned onto the ship; being
                        // inside trackingRange alone never fires.
                        if (Physics.Raycast(actualGun.position, actualGun.forward, out hit, 100f, shipLayerMask))
                        {
                            Fire();
                        }
                    }
                }
                else
                {
                    RaycastHit hit;
                    if (Physics.Raycast(actualGun.position, actualGun.forward, out hit, 100f, shipLayerMask))
                    {
                        Fire();
                    }
                }
            }
        }

        UpdateBullets();
    }

    private void UpdateBullets()
    {
        for (int i = 0; i < bullets.Count; ++i)
        {
            if (bullets[i] != null)
            {
                // Moving toward a point one unit ahead advances projectileSpeed * deltaTime units,
                // capped at one unit per frame; speed 2 at 0.016 s moves 0.032.
                bullets[i].transform.localPosition = Vector3.MoveTowards(
                    bullets[i].transform.position,
                    bullets[i].transform.position + bullets[i].transform.forward,
                    Time.deltaTime * projectileSpeed);
            }
        }
    }

    /// <summary>
    /// Called by the bullet itself; the bullet leaves the list before it goes back to the pool.
    /// </summary>
    public void RemoveBullet(Bullet bullet)
    {
        bullets.Remove(bullet);
        bullet.DestroyObject();
    }

    private void Fire()
    {
        // With fireRate 1 and a shot at Time.time 10, the next shot is allowed once Time.time
        // passes 11.
        if (fireCooldown < Time.time)
        {
            fireCooldown = Time.time + fireRate;
            // The bullet starts at the muzzle but takes the barrel's rotation, and UpdateBullets
            // then follows that rotation as its forward.
            GameObject bulletObject = Singleton<PoolController>.instance.SpawnBullet(gunTransform.position, actualGun.rotation);
            Bullet bullet = bulletObject.GetComponent<Bullet>();
            // Ties the bullet to this gun, so its hit or timeout calls RemoveBullet here.
            bullet.Setup(this, damage);
            bullets.Add(bullet);

            AudioSource source = Singleton<SoundManager>.instance.Play2DRandomPitch(Sounds.ABDUCTOR_AA_fire, 1f, 1.5f, 1f);
            if (source != null)
            {
                source.volume = 12f / Vector3.Distance(transform.position, Singleton<GameController>.instance.GetSpaceshipController().transform.position);
                source.volume = Mathf.Clamp (source.volume, 0f, 0.3f);
            }
        }
    }
}
