/*
 * Positions and animates the game camera. Awake sets z to -30, tilts the camera 6 degrees about x
 * and records its starting height. Once BeginFollowingSpaceship supplies a ship, FixedUpdate eases
 * the camera toward it. Shake and zoom run as coroutines on the GameController singleton, and both
 * zoom calls stop any running zoom first because the two zooms share zoomAcceleration.
 */
using UnityEngine;
using System.Collections;

public class CameraController : MonoBehaviour
{
    SpaceshipController spaceshipController;

    bool shouldFollowSpaceship;

    Transform trans;
    Camera cam;
    float startYPosition;

    void Awake()
    {
        trans = transform;
        cam = GetComponent<Camera>();
        startYPosition = trans.position.y;

        trans.position = new Vector3(trans.position.x, trans.position.y, -30f);
        trans.eulerAngles = new Vector3(6f, 0, 0);
    }


    Coroutine coroutine_zoomOut;
    Coroutine coroutine_zoomIn;
    float zoomAcceleration;
    public void ShakeFromDamage(int power)
    {
        Singleton<GameController>.instance.StartCoroutine(ShakeFromDamageCo(power));
    }
    IEnumerator ShakeFromDamageCo(int power)
    {
        // Runs 6 fixed steps per unit of power, each offset scaled by power; for power 2, 12 steps
        // each nudge x and y by up to 0.4.
        for (int i = 0; i < 6 * power; i += 1)
        {
            trans.position = trans.position + new Vector3(Random.Range(-0.2f, 0.2f), Random.Range(-0.2f, 0.2f), 0) * power;
            yield return new WaitForFixedUpdate();
        }
    }

    public void ZoomInFromBeam()
    {
        if (coroutine_zoomOut != null)
            Singleton<GameController>.instance.StopCoroutine(coroutine_zoomOut);
        if (coroutine_zoomIn != null)
            Singleton<GameController>.instance.StopCoroutine(coroutine_zoomIn);
        coroutine_zoomIn = Singleton<GameController>.instance.StartCoroutine(ZoomInFromBeamCo());
        
    }
    IEnumerator ZoomInFromBeamCo()
    {
        zoomAcceleration = 0;
        // The field of view shrinks by a growing step (0, 0.02, 0.04, ...) until it drops below
        // 50, then snaps to exactly 50.
        while (cam.fieldOfView > 50)
        {
            cam.fieldOfView -= zoomAcceleration;
            zoomAcceleration += 0.02f;
            if (cam.fieldOfView < 50)
                break;
            yield return new WaitForFixedUpdate();
        }
        cam.fieldOfView = 50;
    }

    public void ZoomOutFromBeam()
    {
        if (coroutine_zoomOut != null)
            Singleton<GameController>.instance.StopCoroutine(coroutine_zoomOut);
        if (coroutine_zoomIn != null)
            Singleton<GameController>.instance.StopCoroutine(coroutine_zoomIn);
        coroutine_zoomOut = Singleton<GameController>.instance.StartCoroutine(ZoomOutFromBeamCo());
        
    }
    IEnumerator ZoomOutFromBeamCo()
    {
        zoomAcceleration = 0.6f;
        // Steps start at 0.6 and drop by 0.02 per frame, adding about 9.3 degrees over 30 frames;
        // afterwards the value is pinned to 60.
        for(int i = 0; i < 30; i += 1)
        {
            cam.fieldOfView += zoomAcceleration;
            zoomAcceleration -= 0.02f;
            if (cam.fieldOfView > 60)
                break;
            yield return new WaitForFixedUpdate();
        }
        cam.fieldOfView = 60;
    }

    public void BeginFollowingSpaceship(SpaceshipController sc)
    {
        spaceshipController = sc;
        shouldFollowSpaceship = true;
    }

    void FixedUpdate()
    {
        if(shouldFollowSpaceship && spaceshipController != null)
        {
            // Speed is twice the horizontal gap, so a 5-unit gap moves the camera at 10 units per
            // second and it slows as it closes in; y returns to the starting height and z stays
            // unchanged.
            float acceleration = Mathf.Abs(transform.position.x - spaceshipController.transform.position.x) * 2f;
            transform.position = Vector3.MoveTowards(transform.position, new Vector3(spaceshipController.transform.position.x, startYPosition, transform.position.z), acceleration * Time.deltaTime);
        }
    }
}
