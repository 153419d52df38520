/*
 * Runs one ground character as a state machine. Assigning state calls EnterState, which in most
 * cases stops earlier coroutines and starts a walk, run, idle, crouch or fall. The callback a move
 * invokes on arrival then assigns the next state. Two polling coroutines switch an idling or
 * patrolling character to an alert state when the ship or an alerting neighbour comes near. They
 * start four seconds after Start and are restarted when a flight, a dumb pause or an alert run
 * ends. A beam lifts the body, and the fall after it ends in a landing that returns to a reserved
 * gun or tower, or else raises an alert.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// Abstract, with a virtual Start so a subclass can add to spawning.
/// </summary>
public abstract class SpacemanAI : MonoBehaviour, BeamableObject {
	
	// Settings in Code
	
	protected float walkSpeed = 0.028f;
	protected float runSpeed = 0.072f;
	/// <summary>
	/// Degrees per physics step that MoveCo turns toward its target before it starts moving.
	/// </summary>
	protected float rotationSpeed = 7;
	
	/// <summary>
	/// Alert radius around the ship, measured in x and y by ScoutForShipCo, by the crouch wait and
	/// by the alert run.
	/// </summary>
	protected float alertFromSpaceshipDistance = 10;
	/// <summary>
	/// Radius around an alerting character, measured in x and z by ScoutForOthersAlertingCo.
	/// </summary>
	protected float alertFromOtherSpacemanDistance = 3.5f;
	
	/// <summary>
	/// Each group of chances is read as running sums against one Random.value roll, in the order
	/// the code tests them. Any part of the roll past a group's sum picks nothing. With the default
	/// of 1 here, every character spawns with a metal detector.
	/// </summary>
	protected float chanceToSpawnWithMetalDetector = 1;
	protected float chanceToSpawnWithHandScanner;
	protected float chanceToSpawnWithBackpack;
	
	/// <summary>
	/// Used by IdleOrPatrol to idle instead of patrolling again. Once a patrol has happened,
	/// IdleForABitCo uses the next value to send the character into a bunker.
	/// </summary>
	protected float chanceToIdle = 0.5f;
	protected float chanceToReturnToBunker = 0.3f;
	
	/// <summary>
	/// The defaults sum to 1 and are tested in the order flee 0.2, dumb 0.2, fight 0.4, alert
	/// others 0.2, not in declaration order.
	/// </summary>
	protected float chanceToFleeOnAlerted = 0.2f;
	protected float chanceToAlertOthersOnAlerted = 0.2f;
	protected float chanceToBeDumbOnAlerted = 0.2f;
	protected float chanceToFightOnAlerted = 0.4f;
	
	protected float chanceToRunOffScreenWhenFleeing = 0.4f;
	protected float chanceToRunToNearestBunkerWhenFleeing = 0.3f;
	protected float chanceToRunToRandomBunkerWhenFleeing = 0.3f;
	
	protected float chanceToCrouchWhenDumb = 1f;
	protected float chanceToSmackHeadWhenDumb;
	protected float chanceToScratchHeadWhenDumb;
	
	protected float chanceToEnterAAGunWhenFighting = 0.5f;
	protected float chanceToEnterRocketTowerWhenFighting = 0.5f;
	
	/// <summary>
	/// Rolled once per distinct alerting neighbour; lastAlertingSpaceman records who was already
	/// rolled for.
	/// </summary>
	protected float chanceToBeAlertedByOtherSpaceman = 0.5f;
	
	// Settings
	
	public int id {get; private set;}
	
	private SpacemanState _state;
	/// <summary>
	/// Assigning runs ExitState on the old value, then EnterState on the new one. EnterState may
	/// assign state again, so transitions nest: Alerted can become Fighting inside the same
	/// assignment. Assigning the current value enters that state again, which is how TryManAAGun
	/// rerolls Fighting.
	/// </summary>
	public SpacemanState state {
		get {
			return _state;
		} set {
			ExitState(_state);
			_state = value;
			EnterState(_state);
		}
	}
	
	public bool IsGettingBeamed {get; set;}
	
	// Other
	
	public bool isHuman;
	
	public float weight;
	
	private Animator animator;
	private Renderer myRenderer;
	
	private GameObject metalDetectorObject;
	private GameObject handScannerObject;
	private GameObject backpackObject;
	private Material backpackMaterial;
	private GameObject alertObject;
	private Material antennaMaterial;
	
	private ParticleSystem glowParticles;
	
	/// <summary>
	/// Per-character material instance of the body mesh, faded by MakeFadeNearSpaceshipCo.
	/// </summary>
	private Material mainMaterial;
	
	private float fallingSpeed = 0;
	/// <summary>
	/// Speed of the current move. MoveCo sets it to zero while turning, and LateUpdate sends it to
	/// the animator's Movespeed every frame, so the animation follows it.
	/// </summary>
	private float movespeed = 0.1f;
	
	/// <summary>
	/// Target read by MoveCo. Each MoveToDestination overwrites it, so only the latest target
	/// counts.
	/// </summary>
	private Vector3 currentDestination;
	/// <summary>
	/// Set on the first Patrolling entry. Until then, IdleForABitCo never sends the character into
	/// a bunker.
	/// </summary>
	private bool hasPatrolledOnce = false;
	
	private Transform myTransform;
	
	/// <summary>
	/// Cleared on landing and set at the end of every EnterState. The post-landing delay therefore
	/// acts only if no state was entered while it waited.
	/// </summary>
	private bool changedStateForGroundReached = false;
	/// <summary>
	/// Moved forward by 1 to 3 on each scream and wrapped to 0–2 once it passes the end of the
	/// scream list.
	/// </summary>
	private int randomScreamIndex;
	private SpacemanAnimatorWalkStates _animatorWalkState;
	
	/// <summary>
	/// The gun or tower reserved or manned. The reference is kept through a beam so a dropped
	/// character runs back to it, and DestroyObject reports the death to it.
	/// </summary>
	private AALaser currentAALaser;
	private RocketControlTower currentControlTower;
	
	/// <summary>
	/// Last neighbour rolled for, so staying near the same alerting character does not roll again
	/// every 0.2 seconds.
	/// </summary>
	private SpacemanAI lastAlertingSpaceman;
	
	public Transform MyTransform {
		get {
			return transform;
		}
	}

	public float Weight {
		get {
			return weight;
		}
    }

    public StageObjectiveType ObjectiveType { get; set; }
    public Coroutine Coroutine_GettingBeamed { get; set; }

    /// <summary>
    /// Ground height, taken from the spawn position in Awake; FallFromBeamCo drops the body back to
    /// it.
    /// </summary>
    private float startYPos;

    /// <summary>
    /// Becomes true four seconds after Start, through MakeInteractableCo.
    /// </summary>
    private bool isInteractable = false;

    private AudioSource audioHitFloor;
    private AudioSource audioAlerted;

	// Animation

	private SpacemanAnimatorWalkStates animatorWalkState {
		get {
			return _animatorWalkState;
		} set {
			_animatorWalkState = value;
			// The animator parameter is a float, so the enum's integer value is sent.
			animator.SetFloat("WalkState", (int)_animatorWalkState);
		}
	}

	public bool IsInteractable() {
		return isInteractable;
    }

    #region BeamableObject

    /// <summary>
    /// The guard makes repeated calls while the beam is held do nothing. Movement, any fall, idle or
    /// dumb pause are stopped before the state switch so no old coroutine moves the body or sets its
    /// state.
    /// </summary>
    public void GettingBeamed () {
		if(IsGettingBeamed == false) {
			IsGettingBeamed = true;
			StopAllMovementAndActions();
			// Only a character still carrying its detector loses it here; DropMetalDetector
			// ignores any other walk state.
			DropMetalDetector();
			animator.SetBool("BeingAbducted", true);
			state = SpacemanState.BeingBeamed;
		}
	}
	
	public void StoppedGettingBeamed () {
		// Only a beam in progress ends in a fall; a release with no beam active does nothing.
		if(IsGettingBeamed == true) {
			IsGettingBeamed = false;
			state = SpacemanState.Falling;
		}
	}

	#endregion

	/// <summary>
	/// Tells any gun or tower held that the character died, then unregisters the character from the
	/// controller.
	/// </summary>
	public void DestroyObject() {
		if(currentAALaser != null) {
			currentAALaser.SpacemanDied();
		}
		if(currentControlTower != null) {
			currentControlTower.SpacemanDied();
		}
		Singleton<GameController>.instance.UnregisterSpaceman(this);
	}

	#region Innit

	/// <summary>
	/// Copies stage settings over the in-code defaults and applies the textures. It needs Awake to
	/// have cached the renderer and materials, and it must run before Start for the spawn chances
	/// to be used there.
	/// </summary>
	public void SetAttributes(SpacemanStageAttributes attributes) {
		
		id								= attributes.id;

		ObjectiveType					= attributes.objectiveType;
		
		weight							= attributes.weight;
		
		alertFromSpaceshipDistance		= attributes.alertFromSpaceshipDistance;
		
		chanceToSpawnWithMetalDetector	= attributes.chanceToSpawnWithMetalDetector;
		chanceToSpawnWithHandScanner	= attributes.chanceToSpawnWithHandScanner;
		chanceToSpawnWithBackpack		= attributes.chanceToSpawnWithBackpack;
		
		chanceToFleeOnAlerted			= attributes.chanceToFleeOnAlerted;
		chanceToAlertOthersOnAlerted	= attributes.chanceToAlertOthersOnAlerted;
		chanceToBeDumbOnAlerted			= attributes.chanceToBeDumbOnAlerted;
		chanceToFightOnAlerted			= attributes.chanceToFightOnAlerted;
		
		chanceToRunOffScreenWhenFleeing			= attributes.chanceToRunOffScreenWhenFleeing;
		chanceToRunToNearestBunkerWhenFleeing	= attributes.chanceToRunToNearestBunkerWhenFleeing;
		chanceToRunToRandomBunkerWhenFleeing	= attributes.chanceToRunToRandomBunkerWhenFleeing;
		
		chanceToCrouchWhenDumb			= attributes.chanceToCrouchWhenDumb;
		chanceToSmackHeadWhenDumb		= attributes.chanceToSmackHeadWhenDumb;
		chanceToScratchHeadWhenDumb		= attributes.chanceToScratchHeadWhenDumb;
		
		chanceToEnterAAGunWhenFighting			= attributes.chanceToEnterAAGunWhenFighting;
		chanceToEnterRocketTowerWhenFighting	= attributes.chanceToEnterRocketTowerWhenFighting;
		
		chanceToBeAlertedByOtherSpaceman = attributes.chanceToBeAlertedByOtherSpaceman;
		
		SetVisuals();
	}
	
	#endregion

	/// <summary>
	/// Loads a texture from Resources named after the objective type. It becomes the main and
	/// detail albedo of the body and, for non-humans, of the backpack and antenna.
	/// </summary>
	private void SetVisuals() {
		Texture mainTex = Resources.Load<Texture>("Textures/Spaceman/" + ObjectiveType.ToString());
		myRenderer.material.mainTexture = mainTex;
		myRenderer.material.SetTexture("_DetailAlbedoMap", mainTex);

		if(isHuman == false) {
			backpackMaterial.mainTexture = mainTex;
			backpackMaterial.SetTexture("_DetailAlbedoMap", mainTex);

			antennaMaterial.mainTexture = mainTex;
			antennaMaterial.SetTexture("_DetailAlbedoMap", mainTex);
		}

		// A None objective hides the glow. Other types play it: orange for Spaceman, blue for
		// Scientist, red for Engineer, black for MiscObject, and yellow for any type not listed.
		if(ObjectiveType == StageObjectiveType.None) {
			glowParticles.gameObject.SetActive(false);
		} else {
			Color glowColor = Color.yellow;
			switch(ObjectiveType) {
				case StageObjectiveType.Spaceman:
					glowColor = new Color(1, 0.6f, 0);
					break;
				case StageObjectiveType.Scientist:
					glowColor = Color.blue;
					break;
				case StageObjectiveType.Engineer:
					glowColor = Color.red;
					break;
				case StageObjectiveType.MiscObject:
					glowColor = Color.black;
					break;
			}
			glowParticles.startColor = glowColor;
			glowParticles.Play();
		}
	}
	
	#region Movement
	
	/// <summary>
	/// Walking leaves the current animation to Movespeed, while RunToDestination also forces the
	/// Run state.
	/// </summary>
	private void WalkToDestination (Vector3 destination, System.Action onFinished = null) {
		movespeed = walkSpeed;
		MoveToDestination(destination, onFinished);
	}
	
	private void RunToDestination (Vector3 destination, System.Action onFinished = null) {
		movespeed = runSpeed;
		animator.Play("Run");
		MoveToDestination(destination, onFinished);
	}
	
	/// <summary>
	/// With the default 0.5, half the calls run and half walk.
	/// </summary>
	private void WalkOrRunToDestination (Vector3 destination, float chanceToRun = 0.5f, System.Action onFinished = null) {
		if(Random.value < chanceToRun) {
			RunToDestination(destination, onFinished);
		} else {
			WalkToDestination(destination, onFinished);
		}
	}
	
	/// <summary>
	/// Starts a new MoveCo and stores its handle. An earlier MoveCo is not stopped here, so callers
	/// that need a clean move stop it first through a Stop helper.
	/// </summary>
	private void MoveToDestination (Vector3 destination, System.Action onFinished = null) {
		currentDestination = destination;
		coroutine_MoveCo = StartCoroutine(MoveCo(onFinished));
	}
	
	/// <summary>
	/// Also stops both scouting loops, so no fresh alert cuts into the coming behaviour. The flight
	/// off screen, the dumb pauses and the alert run restart scouting when they end.
	/// </summary>
	private void StopAllLocalCoroutines () {
		StopMoving();
		StopFallingFromBeam();
		StopIdlingForABit();
		StopScoutingForShip();
		StopScoutingForOthersAlerting();
	}
	
	/// <summary>
	/// Leaves scouting running so an idling or patrolling character can still be alerted, but ends
	/// any dumb pause and its pose.
	/// </summary>
	private void StopAllMovementAndActions () {
		StopMoving();
		StopFallingFromBeam();
		StopIdlingForABit();
		StopBeingDumb();
	}
	
	/// <summary>
	/// Stops only the most recent MoveCo, whose onFinished callback then never runs, so the chain
	/// it would have started is dropped. Handles are not cleared; stopping a finished coroutine has
	/// no effect.
	/// </summary>
	public void StopMoving () {
		if(coroutine_MoveCo != null) {
			StopCoroutine(coroutine_MoveCo);
		}
	}
	
	public void StopIdlingForABit () {
		if(coroutine_IdleForABitCo != null) {
			StopCoroutine(coroutine_IdleForABitCo);
		}
	}
	
	/// <summary>
	/// Ends a crouch, head smack or head scratch, with its pose, before it can set Patrolling.
	/// </summary>
	private void StopBeingDumb () {
		if(coroutine_BeingDumbCo != null) {
			StopCoroutine(coroutine_BeingDumbCo);
		}
		animator.SetBool("Crouching", false);
		animator.SetBool("SmackingHead", false);
		animator.SetBool("ScratchingHead", false);
	}
	
	public void StopFallingFromBeam () {
		if(coroutine_FallFromBeamCo != null) {
			StopCoroutine(coroutine_FallFromBeamCo);
		}
	}

	private void StopScoutingForShip () {
		if(coroutine_ScoutForShipCo != null) {
			StopCoroutine(coroutine_ScoutForShipCo);
		}
	}

	private void StopScoutingForOthersAlerting () {
		if(coroutine_ScoutForOthersAlertingCo != null) {
			StopCoroutine(coroutine_ScoutForOthersAlertingCo);
		}
	}
	
	#endregion

	private Coroutine coroutine_MoveCo;
	/// <summary>
	/// First turns in place with movespeed at zero until it exactly faces the target, then pauses
	/// 0.1 seconds. It then steps movespeed units per physics step until exactly at the target,
	/// then calls onFinished. The speed is captured at the start so the zero set while turning does
	/// not stick. For example, a 7-unit walk at 0.028 takes 250 steps.
	/// </summary>
	private IEnumerator MoveCo (System.Action onFinished = null) {
		Quaternion lookRotation = Quaternion.LookRotation(currentDestination - myTransform.position);
		float localMovespeed = movespeed;
		while(myTransform.rotation != lookRotation) {
			movespeed = 0;
			myTransform.rotation = Quaternion.RotateTowards(myTransform.rotation, lookRotation, this.rotationSpeed);
			yield return new WaitForFixedUpdate();
		}
		yield return new WaitForSeconds(0.1f);
		while(myTransform.position != currentDestination) {
			movespeed = localMovespeed;
			myTransform.position = Vector3.MoveTowards(myTransform.position, currentDestination, movespeed);
			
			yield return new WaitForFixedUpdate();
		}
		if(onFinished != null) {
			onFinished.Invoke();
		}
	}

	private Coroutine coroutine_FallFromBeamCo;

	private Coroutine coroutine_ScoutForShipCo;
	private Coroutine coroutine_ScoutForOthersAlertingCo;
	private Coroutine coroutine_IdleForABitCo;
	private Coroutine coroutine_BeingDumbCo;
	
	/// <summary>
	/// Zeroing movespeed stops the locomotion animation; the coroutine chooses the next state
	/// later.
	/// </summary>
	private void IdleForABit () {
		movespeed = 0;
		coroutine_IdleForABitCo = StartCoroutine(IdleForABitCo());
	}
	
	/// <summary>
	/// Waits a whole 1 to 4 seconds, because the int overload of Random.Range excludes its upper
	/// bound. With the default 0.3, about 30% of idles after the first patrol end in a bunker.
	/// </summary>
	private IEnumerator IdleForABitCo () {
		yield return new WaitForSeconds(Random.Range(1, 5));
		if(hasPatrolledOnce == true) {
			state = Random.value < chanceToReturnToBunker ? SpacemanState.EnteringBunker : SpacemanState.Patrolling;
		} else {
			state = SpacemanState.Patrolling;
		}
	}
	
	/// <summary>
	/// Crouches once the short run from DoBeingDumbActions arrives.
	/// </summary>
	private void CrouchUntilItLooksSafe () {
		movespeed = 0;
		animator.SetBool("Crouching", true);
		coroutine_BeingDumbCo = StartCoroutine(CrouchUntilItLooksSafeCo());
	}
	
	/// <summary>
	/// Waits 3 to 4 seconds, then waits again for as long as the ship stays within the alert radius
	/// in x and y. Only then does it stand up, restart the scouting loops stopped before the run,
	/// and patrol.
	/// </summary>
	private IEnumerator CrouchUntilItLooksSafeCo () {
		yield return new WaitForSeconds(Random.Range(3, 5));
		while(Vector2.Distance(myTransform.position, Singleton<GameController>.instance.GetSpaceshipController().transform.position) < alertFromSpaceshipDistance) {
			yield return new WaitForSeconds(Random.Range(3, 5));
		}
		animator.SetBool("Crouching", false);
		coroutine_ScoutForShipCo = StartCoroutine(ScoutForShipCo());
		coroutine_ScoutForOthersAlertingCo  = StartCoroutine(ScoutForOthersAlertingCo());
		state = SpacemanState.Patrolling;
	}

	private void StoppedSmackingHead () {
		coroutine_BeingDumbCo = StartCoroutine(StoppedSmackingHeadCo());
    }

	/// <summary>
	/// The smack pose began before the walk; this ends it 1 to 2 seconds after arrival, restores
	/// scouting and patrols.
	/// </summary>
	private IEnumerator StoppedSmackingHeadCo () {
		yield return new WaitForSeconds(Random.Range(1, 3));
		animator.SetBool("SmackingHead", false);
		coroutine_ScoutForShipCo = StartCoroutine(ScoutForShipCo());
		coroutine_ScoutForOthersAlertingCo = StartCoroutine(ScoutForOthersAlertingCo());
		state = SpacemanState.Patrolling;
    }

	private void StoppedScratchingHead () {
		coroutine_BeingDumbCo = StartCoroutine(StoppedScratchingHeadCo());
    }

	/// <summary>
	/// Same as StoppedSmackingHeadCo, but for the scratch pose.
	/// </summary>
	private IEnumerator StoppedScratchingHeadCo () {
		yield return new WaitForSeconds(Random.Range(1, 3));
		animator.SetBool("ScratchingHead", false);
		coroutine_ScoutForShipCo = StartCoroutine(ScoutForShipCo());
		coroutine_ScoutForOthersAlertingCo = StartCoroutine(ScoutForOthersAlertingCo());
		state = SpacemanState.Patrolling;
    }

    private void FallFromBeam () {
		coroutine_FallFromBeamCo = StartCoroutine(FallFromBeamCo());
	}

	/// <summary>
	/// Accelerates at 9.8 units per second squared, moving frame by frame toward the same x and z
	/// at startYPos; in the first second it drops about 4.9 units. A body already at or below
	/// startYPos skips the loop. The assignment after the loop sets it exactly to ground height in
	/// either case.
	/// </summary>
	private IEnumerator FallFromBeamCo () {
		float fallSpeed = 0;
		while(myTransform.position.y > startYPos) {
			myTransform.position = Vector3.MoveTowards(
				myTransform.position,
				new Vector3(myTransform.position.x, startYPos, myTransform.position.z),
				(Time.deltaTime * fallSpeed)
			);
			fallSpeed += Time.deltaTime * 9.8f;
			yield return null;
		}
		myTransform.position = new Vector3(myTransform.position.x, startYPos, myTransform.position.z);
		animator.SetBool("BeingAbducted", false);
		ReachedGroundAfterBeingBeamed();
	}
	
	/// <summary>
	/// Volume is 12 divided by the distance to the ship, capped at 0.4. At 60 units that gives 0.2,
	/// and anything nearer than 30 units hits the cap.
	/// </summary>
	private void ReachedGroundAfterBeingBeamed () {
		
		// Sound

		AudioSource hitSource = Singleton<SoundManager>.instance.Play2DRandomPitch(Sounds.ABDUCTOR_human_fall, 0.75f, 1.25f, 1);
		if (hitSource != null) {
			hitSource.volume = 12f / Vector3.Distance(myTransform.position, Singleton<GameController>.instance.GetSpaceshipController().transform.position);
			hitSource.volume = Mathf.Clamp(hitSource.volume, 0, 0.4f);
		}

		// Animation

		animator.Play("CrashLand");
		// Cleared so the delayed coroutine can tell whether another beam or event has entered a
		// state in the meantime.
		changedStateForGroundReached = false;
		StartCoroutine(ReachedGroundAfterBeingBeemedDelayCo());
	}
	
	/// <summary>
	/// After 0.95 seconds, a character that still holds a reserved gun or tower runs back to man
	/// it, gun first; otherwise it becomes Alerted.
	/// </summary>
	private IEnumerator ReachedGroundAfterBeingBeemedDelayCo () {
		yield return new WaitForSeconds(0.95f);
		if(changedStateForGroundReached == false) {
			if(currentAALaser != null) {
				ManAALaser(currentAALaser);
			} else if(currentControlTower != null) {
				ManControlTower(currentControlTower);
			} else {
				state = SpacemanState.Alerted;
			}
		}
	}
	
	/// <summary>
	/// Runs straight to the gun, then holds still on it. On landing, this also returns a character
	/// to a gun reserved before the beam.
	/// </summary>
	private void ManAALaser (AALaser laser) {
		// The callback records the laser as current once the character arrives.
		RunToDestination(laser.transform.position, delegate {
			laser.Manned(this);
			movespeed = 0;
			animator.SetBool("MannedAALaser", true);
			currentAALaser = laser;
		});
	}
	
	/// <summary>
	/// Same as ManAALaser, for a rocket control tower.
	/// </summary>
	private void ManControlTower (RocketControlTower controlTower) {
		RunToDestination(controlTower.transform.position, delegate {
			controlTower.Manned(this);
			movespeed = 0;
			animator.SetBool("MannedControlTower", true);
			currentControlTower = controlTower;
		});
	}
	
	/// <summary>
	/// Every 0.2 seconds, in None, Idling or Patrolling, measures distance to the ship in x and y
	/// by copying the ship's z into its own position. With a radius of 10, a ship 6 across and 9 up
	/// is about 10.8 away and does not alert.
	/// </summary>
	private IEnumerator ScoutForShipCo () {
		while(true) {
			yield return new WaitForSeconds(0.2f);
			if(state == SpacemanState.None || state == SpacemanState.Idling || state == SpacemanState.Patrolling) {
				if(Vector3.Distance(new Vector3(myTransform.position.x, myTransform.position.y, Singleton<GameController>.instance.GetSpaceshipController().transform.position.z), Singleton<GameController>.instance.GetSpaceshipController().transform.position) < alertFromSpaceshipDistance) {
					state = SpacemanState.Alerted;
				}
			}
		}
	}

	/// <summary>
	/// Runs on the same 0.2-second cadence in the same states. The controller supplies the closest
	/// alerting character, and distance ignores height by copying that character's y. A new
	/// neighbour inside the radius is rolled for once and remembered, whether or not the roll
	/// alerts.
	/// </summary>
	private IEnumerator ScoutForOthersAlertingCo () {
		while(true) {
			yield return new WaitForSeconds(0.2f);
			if(state == SpacemanState.None || state == SpacemanState.Patrolling || state == SpacemanState.Idling) {
				SpacemanAI closestAlertingSpaceman = Singleton<GameController>.instance.GetClosestAlertingSpaceman(this);
				if(closestAlertingSpaceman != null) {
					if(Vector3.Distance(new Vector3(myTransform.position.x, closestAlertingSpaceman.transform.position.y, myTransform.position.z), closestAlertingSpaceman.transform.position) < alertFromOtherSpacemanDistance) {
						if(closestAlertingSpaceman != lastAlertingSpaceman) {
							var chance = Random.value;
							if(chance < chanceToBeAlertedByOtherSpaceman) {
								state = SpacemanState.AlertedFromSpaceman;
							}
							lastAlertingSpaceman = closestAlertingSpaceman;
						}
					}
				}
			}
		}
	}
	
	
	#region State Actions
	
	/// <summary>
	/// Shows the antenna alert, then picks a reaction with one roll against running sums. With the
	/// defaults, a roll of 0.5 passes 0.2 and 0.4 and falls under 0.8, so the result is Fighting.
	/// If the chances sum below 1 and the roll lands past them, no state is set and the character
	/// stays Alerted with movement stopped.
	/// </summary>
	private void DoAlertedActions () {
		if(alertObject != null) {
			alertObject.gameObject.SetActive(true);
		}
		float random = Random.value;
		if(random < chanceToFleeOnAlerted) {
			state = SpacemanState.Fleeing;
		} else if (random < chanceToFleeOnAlerted + chanceToBeDumbOnAlerted) {
			state = SpacemanState.BeingDumb;
		} else if (random < chanceToFleeOnAlerted + chanceToBeDumbOnAlerted + chanceToFightOnAlerted) {
			state = SpacemanState.Fighting;
		} else if (random < chanceToFleeOnAlerted + chanceToBeDumbOnAlerted + chanceToFightOnAlerted + chanceToAlertOthersOnAlerted) {
			state = SpacemanState.AlertingOthers;
		}
	}
	
	/// <summary>
	/// A roll under the gun chance tries a gun first; a roll under the sum tries a tower first. A
	/// roll past the sum does nothing.
	/// </summary>
	private void DoFightingActions () {
		float chance = Random.value;
		if(chance < chanceToEnterAAGunWhenFighting) {
			TryManAAGun();
		} else if(chance < chanceToEnterAAGunWhenFighting + chanceToEnterRocketTowerWhenFighting) {
			TryManControlTower();
		}
	}
	
	/// <summary>
	/// The gun is reserved with BeingManned before the run, so others asking for the closest
	/// unmanned gun should not pick the same one, and recorded as current at once, so that a
	/// character beamed or captured on the way still releases it. The first leg only lines up on
	/// the gun's x; ManAALaser then runs to the gun itself.
	/// </summary>
	private void TryManAAGun () {
		AALaser closestAALaser = Singleton<GameController>.instance.GetClosestUnmanedAALaser(myTransform.position);
		RocketControlTower closestControlTower = Singleton<GameController>.instance.GetClosestUnmanedControlTower(myTransform.position);
		if(closestAALaser != null) {
			closestAALaser.BeingManned(this);
			currentAALaser = closestAALaser;
			Vector3 destination = new Vector3(closestAALaser.transform.position.x, myTransform.position.y, myTransform.position.z);
			RunToDestination(destination, delegate {
				ManAALaser(closestAALaser);
			});
		} else if (closestControlTower != null) {
			closestControlTower.BeingManned(this);
			currentControlTower = closestControlTower;
			Vector3 destination = new Vector3(closestControlTower.transform.position.x, myTransform.position.y, myTransform.position.z);
			RunToDestination(destination, delegate {
				ManControlTower(closestControlTower);
			});
		} else {
			// With nothing free, half the time Fighting is entered again and the whole choice is
			// rolled anew; otherwise Alerted rolls a fresh reaction.
			state = Random.value < 0.5f ? SpacemanState.Fighting : SpacemanState.Alerted;
		}
	}
	
	/// <summary>
	/// Mirror of TryManAAGun that prefers a tower and falls back to a gun.
	/// </summary>
	private void TryManControlTower () {
		RocketControlTower closestControlTower = Singleton<GameController>.instance.GetClosestUnmanedControlTower(myTransform.position);
		AALaser closestAALaser = Singleton<GameController>.instance.GetClosestUnmanedAALaser(myTransform.position);
		if(closestControlTower != null) {
			closestControlTower.BeingManned(this);
			currentControlTower = closestControlTower;
			Vector3 destination = new Vector3(closestControlTower.transform.position.x, myTransform.position.y, myTransform.position.z);
			RunToDestination(destination, delegate {
				ManControlTower(closestControlTower);
			});
		} else if (closestAALaser != null) {
			closestAALaser.BeingManned(this);
			currentAALaser = closestAALaser;
			Vector3 destination = new Vector3(closestAALaser.transform.position.x, myTransform.position.y, myTransform.position.z);
			RunToDestination(destination, delegate {
				ManAALaser(closestAALaser);
			});
		} else {
			state = Random.value < 0.5f ? SpacemanState.Fighting : SpacemanState.Alerted;
		}
	}
	
	/// <summary>
	/// A neighbour's alert is handled like the character's own: Alerted rolls the reaction.
	/// </summary>
	private void DoAlertedFromSpacemanActions () {
		state = SpacemanState.Alerted;
	}
	
	/// <summary>
	/// Each branch stops every coroutine, scouting included, then moves. On arrival it starts the
	/// matching end-of-pause coroutine, which restores scouting and patrols. With the default
	/// crouch chance of 1, the later branches are never reached.
	/// </summary>
	private void DoBeingDumbActions () {
		float chance = Random.value;
		if(chance < chanceToCrouchWhenDumb) {
			StopAllLocalCoroutines();
			RunToDestination(GetValidRandomDestination(1, 5), delegate {
				CrouchUntilItLooksSafe();
			});
			return;
		} 
		if(chance < chanceToCrouchWhenDumb + chanceToSmackHeadWhenDumb) {
			StopAllLocalCoroutines();
			animator.SetBool("SmackingHead", true);
			WalkToDestination(GetValidRandomDestination(4, 8), delegate { 
				StoppedSmackingHead();
			});
			return;
		}
		if(chance < chanceToCrouchWhenDumb + chanceToSmackHeadWhenDumb + chanceToScratchHeadWhenDumb) {
			StopAllLocalCoroutines();
			animator.SetBool("ScratchingHead", true);
			WalkToDestination(GetValidRandomDestination(4, 8), delegate { 
				StoppedScratchingHead();
			});
			return;
		}
	}
	
	/// <summary>
	/// The flight off screen runs 40 to 80 units within the stage bounds, then patrols again. A
	/// bunker flight runs to an angled approach point, then to the bunker, then unregisters. Both
	/// points are computed before the run, so the second leg targets the bunker closest to where
	/// the flight began, even after a random bunker's approach point.
	/// </summary>
	private void DoFleeingActions () {
		float random = Random.value;
		if(random < chanceToRunOffScreenWhenFleeing) {
			RunToDestination(GetValidRandomDestination(40, 80), delegate { 
				PatrolAfterFleeingFromScreen();
			});
		} else if (random < chanceToRunOffScreenWhenFleeing + chanceToRunToNearestBunkerWhenFleeing) {
			Vector3 destination1 = Singleton<GameController>.instance.GetClosestBunkerPositionAngled(myTransform.position);
			Vector3 destination2 = Singleton<GameController>.instance.GetClosestBunkerPosition(myTransform.position);
			RunToDestination(destination1, delegate { 
				RunToDestination(destination2, delegate {
					RemoveSpaceman();
				});
			});
		} else if (random < chanceToRunOffScreenWhenFleeing + chanceToRunToNearestBunkerWhenFleeing + chanceToRunToRandomBunkerWhenFleeing) {
			Vector3 destination1 = Singleton<GameController>.instance.GetRandomBunkerPositionAngled();
			Vector3 destination2 = Singleton<GameController>.instance.GetClosestBunkerPosition(myTransform.position);
			RunToDestination(destination1, delegate { 
				RunToDestination(destination2, delegate {
					RemoveSpaceman();
				});
			});
		}
	}
	
	/// <summary>
	/// Hides the alert and restarts the scouting that Fleeing stopped.
	/// </summary>
	private void PatrolAfterFleeingFromScreen () {
		if(alertObject != null) {
			alertObject.gameObject.SetActive(false);
		}
		coroutine_ScoutForShipCo = StartCoroutine(ScoutForShipCo());
		coroutine_ScoutForOthersAlertingCo = StartCoroutine(ScoutForOthersAlertingCo());
		state = SpacemanState.Patrolling;
	}
	
	/// <summary>
	/// Walks 4 to 15 units, then lets IdleOrPatrol choose what comes next.
	/// </summary>
	private void DoPatrollingActions () {
		WalkToDestination(GetValidRandomDestination(), delegate {
			IdleOrPatrol();
		});
	}
	
	private void IdleOrPatrol () {
		state = Random.value < chanceToIdle ? SpacemanState.Idling : SpacemanState.Patrolling;
	}
	
	/// <summary>
	/// Runs 30 to 60 units at a time; ContinueAlertingOthers repeats the run while the ship is
	/// still within the alert radius.
	/// </summary>
	private void AlertOthers () {
		RunToDestination(GetValidRandomDestination(30, 60), delegate {
			ContinueAlertingOthers();
		});
	}

	private void ContinueAlertingOthers() {
		if(Vector2.Distance(myTransform.position, Singleton<GameController>.instance.GetSpaceshipController().transform.position) < alertFromSpaceshipDistance) {
			AlertOthers();
		} else {
			if(alertObject != null) {
				alertObject.gameObject.SetActive(false);
			}
			animator.SetBool("AlertingOthers", false);
			coroutine_ScoutForShipCo = StartCoroutine(ScoutForShipCo());
			coroutine_ScoutForOthersAlertingCo = StartCoroutine(ScoutForOthersAlertingCo());
			state = SpacemanState.Patrolling;
		}
	}
	
	private void RemoveSpaceman () {
		Singleton<GameController>.instance.UnregisterSpaceman(this);
	}
	
	#endregion
	
	/// <summary>
	/// Scouting and isInteractable both wait four seconds after Start.
	/// </summary>
	private IEnumerator MakeInteractableCo () {
		yield return new WaitForSeconds(4);
		coroutine_ScoutForShipCo = StartCoroutine(ScoutForShipCo());
		coroutine_ScoutForOthersAlertingCo = StartCoroutine(ScoutForOthersAlertingCo());
		isInteractable = true;
	}
	
	/// <summary>
	/// Every 0.15 seconds, checks the vertical distance d to the ship. Within 4 units it switches
	/// the Standard-shader material to Fade mode 2 (alpha blending, no depth writes, queue 3000)
	/// and sets alpha to max((d - 2) / 4, 0). So 3.5 gives about 0.38 and 2 or less gives 0.
	/// Farther away it sets mode 0, restores the values saved in Awake and sets alpha to 1, so
	/// alpha jumps from near 0.5 to 1 at the edge.
	/// </summary>
	private IEnumerator MakeFadeNearSpaceshipCo () {
		while(true) {
			var distance = Mathf.Abs(myTransform.position.y - Singleton<GameController>.instance.GetSpaceshipController().transform.position.y);
			if(distance < 4f) {
				mainMaterial.SetFloat("_Mode", 2f);
				mainMaterial.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
				mainMaterial.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
				mainMaterial.SetInt("_ZWrite", 0);
				mainMaterial.DisableKeyword("_ALPHATEST_ON");
				mainMaterial.EnableKeyword("_ALPHABLEND_ON");
				mainMaterial.DisableKeyword("_ALPHAPREMULTIPLY_ON");
				mainMaterial.renderQueue = 3000;
				var fadeAmount = Mathf.Max((distance - 2f) / 4f, 0f);
				mainMaterial.color = new Color(mainMaterial.color.r, mainMaterial.color.g, mainMaterial.color.b, fadeAmount);
			} else {
				mainMaterial.SetFloat("_Mode", 0f);
				mainMaterial.SetInt("_SrcBlend", material_srcBlend);
				mainMaterial.SetInt("_DstBlend", material_dstBlend);
				mainMaterial.SetInt("_ZWrite", material_zWrite);
				mainMaterial.EnableKeyword("_ALPHATEST_ON");
				mainMaterial.DisableKeyword("_ALPHABLEND_ON");
				mainMaterial.EnableKeyword("_ALPHAPREMULTIPLY_ON");
				mainMaterial.renderQueue = material_renderQueue;
				mainMaterial.color = new Color(mainMaterial.color.r, mainMaterial.color.g, mainMaterial.color.b, 1f);
			}
			yield return new WaitForSeconds(0.15f);
		}
	}
	
	/// <summary>
	/// Acts only while the walk state shows a detector. It switches to plain walking, then detaches
	/// the detector into the world with gravity and its collider on. An impulse of 0–3 in x and 0–5
	/// in y pushes it away, with the z term multiplied by zero. The detector is destroyed six
	/// seconds later.
	/// </summary>
	private void DropMetalDetector () {
		if(animatorWalkState == SpacemanAnimatorWalkStates.Walk_MetalDetector) {
			animatorWalkState = SpacemanAnimatorWalkStates.Walk;
			if(metalDetectorObject != null) {
				metalDetectorObject.transform.SetParent(null);
				Rigidbody rigidBody = metalDetectorObject.GetComponent<Rigidbody>();
				rigidBody.useGravity = true;
				rigidBody.AddForce(new Vector3(Random.Range(0f,3f), Random.Range(0f,5f), 0 * Random.Range(2f,6f)), ForceMode.Impulse);
				metalDetectorObject.GetComponent<BoxCollider>().enabled = true;
				Destroy(metalDetectorObject, 6);
			}
		}
	}
	
	/// <summary>
	/// Static, so every instance shares it; Start and LateUpdate push it 4 to 9 whole seconds
	/// ahead.
	/// </summary>
	private static float metalDetectorCooldown;

	/// <summary>
	/// Blend settings captured in Awake so MakeFadeNearSpaceshipCo can restore them after fading.
	/// </summary>
	private int material_srcBlend;
	private int material_dstBlend;
	private int material_zWrite;
	private int material_renderQueue;
	
	#region States
	
	/// <summary>
	/// ExitingBunker, EnteringBunker, Idling and BeingBeamed leave running coroutines alone; the
	/// other cases first stop movement. Every path ends by setting changedStateForGroundReached,
	/// after any nested state change has returned.
	/// </summary>
	private void EnterState (SpacemanState state) {
		switch(state) {
			case SpacemanState.ExitingBunker:
				// Walks along the facing direction for the gap between z and -3, plus 0 to 7
				// units. From z -8 the gap is 5, so the walk is 5 to 12 units.
				float startZ = -3;
				float remainder = Mathf.Abs(startZ - myTransform.position.z);
				WalkToDestination(myTransform.position + (myTransform.forward * (remainder + Random.Range(0f,7f))), delegate {
					IdleOrPatrol();
				});
				break;
			// Both bunker points are computed now, from where the character stands.
			case SpacemanState.EnteringBunker:
				Vector3 destination = Singleton<GameController>.instance.GetClosestBunkerPositionAngled(myTransform.position);
				Vector3 destination2 = Singleton<GameController>.instance.GetClosestBunkerPosition(myTransform.position);
				WalkToDestination(destination, delegate {
					WalkToDestination(destination2, delegate {
						RemoveSpaceman();
					});
				});
				break;
			case SpacemanState.Idling:
				IdleForABit();
				break;
			// Marks the first patrol so that later idles may end in a bunker.
			case SpacemanState.Patrolling:
				hasPatrolledOnce = true;
				StopAllMovementAndActions();
				DoPatrollingActions();
				break;
			case SpacemanState.Fleeing:
				StopAllLocalCoroutines();
				DoFleeingActions();
				break;
			case SpacemanState.BeingDumb:
				StopAllMovementAndActions();
				DropMetalDetector();
				DoBeingDumbActions();
				break;
			case SpacemanState.Fighting:
				StopAllLocalCoroutines();
				DoFightingActions();
				break;
			// Screams 12% of the time and hides the antenna alert. Any gun or tower is released,
			// but its reference is kept for the return after landing.
			case SpacemanState.BeingBeamed:
				if(Random.value < 0.12f) {
					randomScreamIndex += Random.Range(1, 4);
					if(randomScreamIndex > Sounds.SpacemanScreams.Length - 1) {
						randomScreamIndex = Random.Range(0, 3);
					}
					Singleton<SoundManager>.instance.Play3D(Sounds.SpacemanScreams[randomScreamIndex], transform.position);
				}
				if(alertObject != null) {
					alertObject.gameObject.SetActive(false);
				}
				if(currentAALaser != null) {
					currentAALaser.Unmanned();
					animator.SetBool("MannedAALaser", false);
				}
				if(currentControlTower != null) {
					currentControlTower.Unmanned();
					animator.SetBool("MannedControlTower", false);
				}
				break;
			case SpacemanState.Falling:
				StopAllMovementAndActions();
				FallFromBeam();
				break;
			// DoAlertedActions may already have entered another state before the scream and the
			// alert sound, whose volume is 12 divided by the distance to the ship, play here.
			case SpacemanState.Alerted:
				StopAllMovementAndActions();
				DropMetalDetector();
				DoAlertedActions();
				if(Random.value < 0.12f) {
					randomScreamIndex += Random.Range(1, 4);
					if(randomScreamIndex > Sounds.SpacemanScreams.Length - 1) {
						randomScreamIndex = Random.Range(0, 3);
					}
					Singleton<SoundManager>.instance.Play3D(Sounds.SpacemanScreams[randomScreamIndex], transform.position);
				}
				AudioSource alertSource = Singleton<SoundManager>.instance.Play2D(Sounds.ABDUCTOR_spaceman_alert, 1);
				if(alertSource != null) {
					alertSource.volume = 12f / Vector3.Distance(myTransform.position, Singleton<GameController>.instance.GetSpaceshipController().transform.position);
				}
				break;
			case SpacemanState.AlertingOthers:
				StopAllLocalCoroutines();
				animator.SetBool("AlertingOthers", true);
				AlertOthers();
				break;
			case SpacemanState.AlertedFromSpaceman:
				StopAllLocalCoroutines();
				DoAlertedFromSpacemanActions();
				break;
		}
		changedStateForGroundReached = true;
	}
	
	private void ExitState (SpacemanState state) {
	}
	
	#endregion
	
	/// <summary>
	/// Picks left or right at a random distance between minRange and maxRange, and rerolls both
	/// until x is inside the stage bounds; y and z are unchanged. At x 0 with bounds -10 to 10 and
	/// range 4 to 15, a distance of 12 fails either way and is rerolled.
	/// </summary>
	private Vector3 GetValidRandomDestination(float minRange = 4, float maxRange = 15) {
		float leftBound = Singleton<GameController>.instance.GetStageData().leftBound;
		float rightBound = Singleton<GameController>.instance.GetStageData().rightBound;
		Vector3 direction = Random.value < 0.5f ? Vector3.left : Vector3.right;
		Vector3 destination = myTransform.position + (direction * Random.Range(minRange, maxRange));
		while(destination.x < leftBound || destination.x > rightBound) {
			direction = Random.value < 0.5f ? Vector3.left : Vector3.right;
			destination = myTransform.position + (direction * Random.Range(minRange, maxRange));
		}
		return destination;
	}
	
	#region Unity Functions
	
	/// <summary>
	/// The mesh looked up depends on isHuman, so isHuman must already be set before Awake, for
	/// example on the prefab. Renderer.material gives this character its own material instance, so
	/// the fade affects only it.
	/// </summary>
	private void Awake () {
		myTransform = transform;
		animator = GetComponent<Animator>();
		if(isHuman == false) {
			myRenderer = myTransform.FindByName("Spaceman_Mesh").GetComponent<Renderer>();
			mainMaterial = myTransform.Search("Spaceman_Mesh").GetComponent<Renderer>().material;
		} else {
			myRenderer = myTransform.FindByName("Earthman").GetComponent<Renderer>();
			mainMaterial = myTransform.Search("Earthman").GetComponent<Renderer>().material;
		}
		// Saves the blend settings the fade restores later.
		material_srcBlend = mainMaterial.GetInt("_SrcBlend");
		material_dstBlend = mainMaterial.GetInt("_DstBlend");
		material_zWrite = mainMaterial.GetInt("_ZWrite");
		material_renderQueue = mainMaterial.renderQueue;
		animatorWalkState = SpacemanAnimatorWalkStates.Walk;  // Default

		// Props stay hidden until Start picks one. The alert and antenna exist only for
		// non-humans, which is why alertObject is null-checked elsewhere.
		if(isHuman == false) {
			metalDetectorObject = myTransform.FindByName("MetalDetector").gameObject;
			metalDetectorObject.gameObject.SetActive(false);

			handScannerObject = myTransform.FindByName("HandScanner").gameObject;
			handScannerObject.gameObject.SetActive(false);

			backpackObject = myTransform.FindByName("Backpack").gameObject;
			backpackMaterial = backpackObject.GetComponent<Renderer>().material;
			backpackObject.gameObject.SetActive(false);


			alertObject = myTransform.Search("AntennaAlert").gameObject;
			antennaMaterial = myTransform.Search("Antenna").GetComponent<Renderer>().material;
		}


		glowParticles = myTransform.FindChild("Glow").GetComponent<ParticleSystem>();


		startYPos = myTransform.position.y;
	}
	
	/// <summary>
	/// One roll picks at most one prop from running sums, metal detector first; the detector also
	/// sets the shared cooldown. The character then leaves the bunker, and the four-second
	/// interactability delay and the fade loop start.
	/// </summary>
	public virtual void Start () {
		float chance = Random.value;
		if(chance < chanceToSpawnWithMetalDetector) {
			animatorWalkState = SpacemanAnimatorWalkStates.Walk_MetalDetector;
			metalDetectorObject.gameObject.SetActive(true);
			metalDetectorCooldown = Time.time + Random.Range(4, 10);
		} else if (chance < chanceToSpawnWithMetalDetector + chanceToSpawnWithHandScanner) {
			animatorWalkState = SpacemanAnimatorWalkStates.Walk_HandScanner;
			handScannerObject.gameObject.SetActive(true);
		} else if (chance < chanceToSpawnWithMetalDetector + chanceToSpawnWithHandScanner + chanceToSpawnWithBackpack) {
			animatorWalkState = SpacemanAnimatorWalkStates.Walk;
			backpackObject.gameObject.SetActive(true);
		}
		state = SpacemanState.ExitingBunker;
		StartCoroutine(MakeInteractableCo());
		StartCoroutine(MakeFadeNearSpaceshipCo());
	}
	
	/// <summary>
	/// Each frame, sends movespeed to the animator and moves the shared cooldown ahead once it has
	/// passed. It also keeps the glow under the character at height 0.2.
	/// </summary>
	private void LateUpdate () {
		animator.SetFloat("Movespeed", movespeed);
		if(metalDetectorObject != null) {
			if(metalDetectorCooldown < Time.time) {
				metalDetectorCooldown = Time.time + Random.Range(4, 10);
			}
		}

		if(glowParticles != null) {
			glowParticles.transform.position = new Vector3(myTransform.position.x, 0.2f, myTransform.position.z);
		}
	}
	
	#endregion
}
