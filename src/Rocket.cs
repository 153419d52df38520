/*
 * A pooled rocket launched by a RocketControlTower, which moves it every frame. Setup records the
 * direction, attaches a looping jet sound and starts two timers: a ten-second timeout on the
 * PoolController and, on the rocket itself, a once-a-second check of x against ±400. Either timer,
 * or a hit, calls Remove, which spawns the effects and hands the rocket to its tower. The tower
 * then calls DestroyObject to stop the sound and the timeout and return the rocket to the pool.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Rocket : MonoBehaviour
{
    public float damage;

    public GameObject rocketHitParticles;
    public GameObject rocketExplosionParticles;

    /// <summary>
    /// Offset of the Rocket_Explosion child, read once in Start; every explosion is placed there
    /// instead of at the hit point.
    /// </summary>
    private Vector3 localRocketExplosionPosition;
    private RocketControlTower controlTower;
    private bool goingRight;
    private AudioSource audioRocketJet;
    private Coroutine coroutine_remove;

    public void Setup(RocketControlTower controlTower, float damage, bool goingRight)
    {
        this.damage = damage;
        this.controlTower = controlTower;
        this.goingRight = goingRight;
        // DestroyObject clears this field, so each flight fetches a new jet source; if Play3DLoop
        // returns null, the rocket flies silent.
        if (audioRocketJet == null)
        {
            audioRocketJet = Singleton<SoundManager>.instance.Play3DLoop(Sounds.ABDUCTOR_rocket_jet, this.transform.position, 0.8f);
            if (audioRocketJet != null)
            {
                // Linear rolloff fades the jet to silence at 100 units, and parenting makes the
                // sound follow the rocket.
                audioRocketJet.rolloffMode = AudioRolloffMode.Linear;
                audioRocketJet.maxDistance = 100f;
                audioRocketJet.transform.SetParent(this.transform);
            }
        }

        if (Singleton<LocalSettings>.instance.soundOn && audioRocketJet != null)
        {
            audioRocketJet.Play();
        }

        if (this.coroutine_remove != null)
        {
            Singleton<PoolController>.instance.StopCoroutine(coroutine_remove);
        }

        this.coroutine_remove = Singleton<PoolController>.instance.StartCoroutine(RemoveRocketAfterCo(this));
        StartCoroutine(DestroyAtLimitCo());
    }

    private IEnumerator RemoveRocketAfterCo(Rocket rocket)
    {
        yield return new WaitForSeconds(10f);
        // This null check catches a rocket whose object was destroyed during the wait.
        if (rocket != null)
        {
            Remove(false, this.transform.position);
        }
    }

    public void Remove(bool hitSpaceship, Vector3 hitPoint)
    {
        if (hitSpaceship)
        {
            Singleton<PoolController>.instance.SpawnRocketHitParticles(hitPoint);
        }

        // The hitPoint argument only places the hit particles; the explosion always goes at the
        // rocket's explosion offset.
        hitPoint = transform.position + localRocketExplosionPosition;
        GameObject explosion = Singleton<PoolController>.instance.SpawnRocketExplosionParticles(hitPoint);
        // The explosion is turned 180 degrees about y for a rocket flying left.
        if (!this.goingRight)
        {
            explosion.transform.Rotate(new Vector3(0f, 180f, 0f));
        }

        Singleton<SoundManager>.instance.Play3DRandomPitch(Sounds.ABDUCTOR_missile_explosion, this.transform.position, 1f, 1.5f, 1f);
        // The tower drops the rocket from its list and calls DestroyObject.
        this.controlTower.RemoveRocket(this);
    }

    /// <summary>
    /// However the rocket goes back to the pool, on a hit or with all of its tower's, its timeout is
    /// stopped and its jet sound handed back.
    /// </summary>
    public void DestroyObject()
    {
        if (audioRocketJet != null)
        {
            audioRocketJet.Stop();
            // The source is stopped and handed to the SoundManager before the rocket is pooled;
            // clearing the field makes the next Setup fetch a new one.
            Singleton<SoundManager>.instance.SetAudioSourceParent(audioRocketJet);
            audioRocketJet = null;
        }

        if (this.coroutine_remove != null)
        {
            Singleton<PoolController>.instance.StopCoroutine(coroutine_remove);
        }

        Singleton<PoolController>.instance.RemoveRocket(this.gameObject);
    }

    private void Start()
    {
        localRocketExplosionPosition = this.transform.FindChild("Rocket_Explosion").transform.localPosition;
    }

    /// <summary>
    /// Checks the ±400 limit every second of each flight; started by Setup, as Start runs only once
    /// for a pooled rocket, and stopped when the rocket goes back to the pool.
    /// </summary>
    private IEnumerator DestroyAtLimitCo()
    {
        while (true)
        {
            // A rocket is judged only by the edge it flies toward: at x 401 a right-flying rocket
            // is removed and a left-flying one is not.
            if (this.goingRight)
            {
                if (this.transform.position.x > 400f)
                {
                    Remove(false, Vector3.zero);
                }
            }

            if (!this.goingRight)
            {
                if (this.transform.position.x < -400f)
                {
                    Remove(false, Vector3.zero);
                }
            }
            yield return new WaitForSeconds(1f);
        }
    }
}
