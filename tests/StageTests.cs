/*
 * Drives whole stages through the GameTest script commands (click, wait, press, hold, touch, drag
 * and tilt) and reads the results off the HUD, the saucer and GameController. It covers the panel
 * sequence into a stage, flying within bounds, beaming figures and misc objects, the power-ups,
 * the beam's energy and the object pool. Two tests call StageObjectivesProgress and GamePanel
 * directly, using progress built by Progress and fed by Capture, with no stage played. Unlock
 * writes the prefs file and restarts before a test plays a later stage. The static helpers at the
 * end look up HUD elements by name on every read, so they follow whatever stage is loaded.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Goal = StageObjectiveType;

/// <summary>Playing a stage, flying and beaming, power-ups, and the rules under them.</summary>
public class StageTests : GameTest
{
    [Fact]
    public void PlayStage_PanelsInOrderAndTheSaucerHoversIn()
    {
        // The loading panel animates: after a second, its slider has moved right of -300 and the
        // spinner image has turned.
        Run("click B_START", "click Stage1");
        Assert.True(Shown<LoadingPanel>());
        Transform spinner = Element<Transform>(UI.instance.GetPanel<LoadingPanel>(), "I_VINAL");
        Quaternion spin = spinner.rotation;
        Run("wait 1");
        Assert.True(Element<Transform>(UI.instance.GetPanel<LoadingPanel>(), "I_SLIDER").localPosition.x > -300f);
        Assert.NotEqual(spin, spinner.rotation);

        // The first time, the loaded stage waits frozen for the controls choice.
        Run("wait 4");
        Assert.Equal("Level0Stage0", Application.loadedLevelName);
        Assert.False(Shown<LoadingPanel>());
        Assert.True(Shown<ChooseControlsPanel>());
        // With the time scale at 0, the stage stays still until a control scheme is picked.
        Assert.Equal(0f, Time.timeScale);

        Run("click B_TILT");
        Text countdown = Element<Text>(UI.instance.GetPanel<CollectObjectivesPanel>(), "T_TIMER");
        Assert.True(Shown<CollectObjectivesPanel>());
        // Stage 1 asks for 3 spacemen on the first row, and the fourth objective row is hidden.
        Assert.Equal("Capture 3", ObjectiveRow(0).text);
        Assert.False(ObjectiveRow(3).transform.parent.gameObject.activeSelf);
        // The countdown starts at 5 and reads 1 after 4.5 s, and one more second ends it.
        Assert.Equal("Descending in 5...", countdown.text);
        Run("wait 4.5");
        Assert.Equal("Descending in 1...", countdown.text);

        Run("wait 1");
        Assert.False(Shown<CollectObjectivesPanel>());
        Assert.True(Shown<GamePanel>());
        Assert.Equal(new[] { "LEVEL 1", "STAGE 1", "60", "3" }, new[] { HudText("T_LEVEL_LEVEL"), HudText("T_LEVEL_STAGE"), HudText("T_LEVEL_TIMER"), CounterText(1) });
        // Stage 1 uses only the spaceman row, so the second objective row is hidden.
        Assert.False(Hud("G_OBJECTIVE_2").activeSelf);

        // The saucer hovers in; the timer runs and the tilt hint shows until the first touch.
        Run("wait 2");
        // Two seconds later the saucer has settled at (0, 12, 0), the grey theme is playing and
        // the 60 s timer reads 57 to 59.
        Assert.Equal(new Vector3(0f, 12f, 0f), Ship.transform.position);
        Assert.Contains(SoundManager.instance.GetComponents<AudioSource>(), s => s.clip == Sounds.ABDUCTOR_grey_theme && s.isPlaying);
        Assert.InRange(int.Parse(HudText("T_LEVEL_TIMER")), 57, 59);
        Assert.NotEmpty(Game.GetSpacemanAis());
        Assert.True(Hud("I_TILT_CONTROLS").activeSelf);
        // Any touch hides the tilt hint.
        Run("touch 900 300");
        Assert.False(Hud("I_TILT_CONTROLS").activeSelf);

        // Stage 1's hazard spawn times are 0: nothing comes from the sky.
        Run("wait 20");
        Assert.Empty(Object.FindObjectsOfType<SkyObject>());
    }

    [Fact]
    public void FlyAndBeam_WithinBoundsCapturingFiguresAndMisc()
    {
        // Unlock(2) opens stage index 2, which is played as Stage3.
        Unlock(2);
        PlayStage("Stage3");
        // Five seconds of beam under the start position take one spaceman, leaving 2 to the
        // one-star target of 3.
        Run("press Space", "wait 5");
        Assert.Equal("2", CounterText(1));
        Run("press Space");

        // A misc object let go falls back and can be beamed again; captured, it fills a slot.
        FlyTo(-15f);
        MiscObjectController crate = Misc("Crate");
        Run("press Space", "wait 1");
        // After a second of beam the crate is above 2, and once the beam is switched off it is
        // back at 0.5 two seconds later.
        Assert.True(crate.transform.position.y > 2f);
        Run("press Space", "wait 2");
        Assert.Equal(0.5f, crate.transform.position.y);
        // Beamed for three seconds, the crate is taken: the first misc slot shows the collected
        // icon and the second still shows the empty one.
        Run("press Space", "wait 3", "press Space");
        Assert.Null(Misc("Crate"));
        Assert.Equal(new[] { "MiscObjectCollectedIcon", "MiscObjectIcon" }, new[] { Slot(0), Slot(1) });

        // Holding long enough reaches the bounds: x stops at -70 and 70, and y stops at 5 and 60.
        Run("hold D 7");
        Assert.Equal(70f, Ship.transform.position.x);
        Run("hold A 12");
        Assert.Equal(-70f, Ship.transform.position.x);
        Run("hold W 4");
        Assert.Equal(60f, Ship.transform.position.y);
        Run("hold S 6");
        Assert.Equal(5f, Ship.transform.position.y);
        // Tilt input alone moves the saucer off both bounds it was resting on.
        Run("tilt 0.5 -0.2", "wait 1", "tilt 0 -0.5");
        Assert.True(Ship.transform.position.x > -60f && Ship.transform.position.y > 10f);

        // Three stars on every starred objective end the stage at once (a power-up counts for none).
        foreach (Goal type in Enumerable.Repeat(Goal.Spaceman, 5).Append(Goal.None))
        {
            // Six spacemen captured so far leave 1 to the third star at 7. The capture of type
            // None changes nothing, and the seventh spaceman sets the timer to 0.
            Game.DestroyBeamableObject(new Figure(type));
        }
        Assert.Equal("1", CounterText(1));
        Assert.NotEqual("0", HudText("T_LEVEL_TIMER"));
        Game.DestroyBeamableObject(new Figure(Goal.Spaceman));
        Assert.Equal("0", HudText("T_LEVEL_TIMER"));
        Run("wait 0.1");
        // The end panel shows only after a short wait.
        Assert.True(Shown<StageEndedPanel>());
    }

    [Fact]
    public void ThumbControls_LeftDrivesTheStickRightTogglesTheBeam()
    {
        // The second argument picks thumb controls on the controls choice.
        PlayStage("Stage1", "B_THUMB");
        Assert.True(Hud("I_THUMB_CONTROLS").activeSelf);
        // A drag from (200, 200) to (300, 200) steers the saucer right and hides the hint. Each
        // touch at (1000, 300) toggles the beam.
        Run("drag 200 200 300 200 1");
        Assert.False(Hud("I_THUMB_CONTROLS").activeSelf);
        Assert.True(Ship.transform.position.x > 8f);
        Assert.False(BeamOn);
        Run("touch 1000 300");
        Assert.True(BeamOn);
        Run("touch 1000 300");
        Assert.False(BeamOn);
    }

    [Fact]
    public void Powerups_EachGivesItsEffect()
    {
        PlayStage("Stage1");
        // A 30-point hit empties the shield and halves the health bar.
        HitShip(30f);
        Assert.Equal(new[] { 0f, 0.5f }, new[] { HudFill("I_SHIELD"), HudFill("I_HEALTH") });

        // Health, at x 15: 10 back.
        FlyTo(15f);
        Run("press Space", "wait 2.5", "press Space");
        Assert.Equal(1f, HudFill("I_HEALTH"));

        // Beam, at x -35: for 10 s, lifts twice as fast (the barrel in 1.2 s; later the crate not).
        FlyTo(-35f);
        Run("press Space", "wait 2", "press Space");
        FlyTo(-40f);
        // With the doubled beam the barrel is gone within 1.2 s. After the next eight seconds the
        // effect has run out: the crate still stands after 1.5 s and is gone only after 3 s.
        Run("press Space", "wait 1.2");
        Assert.Null(Misc("Barrel"));
        Run("press Space", "wait 8");
        FlyTo(-15f);
        Run("press Space", "wait 1.5");
        Assert.NotNull(Misc("Crate"));
        Run("wait 1.5", "press Space");
        Assert.Null(Misc("Crate"));

        // Shield, at x 40: no damage for 10 s.
        FlyTo(40f);
        Run("press Space", "wait 2.5", "press Space");
        Assert.True(Ship.transform.Search("InvulnerableShieldCollider").gameObject.activeSelf);
        HitShip(5f);
        // While the shield collider is active, a 5-point hit leaves health full; once it is off,
        // the same hit takes a quarter.
        Assert.Equal(1f, HudFill("I_HEALTH"));
        Run("wait 10");
        Assert.False(Ship.transform.Search("InvulnerableShieldCollider").gameObject.activeSelf);
        HitShip(5f);
        Assert.Equal(0.75f, HudFill("I_HEALTH"));
    }

    [Fact]
    public void SecondStage_AfterTheFirstEndsRunsClean()
    {
        // Stage index 3 is unlocked, which is played as Stage4.
        Unlock(3);
        PlayStage("Stage1");
        // Touches switch the beam on and off, and five seconds of beam take one spaceman.
        Run("touch 900 300", "wait 5", "touch 900 300");
        Assert.Equal("2", CounterText(1));
        Run("wait 60");
        Assert.True(Shown<StageEndedPanel>());
        Run("click B_BACK_TO_LEVELS", "click Stage4", "wait 5");

        // No controls choice the second time; stage 4 wants 2 spacemen and 3 scientists.
        Assert.True(Shown<CollectObjectivesPanel>());
        Assert.Equal(new[] { "Capture 2", "Capture 3" }, new[] { ObjectiveRow(0).text, ObjectiveRow(2).text });
        Run("wait 5");
        Assert.Equal(new[] { "STAGE 4", "70", "2", "3" }, new[] { HudText("T_LEVEL_STAGE"), HudText("T_LEVEL_TIMER"), CounterText(1), CounterText(2) });
        // Neither row has a yellow star at the start.
        Assert.Equal(0, YellowStars(1) + YellowStars(2));
        Run("wait 2");
        Assert.False(Hud("I_TILT_CONTROLS").activeSelf);

        // Only this stage's objects are listed, and its asteroids come.
        Assert.Equal(new[] { 5, 3, 0 }, new[] { Game.GetMiscObjects().Count, Game.GetPowerups().Count, Game.GetSpacemanAis().Count(s => s == null) });
        Run("wait 13");
        Assert.NotEmpty(Object.FindObjectsOfType<SkyObject>());
        FlyTo(10f);
        // Beaming at x 10 for 2.5 s removes one of the five misc objects.
        Run("press Space", "wait 2.5");
        Assert.Equal(4, Game.GetMiscObjects().Count);
    }

    [Fact]
    public void Beam_DrainsLocksWhenEmptyUnlocksAfterCooldown()
    {
        PlayStage("Stage1");
        FlyTo(-60f);
        // The readings fit a drain of about 0.125 per second while on and a refill of about 0.25
        // per second while off. The bar goes from 1 to about 0.75 after 2 s on, then to about
        // 0.875 half a second after switching off.
        Run("press Space", "wait 2");
        Assert.True(BeamOn);
        Assert.InRange(HudFill("I_BEAM_COOLDOWN"), 0.7f, 0.8f);
        Run("press Space", "wait 0.5");
        Assert.InRange(HudFill("I_BEAM_COOLDOWN"), 0.825f, 0.925f);

        // Empty: off, and neither Space nor refill until the 4 s cooldown has passed.
        Run("wait 1", "press Space", "wait 8.1");
        Assert.False(BeamOn);
        Run("press Space", "wait 2");
        Assert.False(BeamOn);
        Assert.Equal(0f, HudFill("I_BEAM_COOLDOWN"));
        // At 4.5 s after emptying, half a second of refill shows as about 0.125, and Space works
        // again.
        Run("wait 2.5");
        Assert.InRange(HudFill("I_BEAM_COOLDOWN"), 0.05f, 0.2f);
        Run("press Space");
        Assert.True(BeamOn);
    }

    [Fact]
    public void StageObjectivesProgress_StarLevelAndCompletion()
    {
        // Seven spacemen, one scientist and five None captures: the scientist row is below 2 and
        // no misc object is in, so there is neither completion nor any star.
        StageObjectivesProgress progress = Progress();
        Capture(progress, Goal.Spaceman, 7);
        Capture(progress, Goal.Scientist, 1);
        Capture(progress, Goal.None, 5);
        Assert.False(progress.HasCompletedObjectives());
        Assert.Equal(0, progress.GetStarLevelBasedOnObjectives());

        Capture(progress, Goal.Scientist, 1);
        Assert.False(progress.HasCompletedObjectives());
        // Two misc objects complete the objectives with one star, since the scientist row sits at
        // its one-star target of 2.
        Capture(progress, Goal.MiscObject, 2);
        Assert.True(progress.HasCompletedObjectives());
        Assert.Equal(1, progress.GetStarLevelBasedOnObjectives());

        // With misc staying at 2, the star level rises with the scientist row alone: 4 gives 2 and
        // 6 gives 3. The readings fit the lowest star count over the spaceman and scientist rows,
        // with misc needed only for completion.
        Capture(progress, Goal.Scientist, 2);
        Assert.Equal(2, progress.GetStarLevelBasedOnObjectives());
        Assert.False(progress.HasCompletedObjectivesWithAllStars());
        Capture(progress, Goal.Scientist, 2);
        Assert.Equal(3, progress.GetStarLevelBasedOnObjectives());
        Assert.True(progress.HasCompletedObjectivesWithAllStars());
    }

    [Fact]
    public void GamePanel_CountersAndStarsAcrossThresholds()
    {
        GamePanel panel = UI.instance.GetPanel<GamePanel>();
        // With the engineer row included, three counters show 3, 2 and 1 left to their first
        // stars.
        StageObjectivesProgress progress = Progress(true);
        panel.RemoveStageObjectives();
        panel.UpdateStageObjectives(progress);
        Assert.Equal(new[] { "3", "2", "1" }, new[] { CounterText(1), CounterText(2), CounterText(3) });

        // Spaceman 3/5/7 and scientist 2/4/6, one each at a time: what is left for the next star.
        // Each step: counters, then yellow stars, of the spaceman, scientist and engineer rows.
        string[] steps = { "2 1 1 000", "1 2 1 010", "2 1 1 110", "1 2 1 120", "2 1 1 220", "1   1 230", "    1 330" };
        foreach (string step in steps)
        {
            Capture(progress, Goal.Spaceman, 1);
            Capture(progress, Goal.Scientist, 1);
            panel.UpdateStageObjectives(progress);
            Assert.Equal(step, string.Format("{0,1} {1,1} {2} {3}{4}{5}", CounterText(1), CounterText(2), CounterText(3), YellowStars(1), YellowStars(2), YellowStars(3)));
        }
        // As many misc slots as its one-star target.
        Assert.Equal(new[] { true, true, false, false, false }, Hud("G_OBJECTIVE_4").transform.Cast<Transform>().Select(s => s.gameObject.activeSelf));

        // Removing the objectives resets the stars and hides the rows.
        panel.RemoveStageObjectives();
        Assert.Equal(0, YellowStars(1));
        Assert.False(Hud("G_OBJECTIVE_1").activeSelf);
    }

    [Fact]
    public void ObjectPool_ReusesReturnedObjectsAndGrows()
    {
        Run("wait 1");
        PoolController pool = PoolController.instance;
        // An impact goes inactive within two seconds, and the next spawn hands the same object
        // back.
        GameObject first = pool.SpawnAALaserImpact(Vector3.one);
        Run("wait 2");
        Assert.False(first.activeSelf);
        Assert.Same(first, pool.SpawnAALaserImpact(Vector3.zero));

        // Twenty spawns while the first impact is active cannot reuse it, so the pool grows to 21
        // distinct objects. Once all are returned the first comes back again, and all 21 sit under
        // one parent.
        List<GameObject> more = Enumerable.Range(0, 20).Select(i => pool.SpawnAALaserImpact(Vector3.zero)).ToList();
        Assert.Equal(21, more.Append(first).Distinct().Count());
        Run("wait 2");
        Assert.Same(first, pool.SpawnAALaserImpact(Vector3.zero));
        Assert.Equal(21, first.transform.parent.childCount);
    }

    void Unlock(int stage)
    {
        // WriteAllText replaces the whole prefs file with this single tab-separated int entry, so
        // any other saved progress is gone. The restart then loads it.
        File.WriteAllText(prefsPath, "int\tLevel0Stage" + stage + "Unlocked\t1\n");
        Restart();
    }

    /// <summary>Flies the saucer with A and D until it is within a unit of x.</summary>
    void FlyTo(float x)
    {
        // At most six tries. Each holds A or D for the distance divided by 17 seconds, at least
        // 0.05 s, then waits 1.5 s. From x 0 to -15, the first hold is A for about 0.88 s.
        // InvariantCulture keeps a dot as the decimal mark in the command.
        for (int i = 0; i < 6 && Mathf.Abs(Ship.transform.position.x - x) > 1f; i++)
        {
            float dx = x - Ship.transform.position.x;
            Run("hold " + (dx > 0 ? "D " : "A ") + Mathf.Max(0.05f, Mathf.Abs(dx) / 17f).ToString(System.Globalization.CultureInfo.InvariantCulture), "wait 1.5");
        }
        Assert.InRange(Ship.transform.position.x, x - 1f, x + 1f);
    }

    /// <summary>A fighter plane's bullet from the pool, put where the saucer is.</summary>
    void HitShip(float damage)
    {
        // The short wait lets the bullet hit the saucer and deal its damage.
        PoolController.instance.SpawnBullet(Ship.transform.position, Quaternion.identity).GetComponent<Bullet>().Setup(damage, 0f);
        Run("wait 0.1");
    }

    static GameController Game => GameController.instance;
    static SpaceshipController Ship => Game.GetSpaceshipController();
    /// <summary>
    /// The beam counts as on while its particle object is active.
    /// </summary>
    static bool BeamOn => Ship.transform.Find("BeamParticles/UFO_Beam/Particles").gameObject.activeSelf;
    static MiscObjectController Misc(string name) => Game.GetMiscObjects().SingleOrDefault(m => m.name == "MiscObject_" + name);
    static GameObject Hud(string name) => Element<Transform>(UI.instance.GetPanel<GamePanel>(), name).gameObject;
    static string HudText(string name) => Hud(name).GetComponent<Text>().text;
    /// <summary>
    /// Rounded to three places so that exact checks such as 0.75 hold.
    /// </summary>
    static float HudFill(string name) => (float)System.Math.Round(Hud(name).GetComponent<Image>().fillAmount, 3);
    static string CounterText(int row) => Hud("G_OBJECTIVE_" + row).transform.Find("I_Icon/T_Text").GetComponent<Text>().text;
    /// <summary>
    /// A star counts only when its image colour is exactly yellow.
    /// </summary>
    static int YellowStars(int row) => new[] { 1, 2, 3 }.Count(i => Hud("G_OBJECTIVE_" + row).transform.Find("I_Star" + i).GetComponent<Image>().color == Color.yellow);
    static string Slot(int i) => Hud("G_OBJECTIVE_4").transform.GetChild(i).GetComponent<Image>().sprite.name;
    /// <summary>
    /// Objective rows are children named by their index under G_OBJECTIVES, each with a Text child.
    /// </summary>
    static Text ObjectiveRow(int row) => Element<Transform>(UI.instance.GetPanel<CollectObjectivesPanel>(), "G_OBJECTIVES").Find(row + "/Text").GetComponent<Text>();

    /// <summary>Spaceman 3/5/7, scientist 2/4/6, misc objects 2/4/6 (and engineer 1/3/5).</summary>
    static StageObjectivesProgress Progress(bool withEngineer = false)
    {
        StageObjectivesProgress progress = new StageObjectivesProgress();
        // Zip pairs each type with its one-star target, the two-star and three-star targets are 2
        // and 4 more, and Take leaves out the engineer unless it is asked for.
        progress.SetObjectives(new[] { Goal.Spaceman, Goal.Scientist, Goal.MiscObject, Goal.Engineer }
            .Zip(new[] { 3, 2, 2, 1 }, (type, one) => new StageObjectives { objectiveType = type, oneStar = one, twoStars = one + 2, threeStars = one + 4 })
            .Take(withEngineer ? 4 : 3).ToList());
        return progress;
    }

    static void Capture(StageObjectivesProgress progress, Goal type, int count)
    {
        for (int i = 0; i < count; i++) progress.UpdateProgress(new Figure(type));
    }

    /// <summary>A captured figure of one objective type, as the beam hands it to the game.</summary>
    sealed class Figure : BeamableObject
    {
        public Figure(Goal type) { ObjectiveType = type; }
        public bool IsGettingBeamed { get; set; }
        public Transform MyTransform => null;
        public float Weight => 1f;
        public StageObjectiveType ObjectiveType { get; set; }
        public Coroutine Coroutine_GettingBeamed { get; set; }
        public bool IsInteractable() => true;
        public void GettingBeamed() { }
        public void StoppedGettingBeamed() { }
        public void DestroyObject() { }
    }
}
