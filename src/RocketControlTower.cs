/*
 * A rocket battery that fires while a spaceman mans it. Each Update, if the ship exists and the
 * rocket count is under maxSpawnAmount, Fire launches a pooled rocket 75 units to one side of the
 * ship, aimed at it, after a random cooldown. The tower moves its rockets every frame and takes
 * them back through RemoveRocket. Manning starts a looping alert sound and turns on the alert
 * light, texture and rotating lights; unmanning fades the sound and turns them off. A single alert
 * source is shared by all towers through static fields and attached to the tower being manned when
 * none exists.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RocketControlTower : MonoBehaviour
{
    /// <summary>
    /// Zero means no limit, because Update then fires whatever the rocket count.
    /// </summary>
    public int maxSpawnAmount = 4;
    public float damage = 2f;
    /// <summary>
    /// The gap between launches, in seconds, is drawn anew from this range after each rocket.
    /// </summary>
    public float minFireRate = 1f;
    public float maxFireRate = 2f;
    public float projectileSpeed = 2f;

    private List<Rocket> rockets = new List<Rocket>();

    private bool isManned;
    private bool isBeingManned;
    private SpacemanAI spacemanManningTower;
    private Transform spacemanParent;
    private Material graphicsMaterial;
    private float fireCooldown;
    private Animation lightAnimation;
    private RotationScript rotationLightsScript;
    /// <summary>
    /// Static, so every tower plays and fades the same source, which lives on the tower that
    /// created it.
    /// </summary>
    private static AudioSource alertTowerSource;
    /// <summary>
    /// Shared like the source, and run on the tower that holds the source, so any tower manned
    /// next can stop the fade that another tower started.
    /// </summary>
    private static Coroutine coroutine_audioAlertFade;

    public void RemoveAllRockets()
    {
        // Each rocket goes back to the pool here with no explosion effects, and the list is
        // emptied after the loop.
        foreach (Rocket rocket in rockets)
        {
            rocket.DestroyObject();
        }
        rockets.Clear();
    }

    public bool IsBeingManned()
    {
        return isBeingManned;
    }

    public void BeingManned(SpacemanAI spaceman)
    {
        isBeingManned = true;
    }

    public void Manned(SpacemanAI spaceman)
    {
        spacemanManningTower = spaceman;
        // Same seat placement as the gun: zero offset, a -90 degree yaw and unit scale under
        // SpacemanParent.
        spaceman.transform.SetParent(spacemanParent);
        spaceman.transform.localPosition = Vector3.zero;
        spaceman.transform.localEulerAngles = new Vector3(0f, -90f, 0f);
        spaceman.transform.localScale = Vector3.one;
        isManned = true;

        if (alertTowerSource == null)
        {
            // The source is attached to this tower's GameObject, which is why the fades find their
            // tower through GetComponent on the source.
            alertTowerSource = this.gameObject.Attach3DAudioSource(Sounds.ABDUCTOR_tower_alert, 1f);
            alertTowerSource.loop = true;
        }

        if (Singleton<LocalSettings>.instance.soundOn)
        {
            // Without this, a fade still running from an unmanning would keep lowering the volume
            // just set to 1 and then stop the sound.
            if (coroutine_audioAlertFade != null)
            {
                alertTowerSource.GetComponent<RocketControlTower>().StopCoroutine(coroutine_audioAlertFade);
            }
            alertTowerSource.volume = 1f;
            alertTowerSource.Play();
        }

        TurnAlertGraphicsOn();
    }

    public void Unmanned()
    {
        if (spacemanManningTower != null)
        {
            spacemanManningTower.transform.SetParent(null);
        }
        isManned = false;

        if (alertTowerSource != null)
        {
            RocketControlTower sourceTower = alertTowerSource.GetComponent<RocketControlTower>();
            // A running fade is stopped first, so two fades never lower the volume together.
            if (coroutine_audioAlertFade != null)
            {
                sourceTower.StopCoroutine(coroutine_audioAlertFade);
            }

            coroutine_audioAlertFade = sourceTower.StartCoroutine(AudioAlertFadeCo());
        }

        TurnAlertGraphicsOff();
    }

    private IEnumerator AudioAlertFadeCo()
    {
        // 80 steps of 0.0125 take the volume from 1 down to 0, one step per physics update, before
        // the source is stopped.
        float increment = 0.0125f;
        for (int i = 0; i < 80; ++i)
        {
            alertTowerSource.volume -= increment;
            yield return new WaitForFixedUpdate();
        }
        alertTowerSource.Stop();
    }

    /// <summary>
    /// Only the flags are cleared; the alert sound and lights are left unchanged.
    /// </summary>
    public void SpacemanDied()
    {
        isManned = false;
        isBeingManned = false;
    }

    private void TurnAlertGraphicsOn()
    {
        // The lit texture and white emission mark a manned tower; TurnAlertGraphicsOff undoes them
        // with the unlit texture and black emission.
        graphicsMaterial.mainTexture = Textures.ControlTowerOn;
        graphicsMaterial.SetColor("_EmissionColor", Color.white);
        lightAnimation.Play("Activate");

        // The rotating lights are active only while the tower is manned.
        rotationLightsScript.gameObject.SetActive(true);
        rotationLightsScript.Begin();
    }

    private void TurnAlertGraphicsOff()
    {
        graphicsMaterial.mainTexture = Textures.ControlTowerOff;
        graphicsMaterial.SetColor("_EmissionColor", Color.black);
        lightAnimation.Play("Deactivate");

        // Stop is called while the object is still active, and only then is the object hidden.
        rotationLightsScript.Stop();
        rotationLightsScript.gameObject.SetActive(false);
    }

    private void Awake()
    {
        Singleton<GameController>.instance.RegisterRocketControlTower(this);
        spacemanParent = transform.FindChild("SpacemanParent");
        graphicsMaterial = transform.FindChild("ControlTower").GetComponent<Renderer>().material;
        lightAnimation = transform.FindChild("Bunker_ControlTower_AlertLight").GetComponent<Animation>();
        // The light starts in its Off clip with the rotating lights hidden, then
        // TurnAlertGraphicsOff sets the unlit look, so an unmanned tower looks off from the start.
        lightAnimation.Play("Off");
        rotationLightsScript = transform.FindChild("Bunker_ControlTower_AlertLight/RotatingLights").GetComponent<RotationScript>();
        rotationLightsScript.gameObject.SetActive(false);
        TurnAlertGraphicsOff();
    }

    private void Update()
    {
        if (Singleton<GameController>.instance.GetSpaceshipController() != null)
        {
            if (isManned)
            {
                if (maxSpawnAmount == 0 || rockets.Count < maxSpawnAmount)
                {
                    Fire();
                }
            }
        }

        UpdateRockets();
    }

    private void UpdateRockets()
    {
        for (int i = 0; i < rockets.Count; ++i)
        {
            // Same step rule as the gun's bullets: projectileSpeed * deltaTime units along
            // forward, at most one unit a frame.
            rockets[i].transform.localPosition = Vector3.MoveTowards(
                rockets[i].transform.position,
                rockets[i].transform.position + rockets[i].transform.forward,
                Time.deltaTime * projectileSpeed);
        }
    }

    /// <summary>
    /// Called by Rocket.Remove after its effects; removing the rocket also frees a slot under
    /// maxSpawnAmount.
    /// </summary>
    public void RemoveRocket(Rocket rocket)
    {
        rockets.Remove(rocket);
        rocket.DestroyObject();
    }

    private void Fire()
    {
        if (fireCooldown < Time.time)
        {
            // With minFireRate 1 and maxFireRate 2, the next launch comes 1 to 2 seconds later.
            fireCooldown = Time.time + Random.Range (minFireRate, maxFireRate);
            // Half the rockets start 75 units left of the ship and fly right, and half start 75
            // units right and fly left.
            bool leftToRight = Random.value < 0.5f;
            float extraX = leftToRight ? -75 : 75;
            // The integer overload of Random.Range excludes its upper end, so the height offset is
            // one of -3 through 2.
            float extraY = Random.Range (-3, 3);
            Vector3 spawnPos = new Vector3(
                                   Singleton<GameController>.instance.GetSpaceshipController().transform.position.x + extraX,
                                   Singleton<GameController>.instance.GetSpaceshipController().transform.position.y + extraY,
                                   Singleton<GameController>.instance.GetSpaceshipController().transform.position.z);
            GameObject rocketObj = Singleton<PoolController>.instance.SpawnRocket(spawnPos, Quaternion.identity);
            // LookAt points the rocket's forward at where the ship is at launch; this tower never
            // re-aims it, as UpdateRockets only moves it along that forward.
            rocketObj.transform.LookAt(Singleton<GameController>.instance.GetSpaceshipController().transform.position);
            ParticleSystem rocketJet = rocketObj.transform.Find("Jet").GetComponent<ParticleSystem>();
            // The jet particles are rotated half a turn for right-flying rockets.
            rocketJet.startRotation = leftToRight ? Mathf.PI : 0f;
            Rocket rocket = rocketObj.GetComponent<Rocket>();
            // Setup takes the same direction flag, so the rocket flips its explosion and checks
            // the correct x limit.
            rocket.Setup(this, damage, leftToRight);
            rockets.Add(rocket);
        }
    }
}
