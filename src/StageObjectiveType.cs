/*
 * Objective categories held by BeamableObject.ObjectiveType, valued None 0 through MiscObject 4.
 */
using UnityEngine;

public enum StageObjectiveType {

    None,
    Spaceman,
    Scientist,
    Engineer,
    MiscObject
}
