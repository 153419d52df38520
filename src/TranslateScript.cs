/*
 * Moves the object once per physics step at speed units per second, scaled by Time.deltaTime. The
 * move either runs steadily along an axis or goes back and forth between the start position and a
 * point backAndForthDistance along that axis. Both end points are fixed in Awake, so changing the
 * distance or axis later has no effect on back-and-forth travel.
 */
using UnityEngine;
using System.Collections;

public class TranslateScript : MonoBehaviour {
    public float speed = 2.0f;
    public Vector3 axis = Vector3.up;

    public ParticleSystemSimulationSpace simulationSpace;

    public bool backAndForth;
    public float backAndForthDistance;
    private Vector3 movePoint;
    private Vector3 startPoint;
    private bool movingBackwards;

    private Vector3 axisNormalised;

    void Awake() {
        startPoint = transform.localPosition;
        axisNormalised = axis.normalized;

        // The particle simulation space enum is reused only as a World or Local switch; for Local
        // the axis is turned into this object's frame, in its parent's space like localPosition.
        if (simulationSpace == ParticleSystemSimulationSpace.World) {
            // For World, the axis is used unturned but still added to localPosition, so it runs in
            // the parent's space.
            movePoint = transform.localPosition + (axisNormalised * backAndForthDistance);
        } else {
            Vector3 localSpaceNormalised = transform.localRotation * axisNormalised;
            movePoint = transform.localPosition + (localSpaceNormalised * backAndForthDistance);
        }
        StartCoroutine(TranslateCo());
    }

    private IEnumerator TranslateCo() {
        while (true) {
            // movingBackwards true means heading to movePoint and false means heading to
            // startPoint. It starts false while the object already sits at start, so the first
            // step flips it and the object heads out.
            if (backAndForth) {
                if (movingBackwards) {
                    transform.localPosition = Vector3.MoveTowards(transform.localPosition, movePoint, speed * Time.deltaTime);
                    // MoveTowards lands on the target once it is within one step, so this test is
                    // met.
                    if (transform.localPosition == movePoint) {
                        movingBackwards = false;
                    }
                } else {
                    transform.localPosition = Vector3.MoveTowards(transform.localPosition, startPoint, speed * Time.deltaTime);
                    if (transform.localPosition == startPoint) {
                        movingBackwards = true;
                    }
                }
            } else {
                // Local moves along the object's own axes; any other simulationSpace value moves
                // along world axes.
                transform.Translate(axisNormalised * speed * Time.deltaTime, simulationSpace == ParticleSystemSimulationSpace.Local ? Space.Self : Space.World);
            }
            yield return new WaitForFixedUpdate();
        }
    }
}
