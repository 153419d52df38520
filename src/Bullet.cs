/*
 * A pooled projectile shared by anti-air guns and fighter planes. The Setup overload that runs
 * decides the owner: the gun passed in, or the GameController when there is none. Setup starts a
 * six-second timeout on the PoolController, and Remove handles a hit. Both hand the bullet to the
 * owner's remove call, and for a gun that call returns it to the pool through DestroyObject.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Bullet : MonoBehaviour
{
    public float damage;
    public float fighterPlaneSpeed;

    private Transform myTransform;
    private AALaser aaLaser;
    /// <summary>
    /// The timeout is started on the PoolController, so stopping it also goes through the
    /// PoolController.
    /// </summary>
    private Coroutine coroutine_remove;

    /// <summary>
    /// Fighter plane setup; aaLaser is cleared, so a pooled bullet last used by a gun reports to the
    /// GameController.
    /// </summary>
    public void Setup(float damage, float speed)
    {
        this.myTransform = this.transform;
        this.damage = damage;
        this.aaLaser = null;
        this.fighterPlaneSpeed = speed;
        if (this.coroutine_remove != null)
        {
            Singleton<PoolController>.instance.StopCoroutine(coroutine_remove);
        }

        coroutine_remove = Singleton<PoolController>.instance.StartCoroutine(RemoveAfterCo());
    }

    /// <summary>
    /// Any timeout left from an earlier use of this pooled bullet is stopped first, so it cannot
    /// return the bullet during the new flight.
    /// </summary>
    public void Setup(AALaser laser, float damage)
    {
        this.myTransform = this.transform;
        this.damage = damage;
        this.aaLaser = laser;
        if (this.coroutine_remove != null)
        {
            Singleton<PoolController>.instance.StopCoroutine(coroutine_remove);
        }

        coroutine_remove = Singleton<PoolController>.instance.StartCoroutine(RemoveAfterCo());
    }

    /// <summary>
    /// Six seconds after Setup the bullet goes to its owner as on a hit, but with no impact effect
    /// or sound.
    /// </summary>
    private IEnumerator RemoveAfterCo()
    {
        yield return new WaitForSeconds(6f);
        if (aaLaser == null)
        {
            Singleton<GameController>.instance.RemoveFighterPlaneBullet(this);
        }
        else
        {
            aaLaser.RemoveBullet(this);
        }
    }

    public void Remove()
    {
        // Every hit spawns an impact effect, but only gun bullets play the hit sound.
        Singleton<PoolController>.instance.SpawnAALaserImpact(myTransform.position);
        if (aaLaser == null)
        {
            Singleton<GameController>.instance.RemoveFighterPlaneBullet(this);
        }
        else
        {
            Singleton<SoundManager>.instance.Play3D(Sounds.ABDUCTOR_AA_hit, myTransform.position, 1f);
            aaLaser.RemoveBullet(this);
        }
    }

    public void DestroyObject()
    {
        // Whoever returns it, its 6-second removal is stopped, so it isn't returned a second time.
        if (coroutine_remove != null)
        {
            Singleton<PoolController>.instance.StopCoroutine(coroutine_remove);
        }

        Singleton<PoolController>.instance.RemoveBullet(this.gameObject);
    }
}
