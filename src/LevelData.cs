/*
 * Serializable container for an array of stage settings.
 */
using UnityEngine;

[System.Serializable]
public class LevelData {
    public StageData[] stageData;
}
