// The prefabs that the game's Resources folder holds under Unity, built in code: each one at the
// path that Prefabs.cs loads, with the children, components, tags, layers and inspector values
// that its scripts look up. Every rule of the game stays in src/; this file only builds objects.
using System;
using UnityEngine;

static class PrefabBuilder
{
    const string Hazards = "Prefabs/Hazards/";

    /// <summary>Registers every prefab; a path registered already is kept as it is.</summary>
    public static void RegisterAll()
    {
        // Effects: PoolController plays the ParticleSystems of the root's direct children.
        foreach (string path in new[] {
            "Prefabs/UFO Particles/UFO_Shield_Hit",
            Hazards + "AA Weapons/AALaserImpact",
            Hazards + "Aerial Particles/Rocket_Hit",
            Hazards + "Aerial Particles/Rocket_Explosion",
            Hazards + "Aerial Particles/RocketFromSky_Hit",
            Hazards + "Aerial Particles/RocketFromSky_Explosion",
            Hazards + "Aerial Particles/Satellite_Explosion",
            Hazards + "Sky To Ground Particles/Asteroid_Explosion",
            Hazards + "Sky To Ground Particles/AsteroidHit/Asteroid_Hit_01",
            Hazards + "Sky To Ground Particles/AsteroidHit/Asteroid_Hit_02",
            Hazards + "Sky To Ground Particles/AsteroidCrash/Asteroid_Crash_01",
            Hazards + "Sky To Ground Particles/AsteroidCrash/Asteroid_Crash_02" })
        {
            string name = path.Substring(path.LastIndexOf('/') + 1);
            EngineHost.RegisterPrefab(path, () => Effect(name));
        }

        EngineHost.RegisterPrefab("Prefabs/UFO/UFO", Ufo);
        EngineHost.RegisterPrefab("Prefabs/Humans/Spaceman", () => Figure("Spaceman", false));
        EngineHost.RegisterPrefab("Prefabs/Humans/Earthman", () => Figure("Earthman", true));

        // GameController picks index 0 or 1 of this folder (LoadAll, name order): big, then small.
        EngineHost.RegisterPrefab(Hazards + "Sky To Ground/Asteroid_Big", () => Asteroid("Asteroid_Big", false, 2f));
        EngineHost.RegisterPrefab(Hazards + "Sky To Ground/Asteroid_Small", () => Asteroid("Asteroid_Small", true, 1f));

        EngineHost.RegisterPrefab(Hazards + "Aerial/RocketFromSky", RocketFromSky);
        for (int i = 1; i <= 3; i++)
        {
            string name = "FighterPlane" + i;
            EngineHost.RegisterPrefab(Hazards + "Aerial/" + name, () => FighterPlane(name));
        }
        EngineHost.RegisterPrefab(Hazards + "Aerial/Satellite", Satellite);
        EngineHost.RegisterPrefab(Hazards + "Aerial/Rocket", TowerRocket);
        EngineHost.RegisterPrefab(Hazards + "AA Weapons/AALaserProjectile", Projectile);
    }

    // ------------------------------------------------------------------ the saucer

    static GameObject Ufo()
    {
        GameObject ufo = Node("UFO", null, 0, 40, 0);
        ufo.tag = Tags.Spaceship;
        // Pushed by AddForce each frame (about 1500 per fixed step at full input): mass 10 and
        // drag 7.5 give a top speed near 17 units a second.
        Rigidbody body = ufo.AddComponent<Rigidbody>();
        body.useGravity = false;
        body.mass = 10f;
        body.drag = 7.5f;

        SpaceshipController ship = ufo.AddComponent<SpaceshipController>();
        // Hovers in from y 40 to y 12, low enough for the beam (it reaches 14 down) and above the
        // figures' alert distance (10), at the depth of the stage's guns and towers (z 0).
        ship.levelStartLocation = new Vector3(0f, 12f, 0f);
        ship.minFlyHeight = 5f;
        ship.maxFlyHeight = 60f;
        ship.movespeed = 100f;
        ship.maxHealth = 20f;
        ship.maxShield = 20f;
        ship.shieldRepairRate = 0.5f;
        ship.maxBeamDistance = 14f;
        // The beam's speeds are divided by the object's weight; figures weigh 80 (the stage data's
        // default), so a figure rises 4 units a second and centres at 10.
        ship.beamSpeedUpwards = 320f;
        ship.beamSpeedTowardsCenter = 800f;
        ship.beamMaxDuration = 8f;
        ship.beamDepletionSpeed = 1f;
        ship.beamReplenishSpeed = 2f;
        ship.beamCooldownOnceDepleted = 4f;
        ship.leftXBound = -70f;
        ship.rightXBound = 70f;
        ship.powerupBeamSpeedMultiplier = 2f;
        ship.powerupBeamActiveTime = 10f;
        ship.powerupShieldActiveTime = 10f;
        ship.powerupHealthBoost = 10f;

        Paint(Node("UFO_Mesh", ufo.transform), new Color(0.6f, 0.65f, 0.7f));

        // The one hull trigger: a flat box as wide as the saucer. Hazards are caught by it; a beamed
        // object is captured 1.7 below the centre, before it reaches the box (0.6 down).
        GameObject hull = Node("UFO_Collider", ufo.transform);
        Box(hull, Vector3.zero, new Vector3(5f, 1.2f, 5f), true);
        hull.AddComponent<SpaceshipCollider>();

        // Shown while the shield holds.
        Node("ShieldColliders", ufo.transform);

        // The shield power-up's bubble: its collider is switched on while the power-up lasts.
        GameObject invulnerable = Node("InvulnerableShieldCollider", ufo.transform);
        SphereCollider bubble = invulnerable.AddComponent<SphereCollider>();
        bubble.radius = 3.5f;
        bubble.isTrigger = true;
        GameObject powerUpShield = Particles(invulnerable.transform, "UFO_Shield_PowerUp");
        Particles(powerUpShield.transform, "UFO_Shield_PowerUp_Glow");

        GameObject normalShield = Node("NormalShieldHitParticles", ufo.transform);
        Particles(normalShield.transform, "UFO_Shield_Circle");
        Particles(normalShield.transform, "UFO_Shield_Flash");

        // Exactly eight hit points around the rim, in the x-y plane the hits are matched in.
        GameObject hits = Node("ShieldHits", ufo.transform);
        for (int i = 0; i < 8; i++)
        {
            float angle = i * Mathf.PI / 4f;
            GameObject hit = Node("ShieldHit" + i, hits.transform, 2.8f * Mathf.Cos(angle), 1.4f * Mathf.Sin(angle), 0f);
            Particles(hit.transform, "UFO_Shield_Hit");
        }

        // The beam: its transform is held upright; the ground glow is moved to the ground below.
        GameObject beam = Node("BeamParticles", ufo.transform);
        GameObject beamColumn = Node("UFO_Beam", beam.transform, 0, -0.5f, 0);
        Particles(beamColumn.transform, "Particles").SetActive(false);
        Particles(beamColumn.transform, "Light");
        GameObject beamGround = Node("UFO_Beam_Ground", beam.transform, 0, -12f, 0);
        Particles(beamGround.transform, "Beam");

        Particles(ufo.transform, "UFO_Engine");

        SetLayer(ufo.transform, LayerMask.NameToLayer("Spaceship"));
        return ufo;
    }

    // ------------------------------------------------------------------ the figures

    /// <summary>
    /// A figure standing on its root (y 0 at the feet): a kinematic body and a box as tall as the
    /// figure, tagged Spaceman, so bunker door triggers count it.
    /// </summary>
    static GameObject Figure(string name, bool human)
    {
        GameObject figure = Node(name, null);
        figure.tag = Tags.Spaceman;
        figure.AddComponent<Animator>();
        Rigidbody body = figure.AddComponent<Rigidbody>();
        body.useGravity = false;
        body.isKinematic = true;
        Box(figure, new Vector3(0f, 1f, 0f), new Vector3(0.8f, 2f, 0.8f), false);

        SpacemanAIPatroller ai = figure.AddComponent<SpacemanAIPatroller>();
        ai.isHuman = human;
        ai.weight = 80f;
        figure.AddComponent<SpacemanHealth>();

        // The glow lies on the ground under the figure; SpacemanAI finds it as a direct child.
        Particles(figure.transform, "Glow", 0f, 0.2f, 0f);

        Transform armature = Node("Armature", figure.transform).transform;
        Transform spine = Node("Spine", armature, 0f, 1.1f, 0f).transform;
        Transform head = Node("Head", spine, 0f, 0.6f, 0f).transform;
        Transform hand = Node("Hand_R", spine, 0.4f, -0.2f, 0.2f).transform;

        if (human)
        {
            Paint(Node("Earthman", figure.transform), new Color(0.9f, 0.75f, 0.6f));
            Paint(Node("Hair", head), new Color(0.3f, 0.2f, 0.1f));
            return figure;
        }

        Paint(Node("Spaceman_Mesh", figure.transform), Color.white);
        Paint(Node("Helmet", head), new Color(0.8f, 0.9f, 1f));

        // Dropped when the figure is alerted or beamed: the script frees it, turns gravity on,
        // pushes it and enables its box.
        GameObject detector = Node("MetalDetector", hand, 0f, -0.4f, 0.3f);
        Rigidbody detectorBody = detector.AddComponent<Rigidbody>();
        detectorBody.useGravity = false;
        detectorBody.mass = 1f;
        Box(detector, Vector3.zero, new Vector3(0.2f, 0.8f, 0.3f), false).enabled = false;
        Paint(detector, new Color(0.5f, 0.5f, 0.5f));

        Paint(Node("HandScanner", hand, 0f, 0f, 0.15f), new Color(0f, 1f, 1f));
        Paint(Node("Backpack", spine, 0f, 0f, -0.35f), Color.white);

        GameObject antenna = Node("Antenna", head, 0f, 0.4f, 0f);
        Paint(antenna, Color.white);
        GameObject alert = Node("AntennaAlert", antenna.transform, 0f, 0.3f, 0f);
        Paint(alert, Color.red);
        alert.SetActive(false);
        return figure;
    }

    // ------------------------------------------------------------------ the hazards

    /// <summary>Falls from the sky at the ship; the script reads the sphere's radius.</summary>
    static GameObject Asteroid(string name, bool small, float radius)
    {
        GameObject rock = Node(name, null);
        rock.tag = Tags.SkyObject;
        SphereCollider sphere = rock.AddComponent<SphereCollider>();
        sphere.radius = radius;
        sphere.isTrigger = true;
        SkyObject sky = rock.AddComponent<SkyObject>();
        sky.isSmallAsteroid = small;
        sky.minRotationSpeed = 1f;
        sky.maxRotationSpeed = 4f;
        Paint(Node(name + "_Mesh", rock.transform), new Color(0.45f, 0.35f, 0.3f));
        Particles(rock.transform, "Asteroid_Trail");
        return rock;
    }

    /// <summary>Flies along x at the ship's height, nose towards the ship, rolling.</summary>
    static GameObject RocketFromSky()
    {
        SkyObject sky = Aerial("RocketFromSky", new Vector3(1f, 1f, 4f), new Color(0.5f, 0.5f, 0.5f));
        sky.isRocketFromSky = true;
        sky.minRotationSpeed = 2f;
        sky.maxRotationSpeed = 6f;
        Particles(sky.transform, "JetLarge", 0f, 0f, -2.2f);
        Particles(sky.transform, "RocketFromSky_Explosion", 0f, 0f, 2f);
        return sky.gameObject;
    }

    /// <summary>Fires with ActualGun2 when flying right, ActualGun1 when flying left.</summary>
    static GameObject FighterPlane(string name)
    {
        SkyObject sky = Aerial(name, new Vector3(5f, 1.2f, 4f), new Color(0.4f, 0.45f, 0.4f));
        sky.isFighterPlane = true;
        Node("ActualGun1", sky.transform, -1.6f, -0.2f, 1.5f);
        Node("ActualGun2", sky.transform, 1.6f, -0.2f, 1.5f);
        Particles(sky.transform, "Engine", 0f, 0f, -2f);
        return sky.gameObject;
    }

    static GameObject Satellite()
    {
        SkyObject sky = Aerial("Satellite", new Vector3(5f, 1.5f, 1.5f), new Color(0.8f, 0.8f, 0.5f));
        sky.isSatellite = true;
        sky.satelliteHitParticles = Particles(sky.transform, "Satellite_Hit");
        sky.satelliteExplosionParticles = Particles(sky.transform, "Satellite_Explosion");
        Node("ActualGun", sky.transform, 0f, -0.8f, 0.8f);
        return sky.gameObject;
    }

    /// <summary>A hazard that flies across the screen: tagged SkyObject, a trigger box, a painted mesh.</summary>
    static SkyObject Aerial(string name, Vector3 size, Color color)
    {
        GameObject hazard = Node(name, null);
        hazard.tag = Tags.SkyObject;
        Box(hazard, Vector3.zero, size, true);
        Paint(Node(name + "_Mesh", hazard.transform), color);
        return hazard.AddComponent<SkyObject>();
    }

    /// <summary>A tower's rocket: pooled, moved by the tower along its forward axis.</summary>
    static GameObject TowerRocket()
    {
        GameObject rocket = Node("Rocket", null);
        rocket.tag = Tags.Rocket;
        Box(rocket, Vector3.zero, new Vector3(0.6f, 0.6f, 2f), true);
        Rocket script = rocket.AddComponent<Rocket>();
        script.damage = 2f;
        Paint(Node("Rocket_Mesh", rocket.transform), new Color(0.5f, 0.5f, 0.5f));
        script.rocketExplosionParticles = Particles(rocket.transform, "Rocket_Explosion", 0f, 0f, 1f);
        script.rocketHitParticles = Particles(rocket.transform, "Rocket_Hit", 0f, 0f, 1f);
        Particles(rocket.transform, "Jet", 0f, 0f, -1.2f);
        return rocket;
    }

    /// <summary>The bullet of AA guns and fighter planes, pooled, moved along its forward axis.</summary>
    static GameObject Projectile()
    {
        GameObject bullet = Node("AALaserProjectile", null);
        bullet.tag = Tags.Bullet;
        SphereCollider sphere = bullet.AddComponent<SphereCollider>();
        sphere.radius = 0.3f;
        sphere.isTrigger = true;
        Bullet script = bullet.AddComponent<Bullet>();
        script.damage = 2f;
        Particles(bullet.transform, "Laser");
        return bullet;
    }

    /// <summary>An effect: a root whose direct child carries the ParticleSystem.</summary>
    static GameObject Effect(string name)
    {
        GameObject effect = Node(name, null);
        Particles(effect.transform, name + "_Particles");
        return effect;
    }

    // ------------------------------------------------------------------ helpers (StageScene too)

    /// <summary>A new object under parent (none: a root) at that local position.</summary>
    internal static GameObject Node(string name, Transform parent, float x = 0f, float y = 0f, float z = 0f)
    {
        GameObject go = new GameObject(name);
        if (parent != null)
        {
            go.transform.SetParent(parent, false);
        }
        go.transform.localPosition = new Vector3(x, y, z);
        return go;
    }

    internal static GameObject Particles(Transform parent, string name, float x = 0f, float y = 0f, float z = 0f)
    {
        GameObject go = Node(name, parent, x, y, z);
        go.AddComponent<ParticleSystem>();
        return go;
    }

    internal static BoxCollider Box(GameObject go, Vector3 center, Vector3 size, bool trigger)
    {
        BoxCollider box = go.AddComponent<BoxCollider>();
        box.center = center;
        box.size = size;
        box.isTrigger = trigger;
        return box;
    }

    /// <summary>A MeshRenderer with a material of its own colour.</summary>
    internal static MeshRenderer Paint(GameObject go, Color color)
    {
        MeshRenderer renderer = go.AddComponent<MeshRenderer>();
        renderer.sharedMaterial = NewMaterial(color);
        return renderer;
    }

    internal static Material NewMaterial(Color color)
    {
        Material material = new Material(Shader.Find("Standard"));
        material.color = color;
        return material;
    }

    static void SetLayer(Transform t, int layer)
    {
        t.gameObject.layer = layer;
        foreach (Transform child in t)
        {
            SetLayer(child, layer);
        }
    }
}
