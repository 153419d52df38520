/*
 * Loads every level's and stage's unlock flag and best star count from PlayerPrefs when
 * constructed, answers progress queries from that in-memory copy, and writes each change back
 * under the same "Level{0}…" keys. SetStageStars is the entry point for recording a result. It
 * saves a better star count, unlocks the following stage, and unlocks the next level once the
 * level's star total reaches the threshold and its last stage is open. The first stage of the
 * first level is forced open in memory on every load.
 */
using UnityEngine;

/// <summary>
/// One level's unlock flag plus its stages array, which the ProgressData constructor sizes to
/// NUMBER_OF_STAGES_PER_LEVEL and fills.
/// </summary>
public class LevelProgressData
{
    public bool isUnlocked;
    public StageProgressData[] stages;
}

public class ProgressData
{
    /// <summary>
    /// Indexed by zero-based level number and fully populated by the constructor, so every accessor
    /// indexes it directly and expects in-range level and stage numbers.
    /// </summary>
    private LevelProgressData[] levels;

    public ProgressData()
    {
        levels = new LevelProgressData[GameController.NUMBER_OF_LEVELS];

        // Retrieve the save data
        for (int index = 0; index < GameController.NUMBER_OF_LEVELS; ++index)
        {
            levels[index] = new LevelProgressData();            
            // A missing key reads as 0, so a fresh install starts locked; only a stored 1 counts
            // as unlocked.
            levels[index].isUnlocked = PlayerPrefs.GetInt(string.Format("Level{0}Unlocked",index), 0) == 1 ? true : false;
            levels[index].stages = new StageProgressData[GameController.NUMBER_OF_STAGES_PER_LEVEL];

            for (int i = 0; i < GameController.NUMBER_OF_STAGES_PER_LEVEL; ++i)
            {
                levels[index].stages[i] = new StageProgressData();
                levels[index].stages[i].isUnlocked = PlayerPrefs.GetInt(string.Format("Level{0}Stage{1}Unlocked",index, i), 0) == 1 ? true : false;
                levels[index].stages[i].starLevel = PlayerPrefs.GetInt(string.Format("Level{0}Stage{1}StarLevel",index, i), 0);
            }
        }

        // set 1st level to unlock from the start
        levels[0].isUnlocked = true;
        // Set only in memory, never written to PlayerPrefs, so this runs on every load to keep the
        // first stage playable.
        levels[0].stages[0].isUnlocked = true;
    }// void ProgressData

    public int GetMaxLevelUnlocked()
    {
        // Scans from the top down so the first hit is the highest unlocked index; the 0 fallback
        // matches level 0, which the constructor always unlocks.
        for (int index = GameController.NUMBER_OF_LEVELS - 1; index >= 0; --index)
        {
            if (levels[index].isUnlocked)
            {
                return index;
            }
        }
        return 0;
    }// int GetMaxLevelUnlocked

    public int GetResumeLevelNumber()
    {
        return GetMaxLevelUnlocked();
    }// int GetResumeLevelNumber

    public int GetResumeStageNumber()
    {
        // Resume point is the highest unlocked stage of the highest unlocked level, e.g. level 1
        // with stages 0–2 open gives stage 2.
        int levelIndex = GetResumeLevelNumber();

        for (int i = GameController.NUMBER_OF_STAGES_PER_LEVEL - 1; i >= 0; --i)
        {
            if (levels[levelIndex].stages[i].isUnlocked)
            {
                return i;
            }
        }
        return 0;
    }//int GetResumeStageNumber

    public bool IsStageUnlocked(int level, int stage)
    {
        return levels[level].stages[stage].isUnlocked;
    }//bool IsStageUnlocked

    public int GetTotalLevelStars(int levelNumber)
    {
        int starsTotal = 0;
        // Sums best star counts over every stage; stages never played contribute 0.
        foreach (var stage in levels[levelNumber].stages)
        {
            starsTotal += stage.starLevel;
        }
        return starsTotal;
    }//int GetTotalLevelStars

    public void SetStageStars(int level, int stage, int stars)
    {
        // Example: stored 3, new result 2 keeps 3 but still unlocks the next stage below, since
        // that only needs stars above 0.
        int currentStars = levels[level].stages[stage].starLevel;

        // store new star level
        if (stars > currentStars) // only change it if they have done better
        {
            levels[level].stages[stage].starLevel = stars;
            PlayerPrefs.SetInt(string.Format("Level{0}Stage{1}StarLevel",level, stage), stars);
        }

        // unlock more stages if they've played this one level
        if (stars > 0)
        {
            UnlockNextStage(level, stage);
        }

        // Check if we can unlock more levels
        if (GetTotalLevelStars(level) >= GameController.NUMBER_STARS_TO_ADVANCE_TO_NEXT_LEVEL && IsStageUnlocked(level, GameController.NUMBER_OF_STAGES_PER_LEVEL - 1))
        {
            UnlockNextLevel(level);
        }
    }//void SetStageStars

    private void UnlockNextStage(int level, int stage)
    {
        // The last stage has no successor, so this is a no-op there.
        if (stage < GameController.NUMBER_OF_STAGES_PER_LEVEL - 1)
        {
            levels[level].stages[stage + 1].isUnlocked = true;
            PlayerPrefs.SetInt(string.Format("Level{0}Stage{1}Unlocked",level, stage + 1), 1);
        }
    }//void UnlockNextStage

    private void UnlockNextLevel(int level)
    {
        if (level < GameController.NUMBER_OF_LEVELS - 1)
        {
            levels[level + 1].isUnlocked = true;
            PlayerPrefs.SetInt(string.Format("Level{0}Unlocked",level + 1), 1);

            // The new level's first stage opens with it, otherwise the level would be unlocked but
            // unplayable.
            levels[level+1].stages[0].isUnlocked = true;
            PlayerPrefs.SetInt(string.Format("Level{0}Stage{1}Unlocked",level + 1, 0), 1);
        }
    }// void UnlockNextLevel

    public int GetStageStars(int level, int stage)
    {
        return levels[level].stages[stage].starLevel;
    }//int GetStageStars
}// class ProgressData

/// <summary>
/// Per-stage record; starLevel holds the best star count achieved, 0 by default.
/// </summary>
public class StageProgressData
{
    public int starLevel;
    public bool isUnlocked;
}
