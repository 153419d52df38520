/*
 * Keeps reusable instances of one prefab under a child holder transform and hands them out by
 * toggling their active state instead of destroying them. The constructor starts a coroutine on a
 * MonoBehaviour found on the parent, and that coroutine creates the starting copies one per fixed
 * update, so the pool fills gradually. Spawn reuses the first inactive instance or creates a new
 * one when none is free. BackToPool deactivates an instance after a delay, which makes it free
 * again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
public class ObjectPool
{
    private Vector3 CREATION_POSITION = new Vector3(15000, 15000, 15000);

    private Transform parent;
    private GameObject prefab;
    private Transform insideParent;
    private List<GameObject> pool;
    private MonoBehaviour mono;
    public ObjectPool(Transform parent, GameObject prefab, int amount)
    {
        this.parent = parent;
        // The holder is named after the prefab and groups its instances under the parent; its
        // scale is reset so that children set to localScale one keep their prefab size.
        this.insideParent = new GameObject(prefab.name + "Parent").transform;
        this.insideParent.SetParent(parent);
        this.insideParent.localScale = Vector3.one;
        // Both coroutines run on this component, so the parent must carry a MonoBehaviour whose
        // GameObject stays active for the initial fill and the delayed returns to finish.
        this.mono = parent.GetComponent<MonoBehaviour>();
        this.prefab = prefab;
        this.CreatePool(amount);
    }
    public GameObject Spawn(Vector3 position)
    {
        // An instance counts as free only by activeSelf, so the first inactive one wins, including
        // any object deactivated by other code.
        for (int i = 0; i < pool.Count; i++)
        {
            if (!pool[i].activeSelf)
            {
                pool[i].transform.position = position;
                pool[i].SetActive(true);
                return pool[i];
            }
        }
        // No instance is free, so the pool grows by one; it never shrinks.
        return AddToPool(position);
    }
    public GameObject Spawn(Vector3 position, Quaternion rotation)
    {
        for (int i = 0; i < pool.Count; i++)
        {
            if (!pool[i].activeSelf)
            {
                pool[i].transform.position = position;
                pool[i].transform.rotation = rotation;
                pool[i].SetActive(true);
                return pool[i];
            }
        }
        GameObject added = AddToPool(position);
        added.transform.rotation = rotation;
        return added;
    }

    public void BackToPool(GameObject go, float delay)
    {
        mono.StartCoroutine(BackToPoolCo(go, delay));
    }

    /// <summary>
    /// Deactivating the object is what returns it, since Spawn looks only for inactive instances.
    /// </summary>
    private IEnumerator BackToPoolCo(GameObject go, float delay)
    {
        yield return new WaitForSeconds(delay);
        go.SetActive(false);
    }


    private void CreatePool(int amount)
    {
        mono.StartCoroutine(CreatePoolCo(amount));
    }
    private GameObject AddToPool(Vector3 position)
    {
        // Unlike the copies from CreatePoolCo, an added instance stays active because it goes
        // straight to the caller.
        GameObject go = GameObject.Instantiate(prefab, position, Quaternion.identity);
        go.transform.SetParent(insideParent);
        go.transform.localScale = Vector3.one;
        go.transform.position = position;
        pool.Add(go);
        return go;
    }
    private IEnumerator CreatePoolCo(int amount)
    {
        // StartCoroutine runs this body up to its first yield at once, so the list exists when the
        // constructor returns. Spawns made before the fill ends are covered by AddToPool; for
        // example, an amount of 20 takes 20 fixed steps to fill.
        pool = new List<GameObject>();
        for(int i=0; i<amount; i++)
        {
            GameObject go = GameObject.Instantiate(prefab, Vector3.zero, Quaternion.identity);
            go.transform.SetParent(insideParent);
            go.transform.localScale = Vector3.one;
            go.SetActive(false);
            pool.Add(go);
            yield return new WaitForFixedUpdate();
        }
    }
}
