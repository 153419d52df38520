/*
 * Loads each sound clip once into a static readonly field, each from a Resources path under
 * Sounds/, so other code such as SoundManager refers to clips by field instead of by path. The
 * initializers run in the order written when the Sounds type is first used. Each field keeps
 * whatever Resources.Load returned for its path. Only static members are declared, so the class is
 * used by type name and never needs an instance.
 */
using UnityEngine;

public class Sounds : MonoBehaviour {

	/// <summary>
	/// SoundManager keys its effect pools by each clip's name, so the asset names behind these
	/// paths must stay distinct from one another. The five main, grey, green, red and moon theme
	/// clips are also the ones OnSoundToggled leaves untouched when muting.
	/// </summary>
	public static readonly AudioClip
		ABDUCTOR_capture = Resources.Load<AudioClip> ("Sounds/ABDUCTOR_capture"),

		ABDUCTOR_shield_low = Resources.Load<AudioClip> ("Sounds/ABDUCTOR_shield_low"),
		ABDUCTOR_shield_depleted = Resources.Load<AudioClip> ("Sounds/ABDUCTOR_shield_depleted"),

		ABDUCTOR_UFO_hover = Resources.Load<AudioClip> ("Sounds/ABDUCTOR_UFO_hover"),

		ABDUCTOR_beam_on = Resources.Load<AudioClip> ("Sounds/ABDUCTOR_beam_on"),
		ABDUCTOR_beam_loop = Resources.Load<AudioClip> ("Sounds/ABDUCTOR_beam_loop"),
		ABDUCTOR_beam_off = Resources.Load<AudioClip> ("Sounds/ABDUCTOR_beam_off"),

		ABDUCTOR_UFO_hit_metal = Resources.Load<AudioClip> ("Sounds/ABDUCTOR_UFO_hit_metal"),
		ABDUCTOR_UFO_hit_shield = Resources.Load<AudioClip> ("Sounds/ABDUCTOR_UFO_hit_shield"),

		ABDUCTOR_AA_fire = Resources.Load<AudioClip> ("Sounds/ABDUCTOR_AA_fire"),
		ABDUCTOR_AA_hit = Resources.Load<AudioClip> ("Sounds/ABDUCTOR_AA_hit"),
		ABDUCTOR_AA_mount = Resources.Load<AudioClip> ("Sounds/ABDUCTOR_AA_mount"),

		ABDUCTOR_missile_jet = Resources.Load<AudioClip> ("Sounds/ABDUCTOR_missile_jet"),
		ABDUCTOR_rocket_jet = Resources.Load<AudioClip> ("Sounds/ABDUCTOR_rocket_jet"),
		ABDUCTOR_missile_explosion = Resources.Load<AudioClip> ("Sounds/ABDUCTOR_missile_explosion"),
		ABDUCTOR_rocket_explosion = Resources.Load<AudioClip> ("Sounds/ABDUCTOR_rocket_explosion"),

		ABDUCTOR_meteor_falling = Resources.Load<AudioClip> ("Sounds/ABDUCTOR_meteor_falling"),
		ABDUCTOR_meteor_ground = Resources.Load<AudioClip> ("Sounds/ABDUCTOR_meteor_ground"),
		ABDUCTOR_meteor_UFO = Resources.Load<AudioClip> ("Sounds/ABDUCTOR_meteor_UFO"),

		ABDUCTOR_human_metal_detector = Resources.Load<AudioClip> ("Sounds/ABDUCTOR_human_metal_detector"),
		ABDUCTOR_human_fall = Resources.Load<AudioClip> ("Sounds/ABDUCTOR_human_fall"),
		ABDUCTOR_spaceman_alert = Resources.Load<AudioClip> ("Sounds/ABDUCTOR_spaceman_alert"),

		ABDUCTOR_bunker_doorDOWN = Resources.Load<AudioClip> ("Sounds/ABDUCTOR_bunker_doorDOWN"),
		ABDUCTOR_bunker_doorUP = Resources.Load<AudioClip> ("Sounds/ABDUCTOR_bunker_doorUP"),
		ABDUCTOR_tower_alert = Resources.Load<AudioClip> ("Sounds/ABDUCTOR_tower_alert"),

		ABDUCTOR_tesla_device = Resources.Load<AudioClip> ("Sounds/ABDUCTOR_tesla_device"),

		ABDUCTOR_gear_cylinder = Resources.Load<AudioClip> ("Sounds/ABDUCTOR_gear_cylinder"),


		ABDUCTOR_main_theme = Resources.Load<AudioClip> ("Sounds/ABDUCTOR_main_theme"),
		ABDUCTOR_failure_theme = Resources.Load<AudioClip> ("Sounds/ABDUCTOR_failure_theme"),
		ABDUCTOR_victory_theme = Resources.Load<AudioClip> ("Sounds/ABDUCTOR_victory_theme"),
		ABDUCTOR_green_theme = Resources.Load<AudioClip> ("Sounds/ABDUCTOR_green_theme"),
		ABDUCTOR_grey_theme = Resources.Load<AudioClip> ("Sounds/ABDUCTOR_grey_theme"),
		ABDUCTOR_red_theme = Resources.Load<AudioClip> ("Sounds/ABDUCTOR_red_theme"),
		ABDUCTOR_moon_theme = Resources.Load<AudioClip> ("Sounds/ABDUCTOR_moon_theme"),

		ABDUCTOR_powerup_energy = Resources.Load<AudioClip> ("Sounds/ABDUCTOR_powerup_energy"),
		ABDUCTOR_powerup_HP = Resources.Load<AudioClip> ("Sounds/ABDUCTOR_powerup_HP"),

		ABDUCTOR_satellite_explode = Resources.Load<AudioClip> ("Sounds/ABDUCTOR_satellite_explode"),
		ABDUCTOR_satellite_fly = Resources.Load<AudioClip> ("Sounds/ABDUCTOR_satellite_fly"),

		ABDUCTOR_star1 = Resources.Load<AudioClip> ("Sounds/ABDUCTOR_star1"),	
		ABDUCTOR_star2 = Resources.Load<AudioClip> ("Sounds/ABDUCTOR_star2"),	
		ABDUCTOR_star3 = Resources.Load<AudioClip> ("Sounds/ABDUCTOR_star3"),
		ABDUCTOR_star_meter = Resources.Load<AudioClip> ("Sounds/ABDUCTOR_star_meter"),
	
		ABDUCTOR_UI_click = Resources.Load<AudioClip> ("Sounds/ABDUCTOR_UI_click");

	/// <summary>
	/// Loads every AudioClip found in the Sounds/Screams folder. Adding a clip to that folder gives
	/// it a pooled 3D source in SoundManager with no change here. Each scream asset needs its own
	/// name, because the names become pool keys.
	/// </summary>
	public static readonly AudioClip[] 
		SpacemanScreams = Resources.LoadAll<AudioClip> ("Sounds/Screams");

}
