/*
 * Runs one stage of play and the moves between stages, as a single shared controller. BeginLevel
 * loads the stage's scene behind a loading panel and resets the objectives and timer. StartedLevel
 * (or BeginTestLevelCo) then spawns the ship and starts the spawner coroutines. While the stage
 * runs, scene objects register into the controller's lists, and spacemen query them for the
 * nearest bunker, laser, tower or alerting spaceman. LostStage, LevelTimerRanOut and
 * BackToLevelScreen all end a stage the same way: they stop every coroutine, set hasLevelStarted
 * to false and destroy the level's objects. The first two then show the results panel, and the
 * third returns to the level select menu.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GameController : Singleton<GameController>
{
    public bool useTestLevels;

    /// <summary>
    /// Levels and stages are zero-based indices. NextLevel only advances while currentLevel is
    /// below 3, and NextStage only advances while currentStage is below 9.
    /// </summary>
    public readonly static int NUMBER_OF_LEVELS = 4;
    public readonly static int NUMBER_OF_STAGES_PER_LEVEL = 10;
    public readonly static int NUMBER_STARS_TO_ADVANCE_TO_NEXT_LEVEL = 16;

    /// <summary>
    /// Registries of the current stage's objects, filled through the Register and Add methods.
    /// ClearGameControllerReferences empties them at the start of every BeginLevel.
    /// </summary>
    private List<BunkerSpawner> bunkerSpawners = new List<BunkerSpawner>();
    private List<SpacemanAI> spacemanAis = new List<SpacemanAI>();

    public List<SpacemanAI> GetSpacemanAis()
    {
        return spacemanAis;
    }

    /// <summary>
    /// Counts live spacemen whose id matches the attribute's id. SpawnSpaceman uses this count to
    /// enforce the per-type cap.
    /// </summary>
    public int GetSpacemanAisWithAttribute(SpacemanStageAttributes attribute)
    {
        int count = 0;
        foreach (SpacemanAI sp in spacemanAis)
        {
            if (sp.id == attribute.id) count += 1;
        }
        return count;
    }
    
    private List<SkyObject> rocketsFromSky = new List<SkyObject>();
    private List<SkyObject> skyObjects = new List<SkyObject>();
    private List<SkyObject> fighterPlanes = new List<SkyObject>();
    private List<AALaser> aaLasers = new List<AALaser>();
    private List<RocketControlTower> controlTowers = new List<RocketControlTower>();

    private List<Bullet> fighterPlaneBullets = new List<Bullet>();
    private List<PowerupController> powerups = new List<PowerupController>();
    private List<MiscObjectController> miscObjects = new List<MiscObjectController>();

    /// <summary>
    /// Used two ways: as the height above the screen's bottom-left world point for sky objects, and
    /// as the sideways distance beyond the screen edge for rockets and fighter planes.
    /// </summary>
    private float skyObjectDistanceFromEdge = 40f;
    /// <summary>
    /// Starts at 1, so CheckShowAd can show an ad only on its 3rd, 6th, 9th… call.
    /// </summary>
    private int adCount = 1;

    public List<PowerupController> GetPowerups()
    {
        return powerups;
    }

    public List<MiscObjectController> GetMiscObjects()
    {
        return miscObjects;
    }

    /// <summary>
    /// Destroys the GameObject directly, unlike RemovePowerup, which calls the powerup's own
    /// DestroyObject.
    /// </summary>
    public void UnregisterPowerup(PowerupController powerup)
    {
        powerups.Remove(powerup);
        GameObject.Destroy(powerup.gameObject);
    }

    public void UnregisterMiscObject(MiscObjectController miscObject)
    {
        miscObjects.Remove(miscObject);
        GameObject.Destroy(miscObject.gameObject);
    }
    
    private SpaceshipController spaceshipController;

    public SpaceshipController GetSpaceshipController()
    {
        return spaceshipController;
    }

    /// <summary>
    /// Assigned only in SpawnSpaceship. The camera methods below null-check it because they can be
    /// called before a ship exists.
    /// </summary>
    CameraController cameraController;

    private bool hasLevelStarted = false;

    private StageData stageData;
    public int currentLevel { get; private set; }
    public int currentStage { get; private set; }
    public void RegisterBunker(BunkerSpawner bunkerSpawner)  { bunkerSpawners.Add(bunkerSpawner); }
    public void RegisterSpaceman(SpacemanAI spacemanAi) {  spacemanAis.Add(spacemanAi);  }
    public void RegisterAALaser(AALaser aaLaser) { aaLasers.Add(aaLaser); }
    public void RegisterRocketControlTower(RocketControlTower controlTower) { controlTowers.Add(controlTower); }

    public void UnregisterSpaceman(SpacemanAI spacemanAi)
    {
        spacemanAis.Remove(spacemanAi);
        Destroy(spacemanAi.gameObject);
    }

    /// <summary>
    /// Progress is recorded before the object is destroyed, because UpdateProgress is handed the
    /// object itself.
    /// </summary>
    public void DestroyBeamableObject(BeamableObject beamableObject)
    {
        UpdateStageObjectiveProgress(beamableObject);
        beamableObject.DestroyObject();
    }

    /// <summary>
    /// Compares horizontal distance only, ignoring y and z. With a spaceman at x=10 and bunkers at
    /// x=3 and x=15, the distances are 7 and 5, so the second bunker is chosen. Needs at least one
    /// registered bunker, since it indexes bunkerSpawners[0] even when nothing was found.
    /// </summary>
    public Vector3 GetClosestBunkerPosition(Vector3 spacemanPosition)
    {
        int id = 0;
        float closestBunkerDistance = 99999f;

        for (int i = 0; i < bunkerSpawners.Count; i++)
        {
            float dist = Mathf.Abs(spacemanPosition.x - bunkerSpawners[i].spawnPosition.position.x);

            if (dist < closestBunkerDistance)
            {
                id = i;
                closestBunkerDistance = dist;
            }
        }

        return bunkerSpawners[id].spawnPosition.position;
    }

    /// <summary>
    /// Measures full 3D distance to each bunker's entrance. The entrance lies RADIUS_TO_FRONT_DOOR
    /// along the spawn point's forward axis. With no bunkers, the result is Vector3.zero.
    /// </summary>
    public Vector3 GetClosestBunkerPositionAngled(Vector3 spacemanPosition)
    {
        float closestBunkerDistance = 99999f;
        Vector3 bestPosition = Vector3.zero;

        for (int i = 0; i < bunkerSpawners.Count; i++)
        {
            Vector3 bunkerEntrancePos = bunkerSpawners[i].spawnPosition.position + bunkerSpawners[i].spawnPosition.forward * BunkerSpawner.RADIUS_TO_FRONT_DOOR;
            float dist = Vector3.Distance(spacemanPosition, bunkerEntrancePos);

            if (dist < closestBunkerDistance)
            {
                closestBunkerDistance = dist;
                bestPosition = bunkerEntrancePos;
            }
        }

        return bestPosition;
    }

    public Vector3 GetRandomBunkerPositionAngled()
    {
        int randomBunker = UnityEngine.Random.Range(0, bunkerSpawners.Count);
        return bunkerSpawners[randomBunker].spawnPosition.position + bunkerSpawners[randomBunker].spawnPosition.forward * BunkerSpawner.RADIUS_TO_FRONT_DOOR;
    }

    /// <summary>
    /// Skips lasers that are already manned. Returns null if every laser is manned or none are
    /// registered.
    /// </summary>
    public AALaser GetClosestUnmanedAALaser(Vector3 spacemanPosition)
    {
        AALaser closestAALaser = null;
        float distance = 9999;
        for (int i = 0; i < aaLasers.Count; i++)
        {
            if (!aaLasers[i].IsBeingManned())
            {
                float dist = Vector3.Distance(spacemanPosition, aaLasers[i].transform.position);
                if (dist < distance)
                {
                    distance = dist;
                    closestAALaser = aaLasers[i];
                }
            }
        }

        return closestAALaser;
    }

    public RocketControlTower GetClosestUnmanedControlTower(Vector3 spacemanPosition)
    {
        RocketControlTower closestRocketControlTower = null;
        float distance = 9999;
        for (int i = 0; i < controlTowers.Count; i++)
        {
            if (!controlTowers[i].IsBeingManned())
            {
                float dist = Vector3.Distance(spacemanPosition, controlTowers[i].transform.position);
                if (dist < distance)
                {
                    distance = dist;
                    closestRocketControlTower = controlTowers[i];
                }
            }
        }

        return closestRocketControlTower;
    }

    /// <summary>
    /// Passing the transforms to Vector2.Distance drops z, so distance is measured in the x-y
    /// plane. The caller itself is excluded. Returns null when no other spaceman is in the
    /// AlertingOthers state.
    /// </summary>
    public SpacemanAI GetClosestAlertingSpaceman(SpacemanAI spaceman)
    {
        SpacemanAI closestSpaceman = null;
        float distance = 9999;
        for (int i = 0; i < spacemanAis.Count; i++)
        {
            if (spaceman != spacemanAis[i] && spacemanAis[i].state == SpacemanState.AlertingOthers)
            {
                float dist = Vector2.Distance(spaceman.transform.position, spacemanAis[i].transform.position);
                if (dist < distance)
                {
                    distance = dist;
                    closestSpaceman = spacemanAis[i];
                }
            }
        }

        return closestSpaceman;
    }

    private void BeginLevelSoundEffects()
    {
        TeslaPillar[] teslaPillars = FindObjectsOfType<TeslaPillar>();
        foreach(TeslaPillar t in teslaPillars)
        {
            t.StartSound();
        }

        GearCylinder[] cylinders = FindObjectsOfType<GearCylinder>();
        foreach (GearCylinder c in cylinders)
        {
            c.StartSound();
        }
    }

    public void ShakeFromDamage(int power)
    {
        if (cameraController != null)
        {
            cameraController.ShakeFromDamage(power);
        }
    }

    public void ZoomInFromBeam()
    {
        if (cameraController != null)
        {
            cameraController.ZoomInFromBeam();
        }
    }

    public void ZoomOutFromBeam()
    {
        if (cameraController != null)
        {
            cameraController.ZoomOutFromBeam();
        }
    }

    /// <summary>
    /// The timer is started by name so the stage-ending methods can stop it with
    /// StopCoroutine("BeginLevelTimerCo"). cameraController must already be set by SpawnSpaceship.
    /// </summary>
    public void SpaceshipReachedStartingPosition(SpaceshipController sc)
    {
        StartCoroutine("BeginLevelTimerCo");
        cameraController.BeginFollowingSpaceship(sc);
        
        CheckToShowControlInstructions();
    }

    /// <summary>
    /// Each instruction overlay shows only once, for whichever control scheme is active. The flag
    /// is set before the panel is shown.
    /// </summary>
    public void CheckToShowControlInstructions()
    {
        if (LocalSettings.instance.useJoystick)
        {
            if (!LocalSettings.instance.hasShownThumbInstructions)
            {
                LocalSettings.instance.hasShownThumbInstructions = true;
                UI.instance.GetPanel<GamePanel>().ShowThumbControls(true);
            }
        }
        else
        {
            if (!LocalSettings.instance.hasShownTiltInstructions)
            {
                LocalSettings.instance.hasShownTiltInstructions = true;
                UI.instance.GetPanel<GamePanel>().ShowTiltControls(true);
            }
        }
    }

    /// <summary>
    /// Tells every registered spaceman, powerup and misc object that the beam stopped, whether or
    /// not it was being beamed.
    /// </summary>
    public void StoppedBeaming()
    {
        for (int i = 0; i < spacemanAis.Count; i++)
        {
            spacemanAis[i].StoppedGettingBeamed();
        }

        for (int i = 0; i < powerups.Count; i++)
        {
            powerups[i].StoppedGettingBeamed();
        }

        for (int i = 0; i < miscObjects.Count; i++)
        {
            miscObjects[i].StoppedGettingBeamed();
        }
    }

    /// <summary>
    /// The per-type spaceman spawners were started from IEnumerator values rather than by name.
    /// StopCoroutine(string) cannot reach them, so they are stopped through their stored handles.
    /// The named coroutines are stopped separately.
    /// </summary>
    public void LostStage()
    {
        foreach (Coroutine c in coroutines_spawningSpacemamTypes)
        {
            StopCoroutine(c);
        }
        coroutines_spawningSpacemamTypes.Clear();

        StopCoroutine("BeginLevelTimerCo");
        StopCoroutine("BeginSpawningSkyObjectsCo");
        StopCoroutine("BeginSpawningRocketsCo");
        StopCoroutine("BeginSpawningFighterPlanesCo");
        StopCoroutine("BeginSpawningSpacemen");
        hasLevelStarted = false;

        RemoveLevelObjects();

        UI.instance.HidePanel<GamePanel>();
        // The lambda reads stageObjectivesProgress and the ship's alive state at the moment the
        // panel is shown.
        UI.instance.ShowPanel<StageEndedPanel>(x => x.UpdateScreen(spaceshipController.IsAlive(), currentLevel, currentStage, stageObjectivesProgress));
    }

    public void GotPowerup(PowerupType powerupType)
    {
        GetSpaceshipController().ApplyPowerup(powerupType);
    }
    public void SpawnRocket(bool fromLeft)
    {
    }

    public StageData GetStageData()
    {
        return stageData;
    }

    public void ReplayLevel()
    {
        UI.instance.HidePanel<StageEndedPanel>();
        BeginLevel(currentLevel, currentStage);
    }

    public void NextStage()
    {
        UI.instance.HidePanel<StageEndedPanel>();
        UI.instance.HidePanel<GamePanel>();

        // On the last stage (index 9), this only hides the panels and starts nothing.
        if (currentStage < NUMBER_OF_STAGES_PER_LEVEL - 1)
        {
            BeginLevel(currentLevel, currentStage + 1);
        }
    }

    public void NextLevel()
    {
        UI.instance.HidePanel<StageEndedPanel>();
        UI.instance.HidePanel<GamePanel>();

        if (currentLevel < NUMBER_OF_LEVELS - 1)
        {
            BeginLevel(currentLevel + 1, 0);
        }
    }

    /// <summary>
    /// Does the same shutdown as LostStage, then swaps the music and returns to the level select
    /// menu, highlighting currentLevel.
    /// </summary>
    public void BackToLevelScreen()
    {
        foreach (Coroutine c in coroutines_spawningSpacemamTypes)
        {
            StopCoroutine(c);
        }
        coroutines_spawningSpacemamTypes.Clear();

        StopCoroutine("BeginLevelTimerCo");
        StopCoroutine("BeginSpawningSkyObjectsCo");
        StopCoroutine("BeginSpawningRocketsCo");
        StopCoroutine("BeginSpawningFighterPlanesCo");
        StopCoroutine("BeginSpawningSpacemen");
        hasLevelStarted = false;

        RemoveLevelObjects();

        UI.instance.HidePanel<StageEndedPanel>();
        UI.instance.HidePanel<GamePanel>();

        SoundManager.instance.PlayMenuTheme();
        SoundManager.instance.StopLevelTheme();

        UI.instance.ShowPanel<StartPanel>();
        UI.instance.ShowPanel<LevelSelectPanel>(x => x.UpdateLevelSelectMenu(currentLevel));
    }

    public void PassedStage(int stars)
    {
        LocalSettings.instance.progressData.SetStageStars(currentLevel, currentStage, stars);
    }

    /// <summary>
    /// Backing field for levelTimer. Assign through the property so the game panel's timer display
    /// stays in step.
    /// </summary>
    int _levelTimer = 0;

    int levelTimer
    {
        get
        {
            return _levelTimer;
        }
        set
        {
            _levelTimer = value;
            UI.instance.GetPanel<GamePanel>().UpdateLevelTimer(_levelTimer);
        }
    }

    StageObjectivesProgress stageObjectivesProgress;

    /// <summary>
    /// References are cleared before the scene load starts, so objects that register during the new
    /// scene land in empty lists. stageData is looked up first because LoadLevelCo and
    /// LoadStageObjectives read it.
    /// </summary>
    public void BeginLevel(int level, int stage)
    {
        currentLevel = level;
        currentStage = stage;

        stageData = LevelController.instance.Levels[currentLevel].stageData[currentStage];

        UI.instance.HidePanel<LevelSelectPanel>();
        UI.instance.HidePanel<StartPanel>();

        UI.instance.ShowPanel<LoadingPanel>();
        UI.instance.GetPanel<LoadingPanel>().ShowingPanel();

        ClearGameControllerReferences();
        SoundManager.instance.ClearDictionary();

        StartCoroutine(LoadLevelCo(level, stage));
    }

    /// <summary>
    /// Level 1, stage 3 loads the scene "Level1Stage3".
    /// </summary>
    IEnumerator LoadLevelCo(int level, int stage)
    {
        AsyncOperation operation = Application.LoadLevelAsync("Level" + level + "Stage" + stage);
        float progress = 0;
        float minTime = 0;

        // Waits until the load is done and at least 113 fixed-update steps have passed. At the
        // default 0.02 s fixed timestep, that is about 2.25 s. Progress rises by 0.01 per step and
        // is clamped at 0.9, which it reaches after 90 steps.
        while (!operation.isDone || minTime < 2.25f)
        {
            minTime += 0.02f;
            UI.instance.GetPanel<LoadingPanel>().SetProgress(Mathf.Clamp(progress += 0.01f, 0, 0.9f));
            yield return new WaitForFixedUpdate();
        }

        yield return new WaitForSeconds(1.25f);

        // Fills the last tenth of the bar over 60 steps of about 0.00167 each, ending at 0.9 + 59
        // × 0.00167 ≈ 0.998.
        float increment = 0.1f / (1.0f * 60);

        for (int i = 0; i < 60; i++)
        {
            UI.instance.GetPanel<LoadingPanel>().SetProgress(0.9f + i * increment);
            yield return new WaitForFixedUpdate();
        }

        UI.instance.HidePanel<LoadingPanel>();

        if (LocalSettings.instance.hasShownControlSelection == false)
        {
            LocalSettings.instance.hasShownControlSelection = true;
            UI.instance.ShowPanel<ChooseControlsPanel>();
            // On the very first stage played, the game is paused behind the control-choice panel
            // instead of going straight to the objectives panel.
            Time.timeScale = 0;
        }
        else
        {
            UI.instance.ShowPanel<CollectObjectivesPanel>();
            UI.instance.GetPanel<CollectObjectivesPanel>().Showed(stageData.stageObjectives);
        }

        // Turns on Update's audio-listener tracking and bullet movement. It also resets the
        // objectives and timer for the loaded stage.
        hasLevelStarted = true;
        LoadStageObjectives(stageData.stageObjectives);
    }

    /// <summary>
    /// The ship is spawned before the spawners start, because every spawn method positions objects
    /// relative to spaceshipController. The spawners are started by name so the stage-ending
    /// methods can stop them.
    /// </summary>
    public void StartedLevel()
    {
        SpawnSpaceship();
        BeginLevelSoundEffects();

        StartCoroutine("BeginSpawningSkyObjectsCo");
        StartCoroutine("BeginSpawningRocketsCo");
        StartCoroutine("BeginSpawningFighterPlanesCo");
        StartCoroutine("BeginSpawningSpacemen");
    }

    void ClearGameControllerReferences()
    {
        spacemanAis.Clear();
        bunkerSpawners.Clear();
        skyObjects.Clear();
        fighterPlanes.Clear();
        rocketsFromSky.Clear();
        aaLasers.Clear();
        controlTowers.Clear();
        fighterPlaneBullets.Clear();
        powerups.Clear();
        miscObjects.Clear();
    }

    void LoadStageObjectives(List<StageObjectives> stageObjectives)
    {
        levelTimer = stageData.levelTime;
        stageObjectivesProgress = new StageObjectivesProgress();
        stageObjectivesProgress.SetObjectives(stageObjectives);
        UI.instance.GetPanel<GamePanel>().RemoveStageObjectives();
        UI.instance.GetPanel<GamePanel>().UpdateStageObjectives(stageObjectivesProgress);
        UI.instance.GetPanel<GamePanel>().UpdateStageLevelTitle(currentLevel, currentStage);
    }

    /// <summary>
    /// When every objective is complete with all stars, setting the timer to 0 ends the stage
    /// early. BeginLevelTimerCo sees levelTimer is not above 0 when it resumes and calls
    /// LevelTimerRanOut.
    /// </summary>
    void UpdateStageObjectiveProgress(BeamableObject beamableObject)
    {
        stageObjectivesProgress.UpdateProgress(beamableObject);
        UI.instance.GetPanel<GamePanel>().UpdateStageObjectives(stageObjectivesProgress);
        if (stageObjectivesProgress.HasCompletedObjectivesWithAllStars())
        {
            levelTimer = 0;
        }
    }

    void Awake()
    {
        // The test-scene branch below switches on every child of the Canvas-tagged object.
        UnityEngine.Advertisements.Advertisement.Initialize("YOUR_UNITY_ADS_GAME_ID", false);

        if (Application.loadedLevelName == "TesterOneTestScene" ||
            Application.loadedLevelName == "TesterTwoTestScene")
        {
            foreach (Transform child in GameObject.FindGameObjectWithTag(Tags.Canvas).transform)
            {
                child.gameObject.SetActive(true);
            }
        }
    }

    void Start()
    {
        // Runs the stage directly only when useTestLevels is set and one of the two test scenes is
        // loaded.
        if (!useTestLevels)
            return;

        if (Application.loadedLevelName == "TesterOneTestScene" ||
            Application.loadedLevelName == "TesterTwoTestScene")
        {
            StartCoroutine(BeginTestLevelCo(0, 0));
        }
    }

    /// <summary>
    /// During a stage, the audio listener follows the ship. Otherwise it is moved back to the
    /// origin, and only when it isn't already there.
    /// </summary>
    void Update()
    {
        if (hasLevelStarted)
        {
            if (GetSpaceshipController() != null)
            {
                SoundManager.instance.audioListener.transform.position = GetSpaceshipController().transform.position;
            }

            UpdateFighterPlaneBullets();
        }
        else
        {
            if (SoundManager.instance.audioListener.transform.position != Vector3.zero)
            {
                SoundManager.instance.audioListener.transform.position = Vector3.zero;
            }
        }
    }

    public void AddMiscObject(MiscObjectController miscObject)
    {
        miscObjects.Add(miscObject);
    }

    public void AddPowerup(PowerupController powerup)
    {
        powerups.Add(powerup);
    }

    public void RemovePowerup(PowerupController powerup)
    {
        powerups.Remove(powerup);
        powerup.DestroyObject();
    }

    public void AddFighterPlaneBullet(Bullet bullet)
    {
        fighterPlaneBullets.Add(bullet);
    }

    /// <summary>
    /// Each bullet moves toward a point one unit ahead along its forward axis, by at most deltaTime
    /// × fighterPlaneSpeed. With speed 30 and deltaTime 0.02, the step is 0.6. Because the target
    /// is one unit away, no step is longer than 1.
    /// </summary>
    void UpdateFighterPlaneBullets()
    {
        for (int i = 0; i < fighterPlaneBullets.Count; i++)
        {
            fighterPlaneBullets[i].transform.localPosition = Vector3.MoveTowards(fighterPlaneBullets[i].transform.position, fighterPlaneBullets[i].transform.position + fighterPlaneBullets[i].transform.forward, Time.deltaTime * fighterPlaneBullets[i].fighterPlaneSpeed);
        }
    }

    public void RemoveFighterPlaneBullet(Bullet bullet)
    {
        fighterPlaneBullets.Remove(bullet);
        bullet.DestroyObject();
    }

    /// <summary>
    /// Starts a stage in the already-loaded scene after one fixed-update wait. It skips the scene
    /// load, loading panel, level timer and BeginLevelSoundEffects that the normal path goes
    /// through.
    /// </summary>
    public IEnumerator BeginTestLevelCo(int level, int stage)
    {
        yield return new WaitForFixedUpdate();

        currentLevel = level;
        currentStage = stage;

        stageData = LevelController.instance.Levels[currentLevel].stageData[currentStage];

        SoundManager.instance.StopMenuTheme(false);

        UI.instance.HidePanel<StartPanel>();
        UI.instance.ShowPanel<GamePanel>();

        hasLevelStarted = true;
        LoadStageObjectives(stageData.stageObjectives);
        SpawnSpaceship();

        StartCoroutine("BeginSpawningSkyObjectsCo");
        StartCoroutine("BeginSpawningRocketsCo");
        StartCoroutine("BeginSpawningFighterPlanesCo");
        StartCoroutine("BeginSpawningSpacemen");
    }

    /// <summary>
    /// Unmans every laser and control tower and clears their projectiles. It then destroys the sky
    /// objects, rockets, fighter planes, spacemen and the ship. The laser and tower lists
    /// themselves are kept until the next BeginLevel.
    /// </summary>
    private void RemoveLevelObjects()
    {
        foreach (AALaser aaLaser in aaLasers)
        {
            aaLaser.Unmanned();
            aaLaser.RemoveAllBullets();
        }

        foreach (RocketControlTower controlTower in controlTowers)
        {
            controlTower.Unmanned();
            controlTower.RemoveAllRockets();
        }

        RemoveSkyObjects();
        RemoveRocketsFromSky();
        RemoveFighterPlanes();
        RemoveSpacemen();

        if (spaceshipController != null)
        {
            spaceshipController.DestroyObject();
        }
    }

    void RemoveSpacemen()
    {
        foreach (SpacemanAI spaceman in spacemanAis)
        {
            // Destroyed Unity objects compare equal to null, so entries already gone are skipped.
            if (spaceman != null)
            {
                Destroy(spaceman.gameObject);
            }
        }
        spacemanAis.Clear();
    }

    /// <summary>
    /// Hands back the pooled sounds that it borrowed, as SkyObject.Remove does, so that the pool
    /// keeps them when it goes.
    /// </summary>
    void DestroySkyObject(SkyObject skyObject)
    {
        foreach (AudioSource source in skyObject.GetComponentsInChildren<AudioSource>())
        {
            source.Stop();
            SoundManager.instance.SetAudioSourceParent(source);
        }
        Destroy(skyObject.gameObject);
    }

    void RemoveSkyObjects()
    {
        foreach (SkyObject so in skyObjects)
        {
            if (so != null)
            {
                DestroySkyObject(so);
            }
        }
        skyObjects.Clear();
    }

    void RemoveFighterPlanes()
    {
        foreach (SkyObject fp in fighterPlanes)
        {
            if (fp != null)
            {
                DestroySkyObject(fp);
            }
        }
        fighterPlanes.Clear();
    }

    void RemoveRocketsFromSky()
    {
        foreach (SkyObject rfs in rocketsFromSky)
        {
            if (rfs != null)
            {
                DestroySkyObject(rfs);
            }
        }
        rocketsFromSky.Clear();
    }

    List<Coroutine> coroutines_spawningSpacemamTypes = new List<Coroutine>();
    /// <summary>
    /// For each spaceman type, starts that type's periodic spawner, then spawns its initial amount
    /// 0.25 s apart. With two types having initial amounts 3 and 2, the five spawns take 1.25 s,
    /// and the second type's periodic spawner starts after 0.75 s.
    /// </summary>
    IEnumerator BeginSpawningSpacemen()
    {
        coroutines_spawningSpacemamTypes.Clear();
        for (int i = 0; i < stageData.spacemanAttributes.Count; i++)
        {
            coroutines_spawningSpacemamTypes.Add(StartCoroutine(SpawnSpacemanTypeCo(stageData.spacemanAttributes[i])));
            for (int j = 0; j < stageData.spacemanAttributes[i].initialSpawnAmount; j++)
            {
                SpawnSpaceman(stageData.spacemanAttributes[i]);
                yield return new WaitForSeconds(0.25f);
            }
        }
    }

    /// <summary>
    /// Never ends on its own. It runs until stopped through its handle in
    /// coroutines_spawningSpacemamTypes.
    /// </summary>
    IEnumerator SpawnSpacemanTypeCo(SpacemanStageAttributes attribute)
    {
        while (true)
        {
            yield return new WaitForSeconds(attribute.spawnInterval);
            SpawnSpaceman(attribute);
        }
    }

    /// <summary>
    /// levelTimer holds the truncated whole seconds left, so a time of 60 shows 59 after the first
    /// step. The loop ends once floatTimer drops below 1, or as soon as something else sets
    /// levelTimer to 0.
    /// </summary>
    IEnumerator BeginLevelTimerCo()
    {
        levelTimer = stageData.levelTime;

        float floatTimer = stageData.levelTime;

        while (levelTimer > 0)
        {
            floatTimer -= Time.deltaTime;
            levelTimer = (int)floatTimer;
            yield return new WaitForFixedUpdate();
        }

        LevelTimerRanOut();
    }

    public void CheckShowAd()
    {
        if (adCount % 3 == 0)
        {
            if (UnityEngine.Advertisements.Advertisement.isReady())
            {
                UnityEngine.Advertisements.Advertisement.Show();
            }
        }
        adCount += 1;
    }

    void LevelTimerRanOut()
    {
        foreach (Coroutine c in coroutines_spawningSpacemamTypes)
        {
            StopCoroutine(c);
        }
        coroutines_spawningSpacemamTypes.Clear();

        StopCoroutine("BeginLevelTimerCo");
        StopCoroutine("BeginSpawningSkyObjectsCo");
        StopCoroutine("BeginSpawningRocketsCo");
        StopCoroutine("BeginSpawningFighterPlanesCo");
        StopCoroutine("BeginSpawningSpacemen");
        hasLevelStarted = false;

        RemoveLevelObjects();

        UI.instance.HidePanel<GamePanel>();
        UI.instance.ShowPanel<StageEndedPanel>(x => x.UpdateScreen(spaceshipController.IsAlive(), currentLevel, currentStage, stageObjectivesProgress));
    }

    IEnumerator BeginSpawningSkyObjectsCo()
    {
        // If either spawn time is 0 or less, the coroutine ends at once and no sky objects spawn.
        // A maxSpawnAmount of 0 means no cap on how many spawn.
        if (stageData.LevelSkyObjectAttributes.minSpawnTime > 0 && stageData.LevelSkyObjectAttributes.maxSpawnTime > 0)
        {
            while (true)
            {
                yield return new WaitForSeconds(UnityEngine.Random.Range(stageData.LevelSkyObjectAttributes.minSpawnTime, stageData.LevelSkyObjectAttributes.maxSpawnTime));

                if (stageData.LevelSkyObjectAttributes.maxSpawnAmount == 0 || skyObjects.Count < stageData.LevelSkyObjectAttributes.maxSpawnAmount)
                {
                    SpawnSkyObject();
                }
            }
        }
    }

    void SpawnSkyObject()
    {
        // Takes the world point under screen pixel (0,0) for its height and adds 40. x is the
        // ship's x plus a whole-number offset from -70 to 69, and z matches the ship.
        Vector3 spawnPos = Camera.main.ScreenToWorldPoint(new Vector3(0, 0, 0));
        spawnPos.x = spaceshipController.transform.position.x + UnityEngine.Random.Range(-70, 70);
        spawnPos.y += skyObjectDistanceFromEdge;
        spawnPos.z = spaceshipController.transform.position.z;

        // The integer Random.Range(0, 2) picks element 0 or 1 of Prefabs.SkyObjects.
        GameObject skyObjectToSpawn = Instantiate(Prefabs.SkyObjects[UnityEngine.Random.Range(0, 2)], spawnPos, Quaternion.identity);
        SkyObject so = skyObjectToSpawn.GetComponent<SkyObject>();

        Vector3 spaceshipPosVariance = Vector3.right * UnityEngine.Random.Range(0f, 5f);
        // Aims at the ship's position plus up to 5 units to the right, so objects don't all
        // converge on one point.
        Vector3 targetDir = ((spaceshipController.transform.position + spaceshipPosVariance) - skyObjectToSpawn.transform.position).normalized;
        float angularSpeed = UnityEngine.Random.Range(stageData.LevelSkyObjectAttributes.minSpeed, stageData.LevelSkyObjectAttributes.maxSpeed);
        // Damage scales with speed. At speed 2, damage is 90.
        float damage = 45 * angularSpeed;

        so.Spawn(damage, angularSpeed, targetDir);

        skyObjects.Add(so);
    }

    IEnumerator BeginSpawningRocketsCo()
    {
        if (stageData.levelRocketAttributes.minSpawnTime > 0 && stageData.levelRocketAttributes.maxSpawnTime > 0)
        {
            while (true)
            {
                yield return new WaitForSeconds(UnityEngine.Random.Range(stageData.levelRocketAttributes.minSpawnTime, stageData.levelRocketAttributes.maxSpawnTime));

                if (stageData.levelRocketAttributes.maxSpawnAmount == 0 || rocketsFromSky.Count < stageData.levelRocketAttributes.maxSpawnAmount)
                {
                    SpawnRocketFromSky();
                }
            }
        }
    }

    void SpawnRocketFromSky()
    {
        // When right is true, the rocket starts 40 units to the -x side of the world point under
        // screen pixel (0,0) and travels toward +x. Otherwise it starts 40 units to the +x side of
        // the point under pixel (1,0) and travels toward -x.
        bool right = UnityEngine.Random.value < 0.5f;

        Vector3 spawnPos = right ? Camera.main.ScreenToWorldPoint(new Vector3(0, 0, 0)) - Vector3.right * skyObjectDistanceFromEdge
                :
                                   Camera.main.ScreenToWorldPoint(new Vector3(1, 0, 0)) + Vector3.right * skyObjectDistanceFromEdge;

        spawnPos.y = spaceshipController.transform.position.y;
        spawnPos.z = spaceshipController.transform.position.z;

        GameObject obj = Instantiate(Prefabs.RocketFromSky, spawnPos, Quaternion.identity);
        SkyObject so = obj.GetComponent<SkyObject>();

        // LookAt only orients the model. The travel direction is the separate targetDir passed to
        // Spawn.
        obj.transform.LookAt(spaceshipController.transform.position);

        Vector3 targetDir = right ? Vector3.right : Vector3.left;
        
        float angularSpeed = UnityEngine.Random.Range(stageData.levelRocketAttributes.minSpeed, stageData.levelRocketAttributes.maxSpeed);
        // Damage is baseDamage times the rolled speed. A baseDamage of 10 at speed 3 gives 30.
        float damage = stageData.levelRocketAttributes.baseDamage * angularSpeed;

        so.Spawn(damage, angularSpeed, targetDir);

        rocketsFromSky.Add(so);
    }

    IEnumerator BeginSpawningFighterPlanesCo()
    {
        if (stageData.fighterPlaneAttributes.minSpawnTime > 0 && stageData.fighterPlaneAttributes.maxSpawnTime > 0)
        {
            while (true)
            {
                yield return new WaitForSeconds(UnityEngine.Random.Range(stageData.fighterPlaneAttributes.minSpawnTime, stageData.fighterPlaneAttributes.maxSpawnTime));

                if (stageData.fighterPlaneAttributes.maxSpawnAmount == 0 || fighterPlanes.Count < stageData.fighterPlaneAttributes.maxSpawnAmount)
                {
                    SpawnFighterPlane();
                }
            }
        }
    }

    void SpawnFighterPlane()
    {
        bool right = UnityEngine.Random.value < 0.5f;

        Vector3 spawnPos = right ? Camera.main.ScreenToWorldPoint(new Vector3(0, 0, 0)) - Vector3.right * skyObjectDistanceFromEdge
                :
                                   Camera.main.ScreenToWorldPoint(new Vector3(1, 0, 0)) + Vector3.right * skyObjectDistanceFromEdge;

        spawnPos.y = spaceshipController.transform.position.y;
        spawnPos.z = spaceshipController.transform.position.z;
        
        GameObject obj = Prefabs.FighterPlane1;
        // Uses two separate random draws. Plane2 comes up about 33% of the time, Plane3 about 0.67
        // × 0.66 ≈ 44%, and Plane1 the remaining ≈ 23%. Any type other than FighterPlane always
        // spawns a satellite.
        if (stageData.fighterPlaneAttributes.type == FighterPlaneType.FighterPlane)
        {
            if (UnityEngine.Random.value < 0.33f)
            {
                obj = Prefabs.FighterPlane2;
            }
            else if (UnityEngine.Random.value < 0.66f)
            {
                obj = Prefabs.FighterPlane3;
            }
        }
        else
        {
            obj = Prefabs.Satellite;
        }

        GameObject objToSpawn = Instantiate(obj, spawnPos, Quaternion.identity);
        SkyObject so = objToSpawn.GetComponent<SkyObject>();

        // The integer Random.Range(-5, 5) shifts the spawn height by a whole number from -5 to 4.
        objToSpawn.transform.position += Vector3.up * UnityEngine.Random.Range(-5, 5);
        objToSpawn.transform.LookAt(spaceshipController.transform.position);
        
        Vector3 targetDir = right ? Vector3.right : Vector3.left;
        float angularSpeed = UnityEngine.Random.Range(stageData.fighterPlaneAttributes.minSpeed, stageData.fighterPlaneAttributes.maxSpeed);
        float damage = stageData.fighterPlaneAttributes.collisionDamage * angularSpeed;

        so.SpawnFighterPlane(damage, stageData.fighterPlaneAttributes.bulletDamage, angularSpeed, targetDir, stageData.fighterPlaneAttributes.bulletSpeed, stageData.fighterPlaneAttributes.attackSpeed, stageData.fighterPlaneAttributes.attackRange);
        fighterPlanes.Add(so);
    }

    private void SpawnSpaceship()
    {
        // The ship starts at height 40 and at the stage's x, keeping the prefab's own z. The
        // camera is then placed 5 units to its left.
        GameObject spaceship = Instantiate(Prefabs.Spaceship, new Vector3(stageData.shipXPosition, 40f, Prefabs.Spaceship.transform.position.z), Quaternion.identity);

        spaceshipController = spaceship.GetComponent<SpaceshipController>();
        cameraController = Camera.main.GetComponent<CameraController>();
        cameraController.transform.position = new Vector3(stageData.shipXPosition - 5, cameraController.transform.position.y, cameraController.transform.position.z);
    }

    /// <summary>
    /// Spawns only while both the stage-wide spaceman limit and this type's own limit are below
    /// their caps. Otherwise the request is dropped, not queued.
    /// </summary>
    private void SpawnSpaceman(SpacemanStageAttributes spacemanAttribute)
    {
        if (spacemanAis.Count < stageData.maximumSpacemenAllowed && GetSpacemanAisWithAttribute(spacemanAttribute) < spacemanAttribute.maximumAllowed)
        {
            UseRandomUnusedBunker(spacemanAttribute);
        }
    }

    /// <summary>
    /// The random pick is replaced by whichever bunker has the smallest timeOfLastSpawn, taking the
    /// first one on ties. With times 5, 2, 2, the second bunker is used. The random choice survives
    /// only if every time is at least 999999999. Needs at least one registered bunker.
    /// </summary>
    private void UseRandomUnusedBunker(SpacemanStageAttributes spacemanAttribute)
    {
        float leastTimeOfLastSpawn = 999999999;
        BunkerSpawner bunkerToSpawn = bunkerSpawners[UnityEngine.Random.Range(0, bunkerSpawners.Count)];
        foreach (BunkerSpawner bunkerSpawner in bunkerSpawners)
        {
            if (bunkerSpawner.timeOfLastSpawn < leastTimeOfLastSpawn)
            {
                leastTimeOfLastSpawn = bunkerSpawner.timeOfLastSpawn;
                bunkerToSpawn = bunkerSpawner;
            }
        }

        bunkerToSpawn.SpawnSpaceman(spacemanAttribute);
    }
}
