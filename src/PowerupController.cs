using UnityEngine;
using System.Collections;

/// <summary>
/// A power-up lying in a stage. Beamed up like a misc object, but it counts for no objective;
/// capturing it hands its effect to the ship.
/// </summary>
public class PowerupController : MonoBehaviour , BeamableObject {

	public PowerupType powerupType;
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
		// None is never an objective, so capturing a power-up moves no counter.
		objectiveType = StageObjectiveType.None;
		// Captured before any beaming, as the height every fall ends at.
		startYPos = transform.position.y;
	}

	void Start () {
		Singleton<GameController>.instance.AddPowerup (this);
	}

	void FallFromBeam(){
		coroutine_FallFromBeamCo = StartCoroutine (FallFromBeamCo());
	}

	/// <summary>
	/// Falls with growing speed, never below startYPos, then snaps to it.
	/// </summary>
	IEnumerator FallFromBeamCo(){
		float fallSpeed = 0;
		while(transform.position.y>startYPos){
			transform.position = Vector3.MoveTowards (transform.position, new Vector3(transform.position.x,startYPos,transform.position.z), Time.deltaTime*fallSpeed);
			fallSpeed += Time.deltaTime * 9.8f;
			yield return null;
		}
		transform.position = new Vector3(transform.position.x,startYPos,transform.position.z);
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
		// Repeated calls while already beamed do nothing.
		if(!IsGettingBeamed){
			IsGettingBeamed = true;
			StopFallingFromBeam ();
		}
	}

	public void StoppedGettingBeamed(){
		if(IsGettingBeamed){
			IsGettingBeamed = false;
			// Stops any running fall first so two falls never move the same transform.
			StopFallingFromBeam ();
			FallFromBeam ();
		}
	}

	/// <summary>
	/// Called on capture: the ship gets the effect, then the power-up is unregistered and
	/// destroyed.
	/// </summary>
	public void DestroyObject(){
		Singleton<GameController>.instance.GotPowerup (powerupType);
		Singleton<GameController>.instance.UnregisterPowerup (this);
	}
}
