/*
 * Runs the player's saucer. It first hovers down to its start height, then turns tilt, touch,
 * joystick and keyboard input into rigidbody forces. A tractor beam lifts spacemen, powerups and
 * misc objects, and hits drain the shield before health. Update does all per-frame work once
 * HoverIntoLevelCo sets hasLevelStarted. FixedUpdate only places and sizes the ground beam effect,
 * and that size sets the capture width used by SearchForObjectsInBeam. Each pulled object sits in
 * objectsBeingBeamed with its own BeamUpObjectCo, which ends on capture or when the beam turns
 * off.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class SpaceshipController : MonoBehaviour{
	/// <summary>
	/// Only y and z are used, because HoverIntoLevelCo keeps the ship's current x.
	/// </summary>
	public Vector3 levelStartLocation;
	public float minFlyHeight = 5f;
	public float maxFlyHeight = 60f;
	public float movespeed = 100f;
	public float maxHealth = 20f;
	public float maxShield = 20f;
	public float shieldRepairRate = 0.5f;
	/// <summary>
	/// Beam reach in height: the ship's height for the ground effect, and the ship-minus-object
	/// height gap for capture.
	/// </summary>
	public float maxBeamDistance = 14f;
	public float beamSpeedUpwards = 2f;
	public float beamSpeedTowardsCenter = 8f;
	public float beamMaxDuration = 8f;
	public float beamDepletionSpeed = 1f;
	public float beamReplenishSpeed = 2f;
	public float beamCooldownOnceDepleted = 4f;
	/// <summary>
	/// Awake overwrites this and rightXBound with the stage bounds, and localPosition.x is clamped
	/// to them every frame.
	/// </summary>
	public float leftXBound;
	public float rightXBound;
	/// <summary>
	/// Multiplies both pull speeds in BeamUpObjectCo while the beam powerup runs.
	/// </summary>
	public float powerupBeamSpeedMultiplier;
	public float powerupBeamActiveTime;
	public float powerupShieldActiveTime;
	public float powerupHealthBoost;

	/// <summary>
	/// Regenerates in ReplenishShield only while shieldDepleted is false, and ShipDamaged sets that
	/// flag when a hit empties the shield.
	/// </summary>
	public float shield{get; private set;}

	/// <summary>
	/// Half-width of the capture window along x, set in FixedUpdate to a quarter of the ground
	/// particle size. It starts at zero and keeps its last value while the ship is above
	/// maxBeamDistance.
	/// </summary>
	private float beamRadius;
	/// <summary>
	/// Gains entries in BeamUpObject and loses them on capture, on leaving the window, or when the
	/// beam turns off.
	/// </summary>
	private List<BeamableObject> objectsBeingBeamed = new List<BeamableObject>();
	/// <summary>
	/// Ground effect size per unit of ship height: at height 10 the particles start at size 8 and
	/// beamRadius becomes 2.
	/// </summary>
	private float maxBeamGroundParticlesRadius = 0.8f;
	private Rigidbody myRigidbody;
	private ParticleSystem beamParticles;
	private ParticleSystem beamLightParticles;
	private ParticleSystem beamGroundParticles;
	private Transform beamParticlesTransform;
	private Transform beamGroundParticlesTransform;

	/// <summary>
	/// Gates all of Update and FixedUpdate until the entry hover ends.
	/// </summary>
	private bool hasLevelStarted;
	private bool canControlShip;
	private bool isBeamActive;
	private float beamCurrentEnergy;
	/// <summary>
	/// Set when energy runs out; for beamCooldownOnceDepleted seconds it blocks toggling the beam
	/// and refilling energy.
	/// </summary>
	private bool beamFullyDepleted;
	private float health;
	private bool shieldDepleted;
	private bool isBeamPowerupActive;
	private bool isShieldPowerupActive;
	/// <summary>
	/// Filled in Awake from the children of ShieldHits; index i of this array and
	/// shieldHitParticles refer to the same child.
	/// </summary>
	private Transform[] shieldHitPositions;
	private ParticleSystem[] shieldHitParticles;
	private GameObject shieldColliders;
	private SphereCollider invulnerableShieldCollider;
	private GameObject normalShieldCircleParticles;
	private Transform myTransform;
	private bool doTiltShift;
	private bool hasPlayedLowHealthSound;
	private bool hasPlayedLowBeamSound;
	private bool isPlayingLowShieldSound;
	private Coroutine coroutine_shieldLow;
	private Coroutine coroutine_shieldPowerup;
	private AudioSource audioBeamLoop;
	private AudioSource audioBeamOn;
	private AudioSource audioBeamOff;
	private Coroutine coroutine_audioBeamLoop;
	private AudioSource audioHitShield;
	private AudioSource audioShieldDepleted;
	private AudioSource audioHitMetal;
	private AudioSource audioSpacemanCapture;
	private AudioSource audioHover;
	private AudioSource audioShieldLow;

	/// <summary>
	/// Stops the looping hover and beam sources and clears their references before destroying the
	/// ship.
	/// </summary>
	public void DestroyObject(){
		if(audioHover != null){
			audioHover.Stop();
			audioHover = null;
		}
		if(audioBeamLoop != null){
			audioBeamLoop.Stop();
			audioBeamLoop = null;
		}
		Destroy(gameObject);
	}
	public bool IsAlive(){
		return health > 0f; 
	}
	/// <summary>
	/// Each case plays its pickup sound first. Health is raised directly, with no cap at maxHealth,
	/// while the beam and shield effects run as timed coroutines.
	/// </summary>
	public void ApplyPowerup(PowerupType powerupType){
		switch(powerupType){
			case PowerupType.Beam:		Singleton<SoundManager>.instance.Play2D(Sounds.ABDUCTOR_powerup_energy);		StartCoroutine(ActivateBeamPowerupCo());	break;
			case PowerupType.Health:	Singleton<SoundManager>.instance.Play2D(Sounds.ABDUCTOR_powerup_HP); 			health += powerupHealthBoost;					break;
			// A second shield power-up restarts the timer, so the first one's end doesn't cut it short.
			case PowerupType.Shield: 	Singleton<SoundManager>.instance.Play2D(Sounds.ABDUCTOR_powerup_energy); 		if(coroutine_shieldPowerup != null) StopCoroutine(coroutine_shieldPowerup);		coroutine_shieldPowerup = StartCoroutine(ActivateShieldPowerupCo());	break;
		}
	}
	/// <summary>
	/// Sets the flag that BeamUpObjectCo reads each frame, for powerupBeamActiveTime seconds.
	/// </summary>
	IEnumerator ActivateBeamPowerupCo(){
		isBeamPowerupActive = true;
		yield return new WaitForSeconds(powerupBeamActiveTime);
		isBeamPowerupActive = false;
	}
	/// <summary>
	/// For powerupShieldActiveTime seconds this turns on the invulnerable sphere and its powerup
	/// particles. While isShieldPowerupActive is set, ShipDamaged ignores all damage and
	/// MyOnTriggerEnter skips the normal shield flash.
	/// </summary>
	IEnumerator ActivateShieldPowerupCo(){
		isShieldPowerupActive = true;
		invulnerableShieldCollider.gameObject.SetActive(true);
		invulnerableShieldCollider.enabled = true;
		foreach(ParticleSystem particle in invulnerableShieldCollider.transform.FindChild("UFO_Shield_PowerUp").GetComponentsInChildren<ParticleSystem>()){
			particle.Play();
		}
		yield return new WaitForSeconds(powerupShieldActiveTime);
		isShieldPowerupActive = false;
		invulnerableShieldCollider.enabled = false;
		foreach(ParticleSystem particle in invulnerableShieldCollider.transform.FindChild("UFO_Shield_PowerUp").GetComponentsInChildren<ParticleSystem>()){
			particle.Stop();
		}
		invulnerableShieldCollider.gameObject.SetActive(false);
	}

	/// <summary>
	/// Child parts are found by name and path. Renaming BeamParticles, ShieldColliders,
	/// InvulnerableShieldCollider, NormalShieldHitParticles or ShieldHits makes these lookups fail.
	/// </summary>
	void Awake(){
		myTransform = transform;
		myRigidbody = GetComponent<Rigidbody>();
		beamParticles = myTransform.FindChild("BeamParticles/UFO_Beam/Particles").GetComponent<ParticleSystem>();
		beamLightParticles = myTransform.FindChild("BeamParticles/UFO_Beam/Light").GetComponent<ParticleSystem>();
		beamGroundParticles = myTransform.FindChild("BeamParticles/UFO_Beam_Ground/Beam").GetComponent<ParticleSystem>();
		beamParticlesTransform = myTransform.FindChild("BeamParticles");
		beamGroundParticlesTransform = myTransform.FindChild("BeamParticles/UFO_Beam_Ground");

		// Energy, health and shield all start full.
		beamCurrentEnergy = beamMaxDuration;
		health = maxHealth;
		shield = maxShield;
		// Needs the GameController singleton and its stage data to exist before this Awake runs.
		leftXBound = Singleton<GameController>.instance.GetStageData().leftBound;
		rightXBound = Singleton<GameController>.instance.GetStageData().rightBound;

		shieldColliders = myTransform.Search("ShieldColliders").gameObject;
		invulnerableShieldCollider = myTransform.Search("InvulnerableShieldCollider").GetComponent<SphereCollider>();
		// Stays off until a shield powerup turns it on.
		invulnerableShieldCollider.enabled = false;
		normalShieldCircleParticles = myTransform.Search("NormalShieldHitParticles").gameObject;
		// One slot is written per ShieldHits child in order, so that object can have at most eight
		// children.
		shieldHitPositions = new Transform[8];
		shieldHitParticles = new ParticleSystem[8];
		int i = 0;
		foreach(Transform child in myTransform.Search("ShieldHits")){
			shieldHitPositions[i] = child;
			shieldHitParticles[i] = child.GetComponentInChildren<ParticleSystem>();
			i++;
		}
	}
	/// <summary>
	/// Sends full bars to the UI first; input is ignored until the hover coroutine ends.
	/// </summary>
	void Start(){
		UpdateBeamCooldownUI();
		UpdateShieldAndHealthUI();
		StartCoroutine(HoverIntoLevelCo());
	}
	
	/// <summary>
	/// Waits half a second, then starts the hover loop, which plays only when sound is on. It then
	/// moves the ship at movespeed per second to the start height and depth. Only after arriving
	/// does it tell GameController and turn on control and tilt.
	/// </summary>
	IEnumerator HoverIntoLevelCo(){
		yield return new WaitForSeconds(0.5f);
		if(audioHover == null){
			audioHover = Singleton<SoundManager>.instance.Play2DLoop(Sounds.ABDUCTOR_UFO_hover, 0.6f);
		}
		if(Singleton<LocalSettings>.instance.soundOn){
			audioHover.Play();
			audioHover.PitchShift(0.75f, 2f, 0.75f);
		}
		hasLevelStarted = false;
		Vector3 newPos = new Vector3(myTransform.position.x, levelStartLocation.y, levelStartLocation.z);
		// The exact equality check ends because MoveTowards lands exactly on the target once it is
		// within one step.
		while(myTransform.position != newPos){
			myTransform.position = Vector3.MoveTowards(myTransform.position, newPos, movespeed * Time.deltaTime);
			yield return null;
		}
		Singleton<GameController>.instance.SpaceshipReachedStartingPosition(this);
		hasLevelStarted = true;
		canControlShip = true;
		doTiltShift = true;
	}

	/// <summary>
	/// Input is read first and the position clamps run last, after any position changes made this
	/// frame.
	/// </summary>
	void Update(){
		if(hasLevelStarted){
			if(canControlShip){
				// The pause panel blocks touch, tilt and joystick input only; the keyboard keys
				// below still move the ship.
				if(!UI.instance.GetPanel<PausePanel>().gameObject.activeSelf){
					// In tilt mode a new first touch toggles the beam and device acceleration
					// steers.
					if(!Singleton<LocalSettings>.instance.useJoystick){
						if(Input.touchCount > 0){
							if(Input.GetTouch(0).phase == TouchPhase.Began){
								UI.instance.GetPanel<GamePanel>().ShowThumbControls(false);
								UI.instance.GetPanel<GamePanel>().ShowTiltControls(false);
								if(!beamFullyDepleted)
									ToggleBeam();
							}
						}
						if((Vector2)Input.acceleration != Vector2.zero){
							// Adding 0.5 to y means a raw y of -0.5 gives no vertical push. For
							// example, raw (0.2, -0.5) becomes (0.2, 0), then (0.3, 0) after the
							// 1.5 scale and the [-1, 1] clamp.
							Vector2 inputAcceleration = new Vector2(0f, 0.5f) + (Vector2)Input.acceleration;
							inputAcceleration.x = Mathf.Clamp(inputAcceleration.x * 1.5f, -1f, 1f);
							inputAcceleration.y = Mathf.Clamp(inputAcceleration.y * 1.5f, -1f, 1f);
							Move(inputAcceleration);
						}
					}
					else{
						// In joystick mode, touches on the left half place and show the joystick,
						// and touches on the right half toggle the beam.
						foreach(Touch touch in Input.touches){
							if(touch.position.x < Screen.width * 0.5f){
								if(touch.phase == TouchPhase.Began){
									UI.instance.GetPanel<GamePanel>().ShowThumbControls(false);
									UI.instance.GetPanel<GamePanel>().ShowTiltControls(false);
									UI.instance.GetPanel<GamePanel>().GetJoystick().position = Input.mousePosition;
									UI.instance.GetPanel<GamePanel>().ShowJoystick(true);
								}
								else if(touch.phase == TouchPhase.Ended){
									UI.instance.GetPanel<GamePanel>().ShowJoystick(false);
								}
							}
							else {
								if(touch.phase == TouchPhase.Began){
									UI.instance.GetPanel<GamePanel>().ShowThumbControls(false);
									UI.instance.GetPanel<GamePanel>().ShowTiltControls(false);
									if(!beamFullyDepleted)
										ToggleBeam();
								}
							}
						}
					}
					// Runs in both modes on every unpaused frame, so joystick direction adds to
					// the tilt force.
					Move(UI.instance.GetPanel<GamePanel>().GetJoystickDirection());		
				}

				if(Input.GetKey(KeyCode.A))
					Move(-Vector2.right);
				if(Input.GetKey(KeyCode.D))
					Move(Vector2.right);
				if(Input.GetKey(KeyCode.W))
					Move(Vector2.up);
				if(Input.GetKey(KeyCode.S))
					Move(-Vector2.up);
			}

			// Space toggles the beam even while canControlShip is false.
			if(Input.GetKeyDown(KeyCode.Space))
				if(!beamFullyDepleted){
					ToggleBeam();
				}
			// Drain and capture happen only while the beam is on and has energy. Otherwise energy
			// refills, including while the beam is off.
			if(isBeamActive && beamCurrentEnergy > 0f && !beamFullyDepleted){
				SearchForObjectsInBeam();
				DepleteBeam();
			}
			else{
				ReplenishBeam();
			}
			ReplenishShield();
			TiltShip();
			UpdateBeamCooldownUI();
			UpdateShieldAndHealthUI();
			LimitVerticalPosition();
			LimitHorizontalPosition();
		}
	}
	/// <summary>
	/// Keeps the ground effect under the ship and sizes it by height, but only while the beam is on
	/// and the ship is lower than maxBeamDistance.
	/// </summary>
	void FixedUpdate(){
		if(hasLevelStarted){
			if(canControlShip){
				if(isBeamActive && beamCurrentEnergy > 0f && !beamFullyDepleted){
					if(myTransform.position.y < maxBeamDistance){
						if(!beamGroundParticles.isPlaying){
							beamGroundParticles.Play();
						}							
						beamGroundParticlesTransform.transform.position = new Vector3(myTransform.position.x, 0f, myTransform.position.z);
						beamGroundParticles.startSize = myTransform.position.y * maxBeamGroundParticlesRadius;
						// At height 6, startSize is 4.8 and beamRadius is 1.2.
						beamRadius = beamGroundParticles.startSize / 4f;
					}
					else{
						if(beamGroundParticles.isPlaying){
							beamGroundParticles.Stop();
							beamGroundParticles.Clear();
						}					
					}
				}
			}
		}
	}

	/// <summary>
	/// At the default 0.5 per second, an empty 20-point shield would need 40 seconds to refill.
	/// </summary>
	void ReplenishShield(){
		if(!shieldDepleted){
			shield += Time.deltaTime * shieldRepairRate;
			UpdateShieldColliders();
			if(shield > maxShield)
				shield = maxShield;
		}
	}
	/// <summary>
	/// At default rates a full beam lasts 8 seconds. Reaching zero forces the beam off through
	/// ToggleBeam and starts the cooldown.
	/// </summary>
	void DepleteBeam(){
		beamCurrentEnergy -= Time.deltaTime * beamDepletionSpeed;
		if(beamCurrentEnergy <= 0f){
			beamCurrentEnergy = 0f;
			beamFullyDepleted = true;
			ToggleBeam();
			StartCoroutine(BeamFullyDepletedCo());
		}
	}

	/// <summary>
	/// After this, energy refills from zero and the beam can be toggled again.
	/// </summary>
	IEnumerator BeamFullyDepletedCo(){
		yield return new WaitForSeconds(beamCooldownOnceDepleted);
		beamFullyDepleted = false;
	}
	/// <summary>
	/// The refill is paused during the cooldown; at 2 per second an empty 8-unit beam refills in 4
	/// seconds.
	/// </summary>
	void ReplenishBeam(){
		if(!beamFullyDepleted){
			beamCurrentEnergy += Time.deltaTime * beamReplenishSpeed;
		}
		if(beamCurrentEnergy >= beamMaxDuration){
			beamCurrentEnergy = beamMaxDuration;
		}
	}
	/// <summary>
	/// Sends energy as a 0 to 1 fill. The flag below is set under 20% and cleared at 20% or more.
	/// </summary>
	void UpdateBeamCooldownUI(){
		float fillAmount = beamCurrentEnergy / beamMaxDuration;
		UI.instance.GetPanel<GamePanel>(x => x.UpdateBeamCooldown(fillAmount));
		if(beamCurrentEnergy / beamMaxDuration < 0.2f && !hasPlayedLowBeamSound){
			hasPlayedLowBeamSound = true;
		}
		if(hasPlayedLowBeamSound && beamCurrentEnergy / beamMaxDuration >= 0.2f){
			hasPlayedLowBeamSound = false;
		}
	}

	/// <summary>
	/// The health flag sets under 20% and clears at 25%, so it keeps its state between the two.
	/// Low-shield beeps start when shield is above 0 and under 25%, and stop once it climbs back to
	/// 25%.
	/// </summary>
	void UpdateShieldAndHealthUI(){
		float healthFillAmount = health / maxHealth;
		float shieldFillAmount = shield / maxShield;
		UI.instance.GetPanel<GamePanel>(x => x.UpdateShieldAndHealth(shieldFillAmount, healthFillAmount));
		if(health / maxHealth < 0.2f && !hasPlayedLowHealthSound){
			hasPlayedLowHealthSound = true;
		}
		if(hasPlayedLowHealthSound && health / maxHealth >= 0.25f){
			hasPlayedLowHealthSound = false;
		}
		if(shield > 0f && shield / maxShield < 0.25f && !isPlayingLowShieldSound){
			isPlayingLowShieldSound = true;
			coroutine_shieldLow = StartCoroutine(PlayShieldLowSoundCo());
		}
		if(isPlayingLowShieldSound && shield / maxShield >= 0.25f){
			isPlayingLowShieldSound = false;
			StopCoroutine(coroutine_shieldLow);
		}
	}
	/// <summary>
	/// The wait is percentage / 0.75, so beeps come faster as the shield drops: 15% shield gives
	/// 0.2 seconds between beeps. The shield is reread each pass, so the loop can also end on its
	/// own at 25%.
	/// </summary>
	IEnumerator PlayShieldLowSoundCo(){
		float percentage = shield / maxShield;
		while(percentage < 0.25f){
			percentage = shield / maxShield;
			Singleton<SoundManager>.instance.Play2D(Sounds.ABDUCTOR_shield_low);
			yield return new WaitForSeconds(percentage / 0.75f);
		}
	}
	/// <summary>
	/// Roll and pitch are 1.25 degrees per unit of speed, capped at 20; an x velocity of 8 gives a
	/// roll of -10 degrees. Hover pitch rises by 1 for each 15 units of speed, capped at 3.
	/// </summary>
	void TiltShip(){
		beamParticlesTransform.transform.rotation = Quaternion.identity;
		myTransform.rotation = Quaternion.AngleAxis(Mathf.Clamp(-myRigidbody.velocity.x * 1.25f, -20f, 20f), Vector3.forward);
		myTransform.rotation *= Quaternion.AngleAxis(Mathf.Clamp(myRigidbody.velocity.y * 1.25f, -20f, 20f), Vector3.right);
		if(audioHover != null){
			audioHover.pitch = Mathf.Clamp(1f + myRigidbody.velocity.magnitude / 15f, 1f, 3f);
		}
	}
	/// <summary>
	/// Flips the beam and matches camera zoom, particles and sound to it. Turning it off drops
	/// objects marked as being beamed from the list, tells GameController, and fades the loop out.
	/// </summary>
	void ToggleBeam(){
		isBeamActive = !isBeamActive;
		if(isBeamActive){
			Singleton<GameController>.instance.ZoomInFromBeam();
			beamParticles.gameObject.SetActive(true);
			beamParticles.Play();
			beamLightParticles.Play();
			beamGroundParticles.Play();
			Singleton<SoundManager>.instance.Play2D(Sounds.ABDUCTOR_beam_on);
			if(audioBeamLoop == null){
				audioBeamLoop = Singleton<SoundManager>.instance.Play2DLoop(Sounds.ABDUCTOR_beam_loop, 0.1f);
			}
			// Any running fade-out is stopped first, so it can't keep lowering or stop the source
			// after the loop restarts.
			if(Singleton<LocalSettings>.instance.soundOn){
				if(coroutine_audioBeamLoop != null){
					StopCoroutine(coroutine_audioBeamLoop);
				}
				audioBeamLoop.VolumeFade(0f, 0.8f, 0.5f);
				audioBeamLoop.Play();
			}
		}
		else{
			Singleton<GameController>.instance.ZoomOutFromBeam();
			beamParticles.Stop();
			beamParticles.gameObject.SetActive(false);
			beamLightParticles.Stop();
			beamGroundParticles.Stop();
			beamGroundParticles.Clear();
			// These objects' BeamUpObjectCo loops end on their own, because they run only while
			// isBeamActive is true.
			foreach(SpacemanAI spaceman in Singleton<GameController>.instance.GetSpacemanAis()){
				if(spaceman.IsGettingBeamed){
					objectsBeingBeamed.Remove(spaceman);
				}
			}
			foreach(PowerupController powerup in Singleton<GameController>.instance.GetPowerups()){
				if(powerup.IsGettingBeamed){
					objectsBeingBeamed.Remove(powerup);
				}
			}
			foreach(MiscObjectController miscObject in Singleton<GameController>.instance.GetMiscObjects()){
				if(miscObject.IsGettingBeamed){
					objectsBeingBeamed.Remove(miscObject);
				}
			}
			Singleton<GameController>.instance.StoppedBeaming();
			Singleton<SoundManager>.instance.Play2D(Sounds.ABDUCTOR_beam_off);
			if(audioBeamLoop != null){
				if(coroutine_audioBeamLoop != null){
					StopCoroutine(coroutine_audioBeamLoop);
				}
				coroutine_audioBeamLoop = StartCoroutine(FadeOutBeamLoopAudioCo());
			}
		}
	}

	/// <summary>
	/// Lowers volume by 0.04 over 20 fixed steps, 0.8 in total, then stops the source.
	/// </summary>
	IEnumerator FadeOutBeamLoopAudioCo(){
		float increment = 0.04f;
		for(int i=0; i<20; i++){
			audioBeamLoop.volume -= increment;
			yield return new WaitForFixedUpdate();
		}
		audioBeamLoop.Stop();
	}

	/// <summary>
	/// Scans all three lists for anything strictly inside beamRadius of the ship's x and less than
	/// maxBeamDistance below it. With the ship at x 10 and radius 2, x must be between 8 and 12.
	/// Depth is not checked.
	/// </summary>
	void SearchForObjectsInBeam(){
		foreach(SpacemanAI spaceman in Singleton<GameController>.instance.GetSpacemanAis()){
			if(spaceman.transform.position.x > myTransform.position.x - beamRadius){
				if(spaceman.transform.position.x < myTransform.position.x + beamRadius){
					if(myTransform.position.y - spaceman.transform.position.y < maxBeamDistance){
						BeamUpObject(spaceman);
					}
				}
			}
		}
		foreach(PowerupController powerup in Singleton<GameController>.instance.GetPowerups()){
			if(powerup.transform.position.x > myTransform.position.x - beamRadius){
				if(powerup.transform.position.x < myTransform.position.x + beamRadius){
					if(myTransform.position.y - powerup.transform.position.y < maxBeamDistance){
						BeamUpObject(powerup);
					}
				}
			}
		}
		foreach(MiscObjectController miscObject in Singleton<GameController>.instance.GetMiscObjects()){
			if(miscObject.transform.position.x > myTransform.position.x - beamRadius){
				if(miscObject.transform.position.x < myTransform.position.x + beamRadius){
					if(myTransform.position.y - miscObject.transform.position.y < maxBeamDistance){
						BeamUpObject(miscObject);
					}
				}
			}
		}
		// Null or destroyed entries are dropped. An entry that has left the window has its pull
		// coroutine stopped and StoppedGettingBeamed called before it is removed.
		for(int i=0; i<objectsBeingBeamed.Count; i++){
			if(objectsBeingBeamed[i] == null || objectsBeingBeamed[i].MyTransform == null){
				objectsBeingBeamed.RemoveAt(i);
			}
			else {
				if(objectsBeingBeamed[i].MyTransform.position.x < myTransform.position.x - beamRadius || objectsBeingBeamed[i].MyTransform.position.x > myTransform.position.x + beamRadius || myTransform.position.y - objectsBeingBeamed[i].MyTransform.position.y > maxBeamDistance){
					if(objectsBeingBeamed[i].IsGettingBeamed){
						if(objectsBeingBeamed[i].Coroutine_GettingBeamed != null){
							StopCoroutine(objectsBeingBeamed[i].Coroutine_GettingBeamed);
						}
						objectsBeingBeamed[i].StoppedGettingBeamed();
						objectsBeingBeamed.Remove(objectsBeingBeamed[i]);
					}
				}
			}
		}
	}

	/// <summary>
	/// Skips objects already being pulled or not interactable, so repeated scans start only one
	/// pull per object. The handle is stored on the object so SearchForObjectsInBeam can stop it.
	/// </summary>
	void BeamUpObject(BeamableObject beamableObject){
		if(!beamableObject.IsGettingBeamed && beamableObject.IsInteractable()){
			objectsBeingBeamed.Add(beamableObject);
			beamableObject.GettingBeamed();
			beamableObject.Coroutine_GettingBeamed = StartCoroutine(BeamUpObjectCo(beamableObject));
		}
	}
	/// <summary>
	/// Each frame the object rises toward ship height and slides toward the ship's x and z. Both
	/// speeds are multiplied during the beam powerup and divided by Weight, so Weight 2 rises at 1
	/// unit per second by default. Once within 1.7 units below the ship it is captured, removed and
	/// destroyed through GameController.
	/// </summary>
	IEnumerator BeamUpObjectCo(BeamableObject beamableObject){
		while(isBeamActive){
			if(beamableObject.MyTransform.position.y < myTransform.position.y - 1.7f){
				beamableObject.MyTransform.position = Vector3.MoveTowards(beamableObject.MyTransform.position, new Vector3(beamableObject.MyTransform.position.x, myTransform.position.y, beamableObject.MyTransform.position.z), beamSpeedUpwards * (isBeamPowerupActive ? powerupBeamSpeedMultiplier : 1f) / beamableObject.Weight * Time.deltaTime);
				beamableObject.MyTransform.position = Vector3.MoveTowards(beamableObject.MyTransform.position, new Vector3(myTransform.position.x, beamableObject.MyTransform.position.y, myTransform.position.z), beamSpeedTowardsCenter * (isBeamPowerupActive ? powerupBeamSpeedMultiplier : 1f) / beamableObject.Weight * Time.deltaTime);
			}
			else{
				Singleton<SoundManager>.instance.Play2D(Sounds.ABDUCTOR_capture);
				objectsBeingBeamed.Remove(beamableObject);
				Singleton<GameController>.instance.DestroyBeamableObject(beamableObject);
				break;
			}
			yield return null;
		}
	}

	/// <summary>
	/// Force scales with frame time, so a held direction pushes with about movespeed × 750 per
	/// second, which is 75000 at the default. Touch and keys can each call this in the same frame,
	/// and their forces add up.
	/// </summary>
	void Move(Vector2 direction){
		myRigidbody.AddForce(direction * movespeed * 750f * Time.deltaTime);
	}
	/// <summary>
	/// Clamps local position, not world position.
	/// </summary>
	void LimitVerticalPosition(){
		if(myTransform.localPosition.y < minFlyHeight){
			myTransform.localPosition = new Vector3(myTransform.localPosition.x, minFlyHeight, myTransform.localPosition.z);
		}
		else if(myTransform.localPosition.y > maxFlyHeight){
			myTransform.localPosition = new Vector3(myTransform.localPosition.x, maxFlyHeight, myTransform.localPosition.z);
		}
	}
	void LimitHorizontalPosition(){
		if(myTransform.localPosition.x < leftXBound){
			myTransform.localPosition = new Vector3(leftXBound, myTransform.localPosition.y, myTransform.localPosition.z);
		}
		else if(myTransform.localPosition.x > rightXBound){
			myTransform.localPosition = new Vector3(rightXBound, myTransform.localPosition.y, myTransform.localPosition.z);			
		}
	}
	/// <summary>
	/// Shield colliders stay active only while shield points remain.
	/// </summary>
	void UpdateShieldColliders(){
		shieldColliders.gameObject.SetActive(shield > 0f);
	}
	/// <summary>
	/// Does nothing during the shield powerup. Otherwise the shield takes the damage first and any
	/// excess goes to health: shield 3 hit for 5 leaves shield 0 and health down 2. That case also
	/// adds a stronger shake, stops the low-shield beeps and plays the depleted sound.
	/// </summary>
	void ShipDamaged(float damage){
		if(!isShieldPowerupActive){
			if(shield > 0f){
				Singleton<GameController>.instance.ShakeFromDamage(1);
				if(shield > damage){
					shield -= damage;
				} 
				else {
					Singleton<GameController>.instance.ShakeFromDamage(2);
					// The overflow past the shield, which is then taken from health.
					float shieldDamage = damage - shield;
					shield = 0f;
					health -= shieldDamage;
					shieldDepleted = true;
					isPlayingLowShieldSound = false;
					if(coroutine_shieldLow != null){
						StopCoroutine(coroutine_shieldLow);
					}
					Singleton<SoundManager>.instance.Play2D(Sounds.ABDUCTOR_shield_depleted);
				}
				Singleton<SoundManager>.instance.Play2D(Sounds.ABDUCTOR_UFO_hit_shield);
			}
			else{
				health -= damage;
				Singleton<SoundManager>.instance.Play2D(Sounds.ABDUCTOR_UFO_hit_metal);
			}
			// Checked after either branch, since a hit that breaks the shield can take the rest of the
			// health.
			if(health <= 0f){
				// Health is clamped to zero and the UI refreshed before the loss is reported.
				health = 0f;
				UpdateShieldAndHealthUI();
				Singleton<GameController>.instance.LostStage();
			}
			UpdateShieldColliders();
		}
	}
	/// <summary>
	/// Called by SpaceshipCollider. The flash check runs before any damage, so the hit that empties
	/// the shield still flashes it. Sky objects, rockets and bullets then deal their damage and are
	/// removed.
	/// </summary>
	public void MyOnTriggerEnter(Collider coll){
		if(coll.tag != Tags.Spaceman){
			if(shield > 0f && !isShieldPowerupActive){
				PlayCorrectShieldParticle(coll.ClosestPointOnBounds(myTransform.position));
			}
		}

		if(coll.tag == Tags.SkyObject){
			SkyObject skyObject = coll.GetComponent<SkyObject>();
			ShipDamaged(skyObject.damage);
			skyObject.Remove(true, coll.ClosestPointOnBounds(myTransform.position));
		}
		else if(coll.tag == Tags.Rocket){
			Rocket rocket = coll.GetComponent<Rocket>();
			ShipDamaged(rocket.damage);
			coll.GetComponent<Rocket>().Remove(true, coll.ClosestPointOnBounds(myTransform.position));
		}
		else if(coll.tag == Tags.Bullet){
			Bullet bullet = coll.GetComponent<Bullet>();
			ShipDamaged(bullet.damage);
			coll.GetComponent<Bullet>().Remove();
		}
	}
	/// <summary>
	/// Picks the anchor nearest the hit, using Vector2.Distance, so only x and y count; its
	/// particle is turned on and played.
	/// </summary>
	void PlayCorrectShieldParticle(Vector3 hitPoint){
		StartCoroutine(FlashBigShieldForShortTimeCo());
		float closestDist = 99999f;
		float loopDist = 0f;
		int closestIndex = 0;
		for(int i=0; i<shieldHitPositions.Length; i++){
			loopDist = Vector2.Distance(shieldHitPositions[i].position, hitPoint);
			if(loopDist < closestDist){
				closestDist = loopDist;
				closestIndex = i;
			}
		}
		shieldHitParticles[closestIndex].gameObject.SetActive(true);
		shieldHitParticles[closestIndex].Play();
	}

	/// <summary>
	/// Shows the circle shield particles for 0.1 seconds, then stops them while leaving them
	/// active.
	/// </summary>
	IEnumerator FlashBigShieldForShortTimeCo(){
		foreach(ParticleSystem particle in normalShieldCircleParticles.GetComponentsInChildren<ParticleSystem>()){
			particle.gameObject.SetActive(true);
			particle.Play();
		}
		yield return new WaitForSeconds(0.1f);
		foreach(ParticleSystem particle in normalShieldCircleParticles.GetComponentsInChildren<ParticleSystem>()){
			particle.Stop();
		}
	}
}
