/*
 * A beamable scene object that registers with the GameController on Start and records its resting
 * height on Awake. Once a beam releases it, it drops back to that height with accelerating speed,
 * and a new beam cancels the fall.
 */
using UnityEngine;
using System.Collections;

public class MiscObjectController : MonoBehaviour , BeamableObject {

	public float weight;
	private Coroutine coroutine_FallFromBeamCo;
	private float startYPos;

	private bool isInteractable = true;
	public bool IsGettingBeamed {
		get { return isGettingBeamed; }
		set { isGettingBeamed = value; }
	}
	public Transform MyTransform { get { return transform; } }
	public float Weight { get { return weight; } }
	private bool isGettingBeamed;
	private Coroutine coroutine_gettingBeamed;
	public StageObjectiveType ObjectiveType { get { return objectiveType; } set { objectiveType = value; } }
	public Coroutine Coroutine_GettingBeamed { get { return coroutine_gettingBeamed; } set { coroutine_gettingBeamed = value; } }

	StageObjectiveType objectiveType;
	void Awake () {
		objectiveType = StageObjectiveType.MiscObject;
		// This height is the floor that FallFromBeamCo returns to.
		startYPos = transform.position.y;
	}

    void Start () {
		Singleton<GameController>.instance.AddMiscObject (this);
    }

	void CollectedMiscObject(){
		Singleton<GameController>.instance.DestroyBeamableObject (this);
	}
		
	void FallFromBeam(){
		coroutine_FallFromBeamCo = StartCoroutine (FallFromBeamCo());
	}

	IEnumerator FallFromBeamCo(){
		float fallSpeed = 0;
		while(transform.position.y>startYPos){
			transform.position = Vector3.MoveTowards (transform.position, new Vector3(transform.position.x,startYPos,transform.position.z), Time.deltaTime*fallSpeed);
			// The speed grows by 9.8 units per second each second, so the first frame moves
			// nothing and after one second the step is about 9.8 times deltaTime.
			fallSpeed += Time.deltaTime * 9.8f;
			yield return null;
		}
		// If the object started at or below startYPos, the loop never runs and this line puts it
		// at that height.
		transform.position = new Vector3(transform.position.x,startYPos,transform.position.z);
		ReachedGroundAfterBeingBeamed ();
	}
	void ReachedGroundAfterBeingBeamed(){
		
	}
	public void StopFallingFromBeam(){
		if(coroutine_FallFromBeamCo!=null){
			StopCoroutine (coroutine_FallFromBeamCo);
		}
	}
	public bool IsInteractable(){
		return isInteractable;
	}

	public void GettingBeamed(){
		// The guard makes repeated calls do nothing until StoppedGettingBeamed runs.
		if(!IsGettingBeamed){
			IsGettingBeamed = true;
			StopFallingFromBeam ();
		}
	}

	public void StoppedGettingBeamed(){
		if(IsGettingBeamed){
			IsGettingBeamed = false;
			// Stopping first keeps two fall coroutines from moving the object at once.
			StopFallingFromBeam ();
			FallFromBeam ();
		}
	}

	public void DestroyObject(){
		Singleton<GameController>.instance.UnregisterMiscObject (this);
	}
}
