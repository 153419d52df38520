using UnityEngine;
using System;

/// <summary>
/// Top-level shape of Resources/Levels.json; JsonUtility cannot read a bare array.
/// </summary>
[Serializable]
public class LevelDataCollection {
	public LevelData[] levels;
}

/// <summary>
/// Holds the stage data of every level, read once in Awake from Resources/Levels.json. Indexed
/// [level].stageData[stage], both zero-based.
/// </summary>
public class LevelController : Singleton<LevelController> {

	public LevelData[] Levels { get; private set; }

	void Awake() {
		Levels = JsonUtility.FromJson<LevelDataCollection>(Resources.Load<TextAsset>("Levels").text).levels;
	}
}
