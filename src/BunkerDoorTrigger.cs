/*
 * Opens and closes a door animation depending on how many colliders tagged as spacemen are inside
 * this trigger. The trigger callbacks keep a running count. A coroutine started in Awake checks
 * that count every 0.2 seconds and plays the Open or Close clip, with a 3D sound, only when the
 * door's state changes.
 */
using UnityEngine;
using System.Collections;

public class BunkerDoorTrigger : MonoBehaviour
{
    public bool findUnderSameParent;

    bool open;

    Animation anim;

    void Awake()
    {
        // When set, this takes the first Animation found under this object's parent, so the object
        // must have a parent; otherwise it searches this object and its ancestors.
        if (findUnderSameParent)
            anim = transform.parent.GetComponentInChildren<Animation>();
        else
            anim = GetComponentInParent<Animation>();
        StartCoroutine(DetectSpacemenCo());
    }


    IEnumerator DetectSpacemenCo()
    {
        while (true)
        {
            yield return new WaitForSeconds(0.2f);
            // A count of zero closes the door and any nonzero count opens it. Because the count is
            // checked on a 0.2-second poll, several enters or exits within one tick cause at most
            // one clip, and the open flag stops a clip from replaying.
            if (numberInTrigger == 0)
            {
                if(open)
                {
                    anim.Play("Close");
                    open = false;

                    AudioSource s = Singleton<SoundManager>.instance.Play3D(Sounds.ABDUCTOR_bunker_doorDOWN, transform.position, 1f);
                    if (s != null)
                    {
                        s.maxDistance = 30;
                        s.volume = 0.3f;
                    }
                }
            }
            else if (!open)
            {
                anim.Play("Open");
                open = true;
                AudioSource s = Singleton<SoundManager>.instance.Play3D(Sounds.ABDUCTOR_bunker_doorUP, transform.position, 1f);
                if (s != null)
                {
                    s.maxDistance = 30;
                    s.volume = 0.3f;
                }
            }
        }
    }


    int numberInTrigger;
    void OnTriggerEnter(Collider coll)
    {
        if (coll.tag == Tags.Spaceman)
            numberInTrigger++;
    }
    void OnTriggerExit(Collider coll)
    {
        if (coll.tag == Tags.Spaceman)
            numberInTrigger--;
    }

    AudioSource audioDoorDown;
    AudioSource audioDoorUp;

}
