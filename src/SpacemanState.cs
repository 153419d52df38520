using UnityEngine;

/// <summary>
/// Values run 0 to 12 in order, and only appending a new state keeps the existing values.
/// </summary>
public enum SpacemanState {

	ExitingBunker,
	EnteringBunker,
    Idling,
    Patrolling,
    Fleeing,
    Fighting,
    BeingBeamed,
    Falling,
	Alerted,
    BeingDumb,
	AlertingOthers,
    AlertedFromSpaceman,
    None
}
