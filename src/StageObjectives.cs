/*
 * Serializable capture counts needed for one, two and three stars on one objective type.
 */
using UnityEngine;

[System.Serializable]
public class StageObjectives {
	public StageObjectiveType objectiveType;
	public int oneStar;
	public int twoStars;
	public int threeStars;
}
