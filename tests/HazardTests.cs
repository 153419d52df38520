/*
 * Drives the game through GameHost commands and checks the sky hazards, how damage splits between
 * the saucer's shield and health, the figures' state changes and the stage props: the gun, the
 * control tower, bunker doors and machine sounds. Each fact first plays a stage, either the
 * default one through PlayStage or, through PlayLevel, a later stage that is unlocked in
 * PlayerPrefs before a restart. Game time moves only through typed "wait" and "hold" commands, so
 * the loops here poll state in 0.05 s steps, with RunUntil or by hand when several flags must be
 * collected. Hit, FlyOver and Alert set damage, the saucer's position and the alert chances
 * directly instead of waiting for play to produce them.
 */
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>Hazards, the figures' behaviour and the stage props.</summary>
public class HazardTests : GameTest
{
    [Fact]
    public void HitsTakeTheShieldThenHealthAndDeathLosesTheStage()
    {
        // Level 2 stage 10: asteroids fall at the saucer and rockets from the sky fly at it.
        PlayLevel(1, 9);
        GamePanel panel = UI.instance.GetPanel<GamePanel>();
        Image shield = Element<Image>(panel, "I_SHIELD"), health = Element<Image>(panel, "I_HEALTH");
        bool shieldFirst = false, healthHit = false, shieldBack = false, asteroid = false, rocket = false;
        // Samples every 0.05 s for up to 90 s of game time, or until the end panel shows; each
        // flag latches with |=, so a state seen at any sample stays recorded.
        for (float t = 0f; t < 90f && !Shown<StageEndedPanel>(); t += 0.05f)
        {
            // This needs the shield dented while health is still full, meaning a hit reached the
            // shield before any reached health.
            shieldFirst |= shield.fillAmount < 1f && health.fillAmount == 1f;
            // healthHit is read here before this step updates it, so only a shield above zero in a
            // step after the first health loss counts as the shield coming back.
            shieldBack |= healthHit && shield.fillAmount > 0f;
            healthHit |= health.fillAmount < 1f;
            // isRocketFromSky tells the two hazard kinds apart; both kinds must be alive at one
            // sample or another.
            asteroid |= FindAll<SkyObject>().Any(s => !s.isRocketFromSky);
            rocket |= FindAll<SkyObject>().Any(s => s.isRocketFromSky);
            Run("wait 0.05");
        }
        Assert.True(asteroid && rocket);
        // Order of the damage: shield first, then health, and after health first dropped the
        // shield never rose above zero again.
        Assert.True(shieldFirst && healthHit && !shieldBack);
        Assert.True(Shown<StageEndedPanel>());
        // Death must empty the health bar, hide the game panel and put the failed title on the end
        // panel's I_STATUS image.
        Assert.Equal(0f, health.fillAmount);
        Assert.False(Shown<GamePanel>());
        Assert.Equal(Textures.LevelFailedTitle, Element<Image>(UI.instance.GetPanel<StageEndedPanel>(), "I_STATUS").sprite);
    }

    [Fact]
    public void FightersManTheGunAndTheTowerWhichFireAtTheSaucer()
    {
        // Level and stage are 0-based here, so this is the Stage3 button of the first level; the
        // Single calls below throw unless it has exactly one gun and one tower.
        PlayLevel(0, 2);
        SpaceshipController ship = GameController.instance.GetSpaceshipController();
        AALaser gun = FindAll<AALaser>().Single();
        RocketControlTower tower = FindAll<RocketControlTower>().Single();
        // The barrel is found by its path under the gun, and its forward axis is compared below
        // with the direction to the saucer: a dot product above 0.995 means within about 6 degrees
        // of it.
        Transform barrel = gun.transform.Find("SpaceGunStand/SpaceGunStand/SpaceGun");
        // Forcing two figures into Fighting makes them take posts; the wait allows up to 30 s for
        // a SpacemanAI to become a child of the gun and one of the tower.
        GameController.instance.GetSpacemanAis()[0].state = SpacemanState.Fighting;
        GameController.instance.GetSpacemanAis()[1].state = SpacemanState.Fighting;
        Assert.True(RunUntil(() => gun.GetComponentInChildren<SpacemanAI>() != null && tower.GetComponentInChildren<SpacemanAI>() != null, 30));

        // The gun turns to the saucer and fires once it points at it.
        Assert.True(RunUntil(() => Vector3.Dot(barrel.forward, (ship.transform.position - barrel.position).normalized) > 0.995f
            && FindAll<Bullet>().Any(b => Vector3.Distance(b.transform.position, barrel.position) < 2.5f), 5));
        Image shield = Element<Image>(UI.instance.GetPanel<GamePanel>(), "I_SHIELD");
        // A bullet near the barrel is not enough on its own: a hit must also dent the shield
        // within 5 s.
        Assert.True(RunUntil(() => shield.fillAmount < 1f, 5));

        // Out of the gun's range, the tower's rockets still come at the saucer from both sides.
        Run("hold D 4");
        bool fromLeft = false, fromRight = false;
        // Holding D for 4 s carries the saucer away first. A rocket counts as coming from the left
        // when it heads along +x and is left of the saucer, and from the right when it heads along
        // -x and is right of it; |forward.x| above 0.9 is within about 26 degrees of the x axis.
        for (float t = 0f; t < 30f && !(fromLeft && fromRight); t += 0.05f)
        {
            fromLeft |= FindAll<Rocket>().Any(r => r.transform.forward.x > 0.9f && r.transform.position.x < ship.transform.position.x);
            fromRight |= FindAll<Rocket>().Any(r => r.transform.forward.x < -0.9f && r.transform.position.x > ship.transform.position.x);
            Run("wait 0.05");
        }
        Assert.True(fromLeft && fromRight);

        // Rockets in flight when the stage is left hand back their jet sounds at once, and their
        // timeouts don't go off later on the level select.
        int lent = FindAll<Rocket>().Sum(r => r.GetComponentsInChildren<AudioSource>().Length);
        // lent counts the sources now parented under rockets and kept those the SoundManager
        // holds, inactive ones included.
        int kept = SoundManager.instance.GetComponentsInChildren<AudioSource>(true).Length;
        Run("click B_PAUSE", "click B_EXIT");
        Assert.True(lent > 0);
        // Straight after pause and exit, with no wait, every lent source must be back under the
        // SoundManager, so the total is exactly kept + lent.
        Assert.Equal(kept + lent, SoundManager.instance.GetComponentsInChildren<AudioSource>(true).Length);
        // Pooled explosions sit under a parent named after the prefab plus "Parent"; none may turn
        // active in the 11 s after leaving, which would happen if a rocket's timeout still went
        // off on the level select.
        Transform explosions = PoolController.instance.transform.Find(Prefabs.RocketExplosion.name + "Parent");
        Assert.False(RunUntil(() => explosions.Cast<Transform>().Any(e => e.gameObject.activeSelf), 11));
    }

    [Fact]
    public void ShipDamageSplitsBetweenShieldAndHealthAndABrokenShieldStaysDown()
    {
        PlayStage();
        SpaceshipController ship = GameController.instance.GetSpaceshipController();
        Image health = Element<Image>(UI.instance.GetPanel<GamePanel>(), "I_HEALTH");
        Vector3 camera = Camera.main.transform.position;

        // A 5-point hit leaves the shield at 15, so it starts at 20 here, and health stays full.
        Hit(ship, 5f);
        Assert.Equal(15f, ship.shield, 3);
        Run("wait 0.02");
        // 0.02 s after the hit the main camera has moved away from where it was.
        Assert.NotEqual(camera, Camera.main.transform.position);
        Run("wait 2");
        // Over the next 2 s the shield regains about one point, to 16 within one decimal.
        Assert.Equal(16f, ship.shield, 1);
        Assert.Equal(1f, health.fillAmount);

        // The rest of a hit that breaks the shield goes to health; the shield no longer regenerates.
        float rest = ship.shield;
        // The hit is 4 points more than the shield holds: the shield drops to 0 and stays there
        // after 3 s, and health reads 0.8, so 4 points are a fifth of a maximum health of 20.
        Hit(ship, rest + 4f);
        Assert.Equal(0f, ship.shield);
        Run("wait 3");
        Assert.Equal(0f, ship.shield);
        Assert.Equal(0.8f, health.fillAmount, 3);

        // 6 more points: 10 of 20 left, a fill of 0.5, still alive.
        Hit(ship, 6f);
        Run("wait 0.1");
        Assert.Equal(0.5f, health.fillAmount, 3);
        Assert.True(ship.IsAlive());

        // The last 10 points take health to zero, and the end panel shows.
        Hit(ship, 10f);
        Run("wait 0.1");
        Assert.False(ship.IsAlive());
        Assert.True(Shown<StageEndedPanel>());
    }

    [Fact]
    public void AHitBeyondTheShieldAndHealthLosesTheStage()
    {
        PlayStage();
        SpaceshipController ship = GameController.instance.GetSpaceshipController();
        // One point more than the shield and the whole health together, so the overflow from the
        // shield alone must kill in a single hit.
        Hit(ship, ship.shield + ship.maxHealth + 1f);
        Run("wait 0.1");
        Assert.False(ship.IsAlive());
        Assert.True(Shown<StageEndedPanel>());
    }

    [Fact]
    public void PooledBulletsAreReusedAndReportToTheirNewOwner()
    {
        PlayStage();
        AALaser gun = FindAll<AALaser>().Single();
        Bullet fromGun = PoolController.instance.SpawnBullet(new Vector3(0f, 50f, 0f), Quaternion.identity).GetComponent<Bullet>();
        // A bullet set up for the gun and then removed by it must be back in the pool, inactive,
        // within 0.1 s.
        fromGun.Setup(gun, 2f);
        gun.RemoveBullet(fromGun);
        Run("wait 0.1");
        Assert.False(fromGun.gameObject.activeSelf);

        // A plane's bullet that a gun fired before goes back to the GameController, which stops moving it.
        Bullet fromPlane = PoolController.instance.SpawnBullet(new Vector3(0f, 50f, 0f), Quaternion.identity).GetComponent<Bullet>();
        // The pool hands back that same instance, so this Setup and registration must replace the
        // gun as its owner.
        Assert.Same(fromGun, fromPlane);
        fromPlane.Setup(2f, 25f);
        GameController.instance.AddFighterPlaneBullet(fromPlane);
        Run("wait 0.1");
        // Removed as a plane bullet, it must turn inactive and then keep its position for a
        // second, so nothing moves it any more.
        fromPlane.Remove();
        Run("wait 0.1");
        Assert.False(fromPlane.gameObject.activeSelf);
        Vector3 returned = fromPlane.transform.position;
        Run("wait 1");
        Assert.Equal(returned, fromPlane.transform.position);
    }

    [Fact]
    public void FiguresLeaveTheBunkerGetAlertedAndFallBackWhenDropped()
    {
        PlayStage();
        // Any of these three states counts as an alerted reaction in both halves below.
        SpacemanState[] reactions = { SpacemanState.Fleeing, SpacemanState.BeingDumb, SpacemanState.AlertingOthers };
        // First throws unless some figure is still coming out of a bunker at this moment.
        SpacemanAI figure = GameController.instance.GetSpacemanAis().First(f => f.state == SpacemanState.ExitingBunker);
        Assert.True(RunUntil(() => figure.state == SpacemanState.Patrolling || figure.state == SpacemanState.Idling, 10));

        // Beamed up, then dropped: it falls back to the ground, lands and goes on, alerted.
        Assert.True(RunUntil(() => figure.IsInteractable(), 5));
        FlyOver(figure.transform);
        Run("press Space", "wait 0.8");
        Assert.Equal(SpacemanState.BeingBeamed, figure.state);
        Run("press Space", "wait 0.1");
        Assert.Equal(SpacemanState.Falling, figure.state);
        Assert.True(figure.transform.position.y > 1f);
        Assert.True(RunUntil(() => figure.state != SpacemanState.Falling, 5));
        // It must land at exactly y = 0 and then take one of the alerted reactions.
        Assert.Equal(0f, figure.transform.position.y);
        Assert.Contains(figure.state, reactions);

        // The saucer comes down near a calm figure: it is alerted and flees, plays dumb or alerts others.
        Func<SpacemanAI> calm = () => GameController.instance.GetSpacemanAis().FirstOrDefault(f => f.IsInteractable() && (f.state == SpacemanState.Patrolling || f.state == SpacemanState.Idling));
        Assert.True(RunUntil(() => calm() != null, 20));
        SpacemanAI other = calm();
        FlyOver(other.transform);
        // Holding S for 1 s brings the saucer down over it; within 2 s more the figure must react.
        Run("hold S 1");
        Assert.True(RunUntil(() => reactions.Contains(other.state), 2));
    }

    [Fact]
    public void FiguresDropAnIdleOrACrouchWhenBeamedAndTheAlarmWhenCalm()
    {
        PlayStage();
        SpacemanAI idler = GameController.instance.GetSpacemanAis()[0], croucher = GameController.instance.GetSpacemanAis()[1];
        Animator crouchPose = croucher.GetComponent<Animator>();
        SpacemanStageAttributes dumb = new SpacemanStageAttributes();
        // A crouch chance of 1 makes the dumb figure crouch for sure, so the Crouching flag can be
        // waited on.
        dumb.chanceToCrouchWhenDumb = 1f;
        croucher.SetAttributes(dumb);
        croucher.state = SpacemanState.BeingDumb;
        idler.state = SpacemanState.Idling;
        // The idler is beamed while idling and the croucher while crouched; after 6 s both are
        // being beamed and the croucher's Crouching flag is cleared.
        idler.GettingBeamed();
        Assert.True(RunUntil(() => crouchPose.GetBool("Crouching"), 5));
        croucher.GettingBeamed();
        Run("wait 6");
        Assert.Equal(SpacemanState.BeingBeamed, idler.state);
        Assert.Equal(SpacemanState.BeingBeamed, croucher.state);
        Assert.False(crouchPose.GetBool("Crouching"));

        // A figure alerting others calms down once the saucer is far, and stops waving.
        SpacemanAI alerter = GameController.instance.GetSpacemanAis()[2];
        alerter.state = SpacemanState.AlertingOthers;
        // Setting the state raises the AlertingOthers animator flag at once, with no wait in
        // between; going back to Patrolling within 30 s must clear it.
        Assert.True(alerter.GetComponent<Animator>().GetBool("AlertingOthers"));
        Assert.True(RunUntil(() => alerter.state == SpacemanState.Patrolling, 30));
        Assert.False(alerter.GetComponent<Animator>().GetBool("AlertingOthers"));
    }

    [Fact]
    public void AlertedRollFollowsTheFigureChances()
    {
        PlayStage();
        SpacemanAI figure = GameController.instance.GetSpacemanAis()[0];
        // Each call sets one chance to 1 and the rest to 0, so the roll has a single possible
        // outcome; with all four at 0 the figure stays Alerted.
        Assert.Equal(SpacemanState.Fleeing, Alert(figure, 1f, 0f, 0f, 0f));
        Assert.Equal(SpacemanState.AlertingOthers, Alert(figure, 0f, 1f, 0f, 0f));
        Assert.Equal(SpacemanState.BeingDumb, Alert(figure, 0f, 0f, 1f, 0f));
        Assert.Equal(SpacemanState.Fighting, Alert(figure, 0f, 0f, 0f, 1f));
        Assert.Equal(SpacemanState.Alerted, Alert(figure, 0f, 0f, 0f, 0f));
    }

    [Fact]
    public void FightersGetTheClosestGunOrTowerThatNobodyMans()
    {
        PlayStage();
        AALaser stageGun = FindAll<AALaser>().Single();
        RocketControlTower stageTower = FindAll<RocketControlTower>().Single();
        // Copies of the stage's gun at x = 40 and its tower at x = -60; the query points (30, 0,
        // -5) and (-40, 0, -5) are 10 and 20 units from them in x, and each copy must win over the
        // stage's own post.
        AALaser farGun = UnityEngine.Object.Instantiate(stageGun.gameObject, new Vector3(40f, 0f, 0f), Quaternion.identity).GetComponent<AALaser>();
        RocketControlTower farTower = UnityEngine.Object.Instantiate(stageTower.gameObject, new Vector3(-60f, 0f, 0f), Quaternion.identity).GetComponent<RocketControlTower>();
        GameController game = GameController.instance;
        Vector3 right = new Vector3(30f, 0f, -5f), left = new Vector3(-40f, 0f, -5f);

        Assert.Same(farGun, game.GetClosestUnmanedAALaser(right));
        // BeingManned takes a post out of the search, so the other one is returned next, and null
        // once both are taken.
        farGun.BeingManned(null);
        Assert.Same(stageGun, game.GetClosestUnmanedAALaser(right));
        stageGun.BeingManned(null);
        Assert.Null(game.GetClosestUnmanedAALaser(right));
        // A gunner beamed off keeps the gun; once captured the gun is free again.
        stageGun.Unmanned();
        Assert.Null(game.GetClosestUnmanedAALaser(right));
        stageGun.SpacemanDied();
        Assert.Same(stageGun, game.GetClosestUnmanedAALaser(right));

        Assert.Same(farTower, game.GetClosestUnmanedControlTower(left));
        farTower.BeingManned(null);
        Assert.Same(stageTower, game.GetClosestUnmanedControlTower(left));
        stageTower.BeingManned(null);
        Assert.Null(game.GetClosestUnmanedControlTower(left));
        stageTower.SpacemanDied();
        Assert.Same(stageTower, game.GetClosestUnmanedControlTower(left));

        // A fighter captured on its way to the gun that it took frees it.
        SpacemanAI fighter = game.GetSpacemanAis()[0];
        SpacemanStageAttributes attributes = new SpacemanStageAttributes();
        attributes.chanceToEnterAAGunWhenFighting = 1f;
        fighter.SetAttributes(attributes);
        // With a chance of 1 to enter a gun, switching to Fighting claims the only free gun at
        // once; being beamed and then destroyed must free it again.
        fighter.state = SpacemanState.Fighting;
        Assert.Null(game.GetClosestUnmanedAALaser(right));
        fighter.GettingBeamed();
        fighter.DestroyObject();
        Assert.Same(stageGun, game.GetClosestUnmanedAALaser(right));
    }

    [Fact]
    public void BunkerDoorsAndMachineSoundsFollowFiguresAndTheSaucer()
    {
        PlayStage();
        // The bunker at x = 0: its door must play Open within 15 s and a figure must stand within
        // 1.5 of x = 0 with z above -1.5 before the door plays Close.
        BunkerSpawner bunker = FindAll<BunkerSpawner>().First(b => b.transform.position.x == 0f);
        Animation door = bunker.GetComponentInChildren<Animation>();
        Assert.True(RunUntil(() => door.playing == "Open", 15));
        Assert.Contains(FindAll<SpacemanAI>(), f => Mathf.Abs(f.transform.position.x) < 1.5f && f.transform.position.z > -1.5f);
        Assert.True(RunUntil(() => door.playing == "Close", 15));

        // A figure that goes home opens the door, and it closes behind it.
        Func<SpacemanAI> patrolling = () => GameController.instance.GetSpacemanAis().FirstOrDefault(f => f.state == SpacemanState.Patrolling);
        Assert.True(RunUntil(() => patrolling() != null, 15));
        SpacemanAI home = patrolling();
        // The bunker nearest to the patrolling figure by x; the figure is stopped before it is
        // switched to EnteringBunker.
        Animation homeDoor = FindAll<BunkerSpawner>().OrderBy(b => Mathf.Abs(b.transform.position.x - home.transform.position.x)).First().GetComponentInChildren<Animation>();
        home.StopMoving();
        home.state = SpacemanState.EnteringBunker;
        Assert.True(RunUntil(() => homeDoor.playing == "Open", 30));
        // The reference compares equal to null once the figure has gone in, and the door then
        // closes within 6 s.
        Assert.True(RunUntil(() => home == null, 10));
        Assert.True(RunUntil(() => homeDoor.playing == "Close", 6));

        AudioSource gear = FindAll<GearCylinder>().Single().GetComponent<AudioSource>();
        // tesla finds the one playing source with the tesla clip; Single throws if there are none
        // or several.
        Func<AudioSource> tesla = () => FindAll<AudioSource>().Single(s => s.clip != null && s.clip.name == Sounds.ABDUCTOR_tesla_device.name && s.isPlaying);
        // Both machines start silent; 3 s of A raises only the tesla device to 0.25, and 7 s of D
        // after that silences it and raises the gear to 0.25.
        Assert.Equal(0f, tesla().volume);
        Assert.Equal(0f, gear.volume);
        Run("hold A 3", "wait 0.5");
        Assert.Equal(0.25f, tesla().volume);
        Assert.Equal(0f, gear.volume);
        Run("hold D 7", "wait 0.5");
        Assert.Equal(0f, tesla().volume);
        Assert.Equal(0.25f, gear.volume);
    }

    [Fact]
    public void HazardsInFlightWhenAStageIsLeftDontBreakTheNextOne()
    {
        // Level 2 stage 10: asteroids and rockets from the sky, each with a sound borrowed from the pool.
        PlayLevel(1, 9);
        // Waits until a sky hazard carries an AudioSource, then counts every such source and those
        // the SoundManager keeps.
        Assert.True(RunUntil(() => FindAll<SkyObject>().Any(s => s.GetComponentInChildren<AudioSource>() != null), 30));
        int lent = FindAll<SkyObject>().Sum(s => s.GetComponentsInChildren<AudioSource>().Length);
        int kept = SoundManager.instance.GetComponentsInChildren<AudioSource>(true).Length;

        // The borrowed sounds go back to the pool, which the next stage draws on.
        Run("click B_PAUSE", "click B_EXIT");
        // Right after exit every borrowed source is back, so the total is exactly kept + lent.
        Assert.Equal(kept + lent, SoundManager.instance.GetComponentsInChildren<AudioSource>(true).Length);
        // The next stage, 12 s after its button, must still hand sources to its hazards.
        Run("click Stage10", "wait 12");
        Assert.True(RunUntil(() => FindAll<SkyObject>().Any(s => s.GetComponentInChildren<AudioSource>() != null), 30));
    }

    // ------------------------------------------------------------------ helpers

    /// <summary>Saves that stage as unlocked, restarts and plays it from the level select.</summary>
    private void PlayLevel(int level, int stage)
    {
        // Keys are 0-based and button names 1-based: PlayLevel(1, 9) writes Level1Unlocked and
        // Level1Stage9Unlocked, then clicks Stage10; the restart brings up the game again on the
        // same PlayerPrefs file.
        PlayerPrefs.SetInt("Level" + level + "Unlocked", 1);
        PlayerPrefs.SetInt("Level" + level + "Stage" + stage + "Unlocked", 1);
        Restart();
        PlayStage("Stage" + (stage + 1));
    }

    private bool RunUntil(Func<bool> condition, float seconds)
    {
        // The condition is checked before each 0.05 s step, so one already true costs no time; the
        // check after the loop catches one that turns true during the final step. 5 s gives about
        // 100 steps.
        for (float t = 0f; t < seconds; t += 0.05f)
        {
            if (condition())
            {
                return true;
            }
            Run("wait 0.05");
        }
        return condition();
    }

    /// <summary>Steers the saucer with A and D until it hovers over the target.</summary>
    private void FlyOver(Transform target)
    {
        Transform ship = GameController.instance.GetSpaceshipController().transform;
        // At most 40 rounds, stopping once the saucer is within 1 unit of the target in x.
        for (int i = 0; i < 40 && Mathf.Abs(target.position.x - ship.position.x) > 1f; i++)
        {
            float dx = target.position.x - ship.position.x;
            // Each hold lasts |dx| / 25 seconds, clamped to 0.02 to 0.5 s: dx = 10 gives 0.4 s, dx
            // = 30 gives 0.5 s, dx = 0.3 gives 0.02 s. InvariantCulture keeps a dot as the decimal
            // point, whatever the machine's culture.
            Run((dx > 0f ? "hold D " : "hold A ") + Mathf.Clamp(Mathf.Abs(dx) / 25f, 0.02f, 0.5f).ToString(CultureInfo.InvariantCulture), "wait 0.2");
        }
    }

    private static T[] FindAll<T>() where T : Component
    {
        // Drops any entry that compares equal to null.
        return UnityEngine.Object.FindObjectsOfType<T>().Where(c => c != null).ToArray();
    }

    /// <summary>An asteroid of that damage strikes the saucer's hull (placed off it, so it hits once).</summary>
    private static void Hit(SpaceshipController ship, float damage)
    {
        // The asteroid is made 30 units above the saucer and passed straight to the ship's trigger
        // handler, so exactly one hit is counted without any physics contact. Spawn gets the
        // damage as its first argument and zero for the rest.
        GameObject rock = UnityEngine.Object.Instantiate(Prefabs.SkyObjects[0], ship.transform.position + Vector3.up * 30f, Quaternion.identity);
        rock.GetComponent<SkyObject>().Spawn(damage, 0f, Vector3.zero);
        ship.MyOnTriggerEnter(rock.GetComponent<Collider>());
    }

    private static SpacemanState Alert(SpacemanAI figure, float flee, float alertOthers, float dumb, float fight)
    {
        SpacemanStageAttributes attributes = new SpacemanStageAttributes();
        attributes.chanceToFleeOnAlerted = flee;
        attributes.chanceToAlertOthersOnAlerted = alertOthers;
        attributes.chanceToBeDumbOnAlerted = dumb;
        attributes.chanceToFightOnAlerted = fight;
        figure.SetAttributes(attributes);
        figure.state = SpacemanState.Alerted;
        // The state is read back right after the setter, so the alert roll happens inside the
        // assignment itself, with no frame in between.
        return figure.state;
    }
}
