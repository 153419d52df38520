// A stage scene, built in code as the engine's scene file would hold it, the same layout for every
// "Level{l}Stage{s}". The ground is y 0; the stage runs along x (the stage data bounds it at -70
// and 70, the ship starts at x 0); the camera looks along +z from z -30. The figures walk out of
// the bunkers (z 2) towards the camera to z -3..-10 and patrol along x there; the saucer hovers at
// z 0 and beams straight down, whatever the depth. Every rule of the game stays in src/; this
// file only places objects and sets inspector fields.
using UnityEngine;
using static PrefabBuilder;

static class StageScene
{
    public static void Build()
    {
        Node("Ground", null);

        foreach (float x in new[] { -50f, 0f, 50f })
        {
            Bunker(x);
        }
        AAGun(-25f);
        RocketTower(25f);

        string[] miscNames = { "Barrel", "Crate", "Canister", "Toolbox", "Satellite_Dish" };
        float[] miscX = { -40f, -15f, 10f, 35f, 45f };
        float[] miscWeight = { 60f, 80f, 40f, 50f, 120f };
        for (int i = 0; i < miscX.Length; i++)
        {
            MiscObject(miscNames[i], miscX[i], miscWeight[i]);
        }

        Powerup(PowerupType.Beam, -35f);
        Powerup(PowerupType.Health, 15f);
        Powerup(PowerupType.Shield, 40f);

        Tesla(-55f);
        Gear(55f);
        Prop(-10f);
    }

    /// <summary>
    /// A bunker behind the stage. Figures spawn at SpawnPosition (z 2, facing the camera), walk out
    /// to z -3 and beyond; coming home they go to z -3 (5 in front of it) and in. The door's trigger
    /// spans the doorway, z -1..1.5, and stops short of SpawnPosition, where a figure that goes home
    /// is destroyed (no trigger exit comes for it then), so the door closes after it.
    /// </summary>
    static void Bunker(float x)
    {
        GameObject bunker = Node("Bunker", null, x, 0f, 4f);
        bunker.AddComponent<BunkerSpawner>();
        Paint(Node("Bunker_Mesh", bunker.transform), new Color(0.5f, 0.5f, 0.45f));

        GameObject spawn = Node("SpawnPosition", bunker.transform, 0f, 0f, -2f);
        spawn.transform.localRotation = Quaternion.Euler(0f, 180f, 0f);

        GameObject door = Node("Bunker_Door", bunker.transform, 0f, 0f, -2f);
        door.AddComponent<Animation>();
        Paint(door, new Color(0.35f, 0.35f, 0.35f));
        GameObject trigger = Node("DoorTrigger", door.transform, 0f, 1f, -1.75f);
        Box(trigger, Vector3.zero, new Vector3(3f, 2f, 2.5f), true);
        trigger.AddComponent<BunkerDoorTrigger>().findUnderSameParent = false;
    }

    /// <summary>
    /// The AA gun: the pivot (SpaceGunStand) turns about y, the barrel (SpaceGun, at the pivot's
    /// point, so its aim passes through the ship) about x; the figure manning it stands behind.
    /// </summary>
    static void AAGun(float x)
    {
        GameObject gun = Node("AAGun", null, x, 0f, 0f);
        AALaser laser = gun.AddComponent<AALaser>();
        laser.damage = 2f;
        laser.fireRate = 1f;
        laser.projectileSpeed = 20f;
        laser.trackPlayer = true;
        laser.pivotTrackingSpeed = 120f;
        laser.gunTrackingSpeed = 120f;
        laser.trackingRange = 45f;
        Paint(Node("AAGun_Base", gun.transform), new Color(0.3f, 0.35f, 0.3f));

        GameObject pivot = Node("SpaceGunStand", gun.transform, 0f, 1.5f, 0f);
        GameObject stand = Node("SpaceGunStand", pivot.transform);
        Paint(stand, new Color(0.3f, 0.35f, 0.3f));
        GameObject barrel = Node("SpaceGun", stand.transform);
        Paint(barrel, new Color(0.5f, 0.5f, 0.5f));
        Node("GunShootingPosition", barrel.transform, 0f, 0f, 1.6f);
        Node("SpacemanParent", pivot.transform, 0f, -1.5f, -1.2f);
    }

    /// <summary>The rocket tower: a figure at its foot launches rockets from far off at the ship.</summary>
    static void RocketTower(float x)
    {
        GameObject tower = Node("RocketTower", null, x, 0f, 0f);
        RocketControlTower control = tower.AddComponent<RocketControlTower>();
        control.maxSpawnAmount = 4;
        control.damage = 2f;
        control.minFireRate = 1.5f;
        control.maxFireRate = 3f;
        // Rockets start 75 to the side and are removed after 10 seconds: 15 a second reach the ship.
        control.projectileSpeed = 15f;

        Paint(Node("ControlTower", tower.transform), new Color(0.4f, 0.4f, 0.45f));
        Node("SpacemanParent", tower.transform, 0f, 0f, -1.5f);
        GameObject light = Node("Bunker_ControlTower_AlertLight", tower.transform, 0f, 6f, 0f);
        light.AddComponent<Animation>();
        Paint(light, Color.red);
        GameObject rotating = Node("RotatingLights", light.transform);
        RotationScript spin = rotating.AddComponent<RotationScript>();
        spin.speed = 6f;
        spin.axis = Vector3.up;
        spin.clockwise = true;
    }

    /// <summary>A beamable misc object lying on the ground in front of the bunkers.</summary>
    static void MiscObject(string name, float x, float weight)
    {
        Crate("MiscObject_" + name, x, new Color(0.7f, 0.5f, 0.2f)).AddComponent<MiscObjectController>().weight = weight;
    }

    static void Powerup(PowerupType type, float x)
    {
        PowerupController controller = Crate("Powerup_" + type, x,
            type == PowerupType.Health ? new Color(0f, 1f, 0f) : type == PowerupType.Shield ? Color.blue : Color.yellow).AddComponent<PowerupController>();
        controller.powerupType = type;
        controller.weight = 50f;
    }

    /// <summary>A beamable box lying on the ground in front of the bunkers.</summary>
    static GameObject Crate(string name, float x, Color color)
    {
        GameObject crate = Node(name, null, x, 0.5f, -4f);
        Box(crate, Vector3.zero, Vector3.one, false);
        Paint(crate, color);
        return crate;
    }

    /// <summary>Buzzes while the ship is within about 22 units; its spark runs up and down.</summary>
    static void Tesla(float x)
    {
        GameObject pillar = Node("TeslaPillar", null, x, 0f, 4f);
        pillar.AddComponent<TeslaPillar>();
        Paint(Node("TeslaPillar_Mesh", pillar.transform), new Color(0.5f, 0.5f, 0.6f));
        GameObject spark = Particles(pillar.transform, "Spark", 0f, 1f, 0f);
        TranslateScript move = spark.AddComponent<TranslateScript>();
        move.speed = 2f;
        move.axis = Vector3.up;
        move.simulationSpace = ParticleSystemSimulationSpace.World;
        move.backAndForth = true;
        move.backAndForthDistance = 4f;
    }

    /// <summary>Grinds while the ship is within about 22 units; its gear turns.</summary>
    static void Gear(float x)
    {
        GameObject cylinder = Node("GearCylinder", null, x, 0f, 4f);
        cylinder.AddComponent<GearCylinder>();
        Paint(Node("GearCylinder_Mesh", cylinder.transform), new Color(0.55f, 0.45f, 0.3f));
        GameObject gear = Node("Gear", cylinder.transform, 0f, 2f, -1f);
        Paint(gear, new Color(0.6f, 0.5f, 0.3f));
        RotationScript spin = gear.AddComponent<RotationScript>();
        spin.speed = 3f;
        spin.axis = Vector3.forward;
    }

    /// <summary>
    /// A prop of three child meshes that CombineMeshes merges into the root's own (the root's
    /// filter has no mesh, so it is skipped and the three fill the combine list).
    /// </summary>
    static void Prop(float x)
    {
        GameObject prop = Node("Prop_Machinery", null, x, 0f, 5f);
        prop.AddComponent<MeshFilter>();
        prop.AddComponent<MeshRenderer>();
        prop.AddComponent<CombineMeshes>();

        Vector3[] offsets = { new Vector3(-1.5f, 0f, 0f), new Vector3(0f, 0f, 0.5f), new Vector3(1.5f, 0f, 0f) };
        for (int i = 0; i < offsets.Length; i++)
        {
            GameObject part = Node("Part" + (i + 1), prop.transform, offsets[i].x, offsets[i].y, offsets[i].z);
            part.AddComponent<MeshFilter>().sharedMesh = Pyramid("Part" + (i + 1), 1f + 0.5f * i);
            Paint(part, new Color(0.5f, 0.4f + 0.1f * i, 0.3f));
        }
    }

    /// <summary>A four-sided pyramid on the ground: 5 vertices, 6 triangles.</summary>
    static Mesh Pyramid(string name, float height)
    {
        Mesh mesh = new Mesh();
        mesh.name = name;
        mesh.vertices = new[] {
            new Vector3(-0.5f, 0f, -0.5f), new Vector3(0.5f, 0f, -0.5f),
            new Vector3(0.5f, 0f, 0.5f), new Vector3(-0.5f, 0f, 0.5f),
            new Vector3(0f, height, 0f) };
        mesh.triangles = new[] { 0, 4, 1, 1, 4, 2, 2, 4, 3, 3, 4, 0, 0, 1, 2, 0, 2, 3 };
        return mesh;
    }
}
