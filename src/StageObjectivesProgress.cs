/*
 * Counts collected objects for each objective type in a stage, and turns those counts into
 * remaining targets, completion checks and a star rating. SetObjectives must run first. It builds
 * a zero count for each objective and a threshold table for every type except MiscObject, so
 * MiscObject counts toward completion but never toward stars. StarHolder copies one objective's
 * three thresholds.
 */
using UnityEngine;
using System.Collections.Generic;

public class StarHolder {
	public int OneStar;
	public int TwoStar;
	public int ThreeStar;
	
	public StarHolder(StageObjectives objective) {
		OneStar = objective.oneStar;
		TwoStar = objective.twoStars;
		ThreeStar = objective.threeStars;
	}
}

public class StageObjectivesProgress {
	private Dictionary<StageObjectiveType, int> progress;
	private Dictionary<StageObjectiveType, StarHolder> starAmounts;
	private List<StageObjectives> stageObjectives;
	
	public void SetObjectives(List<StageObjectives> objectives) {
		stageObjectives = objectives;
		progress = new Dictionary<StageObjectiveType, int>();
		foreach(StageObjectives stageObjective in stageObjectives) {
			// Dictionary.Add throws if two objectives share a type.
			progress.Add(stageObjective.objectiveType, 0);
		}

		starAmounts = new Dictionary<StageObjectiveType, StarHolder>();
		foreach(StageObjectives stageObjective in stageObjectives) {
			if (stageObjective.objectiveType != StageObjectiveType.MiscObject) {
				starAmounts.Add(stageObjective.objectiveType, new StarHolder(stageObjective));
			}
		}
	}

	public StarHolder GetStarAmountsForObjective(StageObjectiveType stageObjectiveType) {
		return starAmounts[stageObjectiveType];
	}
	
	public Dictionary<StageObjectiveType, int> GetProgress() {
		Dictionary<StageObjectiveType, int> progressLeft = new Dictionary<StageObjectiveType, int>(progress);
		foreach(StageObjectives stageObjective in stageObjectives) {
			// Remaining count toward one star, floored at zero: with a target of 5, collecting 3
			// leaves 2 and collecting 7 leaves 0.
			int result = (stageObjective.oneStar - progress[stageObjective.objectiveType]);
			if (result < 0) {
				result = 0;
			}

			progressLeft[stageObjective.objectiveType] = result;
		}
		return progressLeft;
	}

	/// <summary>
	/// Uses the three-star count as the target; returns -1 when the type is not an objective.
	/// </summary>
	public int GetObjectiveTarget(StageObjectiveType type) {
		foreach(StageObjectives stageObjective in stageObjectives) {
			if (stageObjective.objectiveType == type) {
				return stageObjective.threeStars;
			}
		}

		return -1; 
	}

	/// <summary>
	/// A star level outside 1 to 3, or a type that is not listed, falls through to -1.
	/// </summary>
	public int GetObjectiveStarLevelTarget(int starLevel, StageObjectiveType type) {
		foreach(StageObjectives stageObjective in stageObjectives) {
			if (stageObjective.objectiveType == type) {
				if (starLevel == 1) {
					return stageObjective.oneStar;
				} else if (starLevel == 2) {
					return stageObjective.twoStars;
				} else if (starLevel == 3) {
					return stageObjective.threeStars;
				}
			}
		}
		
		return -1;
	}
	
	public void UpdateProgress(BeamableObject beamableObject) {
		if (progress.ContainsKey(beamableObject.ObjectiveType)) {
			// Objects whose type is not an objective are ignored.
			progress[beamableObject.ObjectiveType]++;
		}
	}

	public int GetStarLevelBasedOnObjectives() {
		int starLevel = 0;
		Dictionary<StageObjectiveType, int> progressHelper = new Dictionary<StageObjectiveType, int>();
		// Stays 0 unless every objective reaches its one-star count.
		if (HasCompletedObjectives()) {
			foreach(KeyValuePair<StageObjectiveType, int> type in progress) {
				if (!starAmounts.ContainsKey(type.Key)) {
					continue;
				}
				if (type.Value >= starAmounts[type.Key].ThreeStar) {
					progressHelper[type.Key] = 3;
				} else if (type.Value >= starAmounts[type.Key].TwoStar) {
					progressHelper[type.Key] = 2;
				} else if (type.Value >= starAmounts[type.Key].OneStar) {
					progressHelper[type.Key] = 1;
				}
			}

			// The rating is the lowest star level across types with thresholds; for example,
			// Spaceman at 3 and Engineer at 1 gives 1. If only MiscObject is listed, the helper is
			// empty and the rating is 3.
			int minValue = 3;
			foreach(KeyValuePair<StageObjectiveType, int> kvp in progressHelper) {
				if (kvp.Value < minValue) {
					minValue = kvp.Value;
				}
			}

			starLevel = minValue;
		}
		return starLevel;
	}

	public Dictionary<StageObjectiveType, int> GetTotalObjectivesCollected() {
		// Returns the live dictionary, so a caller's changes alter the tracked counts.
		return progress;
	}
	
	public bool HasCompletedObjectives() {
		bool result = true;
		foreach (StageObjectives stageObjective in stageObjectives) {
			if (progress[stageObjective.objectiveType] < stageObjective.oneStar) {
				result = false;
				break;
			}
		}

		return result;
	}

	public bool HasCompletedObjectivesWithAllStars() {
		bool result = true;
		foreach (StageObjectives stageObjective in stageObjectives) {
			// MiscObject has no threshold entry, so it is skipped and never blocks this check.
			if (!starAmounts.ContainsKey(stageObjective.objectiveType)) {
				continue;
			}
			if (progress[stageObjective.objectiveType] < starAmounts[stageObjective.objectiveType].ThreeStar) {
				result = false;
				break;
			}
		}
		
		return result;
	}
}
