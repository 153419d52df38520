// The main scene, built in code as the engine's scene file would hold it: the Canvas with the UI and
// its eight panels (each element a child named after its enum value, carrying the panel's element
// component and the Button, Image or Text that the panel looks up), the GameController, the
// SoundManager with its AudioListener child, the PoolController and the main camera. Every rule of
// the game stays in src/; this file only places objects and sets inspector fields.
using System;
using UnityEngine;
using UnityEngine.UI;

public static class MainScene
{
    /// <summary>The phone-like landscape screen that the host sets.</summary>
    public const int ScreenWidth = 1280;
    public const int ScreenHeight = 720;

    /// <summary>
    /// Builds the main scene's objects. useTestLevels is GameController's inspector switch (on in
    /// the tester scenes).
    /// </summary>
    public static void Build(bool useTestLevels)
    {
        EngineHost.SetScreen(ScreenWidth, ScreenHeight);

        BuildCamera();
        BuildGameController(useTestLevels);
        BuildSoundManager();
        BuildPoolController();
        BuildCanvas();
    }

    // ------------------------------------------------------------------ scene objects

    static void BuildCamera()
    {
        GameObject go = new GameObject("Main Camera");
        go.tag = "MainCamera";
        // Looks along +z at the stage (the ground spans x -60..60 at y 0); CameraController's
        // Awake moves it to z -30 and tilts it down by 6 degrees.
        go.transform.position = new Vector3(0f, 20f, -60f);
        go.transform.rotation = Quaternion.identity;
        go.AddComponent<Camera>();
        go.AddComponent<CameraController>();
        go.AddComponent<DontDestroyOnLoad>();
    }

    static void BuildGameController(bool useTestLevels)
    {
        GameObject go = new GameObject("GameController");
        go.tag = Tags.GameController;
        GameController controller = go.AddComponent<GameController>();
        controller.useTestLevels = useTestLevels;
    }

    static void BuildSoundManager()
    {
        GameObject go = new GameObject("SoundManager");
        go.AddComponent<SoundManager>();

        GameObject listener = Child(go.transform, "AudioListener", 0, 0);
        listener.AddComponent<AudioListener>();
    }

    static void BuildPoolController()
    {
        GameObject go = new GameObject("PoolController");
        go.AddComponent<PoolController>();
        go.AddComponent<DontDestroyOnLoad>();
    }

    // ------------------------------------------------------------------ the Canvas

    static void BuildCanvas()
    {
        GameObject canvas = new GameObject("Canvas");
        canvas.tag = Tags.Canvas;
        // A screen-space canvas: its centre sits at the screen's centre, so a child's world
        // position is its screen position in pixels (the joystick follows touches with it).
        canvas.transform.position = new Vector3(ScreenWidth / 2f, ScreenHeight / 2f, 0f);
        canvas.AddComponent<UI>();

        Transform c = canvas.transform;
        BuildStartPanel(c);
        BuildLevelSelectPanel(c);
        BuildLoadingPanel(c);
        BuildChooseControlsPanel(c);
        BuildCollectObjectivesPanel(c);
        BuildGamePanel(c);
        BuildPausePanel(c);
        BuildStageEndedPanel(c);
    }

    static void BuildStartPanel(Transform canvas)
    {
        Transform p = Panel<StartPanel>(canvas, "StartPanel");
        ButtonElement<StartPanelElement, StartPanelElementEnum>(p, StartPanelElementEnum.B_START, 0, 40);
        ButtonElement<StartPanelElement, StartPanelElementEnum>(p, StartPanelElementEnum.B_RESUME, 0, -40);
        ButtonElement<StartPanelElement, StartPanelElementEnum>(p, StartPanelElementEnum.B_EXIT, 0, -120);
        ButtonElement<StartPanelElement, StartPanelElementEnum>(p, StartPanelElementEnum.B_SOUND, -560, -300);
        ButtonElement<StartPanelElement, StartPanelElementEnum>(p, StartPanelElementEnum.B_MUSIC, -460, -300);
    }

    static void BuildLevelSelectPanel(Transform canvas)
    {
        Transform p = Panel<LevelSelectPanel>(canvas, "LevelSelectPanel");

        // The three groups list the ten stages in the same order (the panel pairs them by index).
        Transform numbers = Group<LevelSelectPanelElement, LevelSelectPanelElementEnum>(p, LevelSelectPanelElementEnum.G_STAGE_NUMBERS, 0, 0);
        Transform stars = Group<LevelSelectPanelElement, LevelSelectPanelElementEnum>(p, LevelSelectPanelElementEnum.G_STAGE_STARS, 0, -50);
        Transform locks = Group<LevelSelectPanelElement, LevelSelectPanelElementEnum>(p, LevelSelectPanelElementEnum.G_STAGE_LOCKS, 0, 0);
        for (int i = 0; i < GameController.NUMBER_OF_STAGES_PER_LEVEL; i++)
        {
            float x = -400 + (i % 5) * 200;
            float y = i < 5 ? 100 : -100;

            GameObject stage = Child(numbers, "Stage" + (i + 1), x, y);
            stage.AddComponent<Image>();
            stage.AddComponent<Button>();
            stage.AddComponent<Text>().text = (i + 1).ToString();

            Child(stars, "Star" + (i + 1), x, y).AddComponent<Image>();
            Child(locks, "Lock" + (i + 1), x, y).AddComponent<Image>();
        }

        ButtonElement<LevelSelectPanelElement, LevelSelectPanelElementEnum>(p, LevelSelectPanelElementEnum.B_LEVEL_LEFT, -560, 0);
        ButtonElement<LevelSelectPanelElement, LevelSelectPanelElementEnum>(p, LevelSelectPanelElementEnum.B_LEVEL_RIGHT, 560, 0);
        ImageElement<LevelSelectPanelElement, LevelSelectPanelElementEnum>(p, LevelSelectPanelElementEnum.I_LEVEL_NUMBER, 0, 280);
        ButtonElement<LevelSelectPanelElement, LevelSelectPanelElementEnum>(p, LevelSelectPanelElementEnum.B_CLOSE, 580, 320);
    }

    static void BuildLoadingPanel(Transform canvas)
    {
        Transform p = Panel<LoadingPanel>(canvas, "LoadingPanel");
        // LoadingPanel.SetProgress moves the slider's local x from -329 to -236.
        ImageElement<LoadingPanelElement, LoadingPanelElementEnum>(p, LoadingPanelElementEnum.I_SLIDER, -329, -200);
        GameObject vinal = ImageElement<LoadingPanelElement, LoadingPanelElementEnum>(p, LoadingPanelElementEnum.I_VINAL, 0, 0);
        RotationScript spinner = vinal.AddComponent<RotationScript>();
        // A record spinning flat on the screen.
        spinner.axis = Vector3.forward;
        spinner.speed = 2.0f;
        spinner.clockwise = true;
    }

    static void BuildChooseControlsPanel(Transform canvas)
    {
        Transform p = Panel<ChooseControlsPanel>(canvas, "ChooseControlsPanel");
        ButtonElement<ChooseControlsPanelElement, ChooseControlsPanelElementEnum>(p, ChooseControlsPanelElementEnum.B_TILT, -200, 0);
        ButtonElement<ChooseControlsPanelElement, ChooseControlsPanelElementEnum>(p, ChooseControlsPanelElementEnum.B_THUMB, 200, 0);
    }

    static void BuildCollectObjectivesPanel(Transform canvas)
    {
        Transform p = Panel<CollectObjectivesPanel>(canvas, "CollectObjectivesPanel");
        // Rows "0".."3": Spaceman, Engineer, Scientist, MiscObject, each with a "Text" child.
        Transform rows = Group<CollectObjectivesPanelElement, CollectObjectivesPanelElementEnum>(p, CollectObjectivesPanelElementEnum.G_OBJECTIVES, 0, 60);
        for (int i = 0; i < 4; i++)
        {
            GameObject row = Child(rows, i.ToString(), 0, -60 * i);
            Child(row.transform, "Text", 40, 0).AddComponent<Text>();
        }
        TextElement<CollectObjectivesPanelElement, CollectObjectivesPanelElementEnum>(p, CollectObjectivesPanelElementEnum.T_TIMER, 0, -260);
    }

    static void BuildGamePanel(Transform canvas)
    {
        Transform p = Panel<GamePanel>(canvas, "GamePanel");

        // Meters: the bar's fill and the icon beside it.
        ImageElement<GamePanelElement, GamePanelElementEnum>(p, GamePanelElementEnum.I_BEAM_COOLDOWN, -500, 320);
        ImageElement<GamePanelElement, GamePanelElementEnum>(p, GamePanelElementEnum.I_BEAM_ICON, -600, 320);
        ImageElement<GamePanelElement, GamePanelElementEnum>(p, GamePanelElementEnum.I_SHIELD, -500, 280);
        ImageElement<GamePanelElement, GamePanelElementEnum>(p, GamePanelElementEnum.I_SHIELD_ICON, -600, 280);
        ImageElement<GamePanelElement, GamePanelElementEnum>(p, GamePanelElementEnum.I_HEALTH, -500, 240);
        ImageElement<GamePanelElement, GamePanelElementEnum>(p, GamePanelElementEnum.I_HEALTH_ICON, -600, 240);

        TextElement<GamePanelElement, GamePanelElementEnum>(p, GamePanelElementEnum.T_LEVEL_TIMER, 0, 320);
        TextElement<GamePanelElement, GamePanelElementEnum>(p, GamePanelElementEnum.T_LEVEL_LEVEL, -80, 280);
        TextElement<GamePanelElement, GamePanelElementEnum>(p, GamePanelElementEnum.T_LEVEL_STAGE, 80, 280);

        // Objective rows 1..3 (Spaceman, Scientist, Engineer): an icon with the count left in it,
        // and three stars.
        GamePanelElementEnum[] rows = { GamePanelElementEnum.G_OBJECTIVE_1, GamePanelElementEnum.G_OBJECTIVE_2, GamePanelElementEnum.G_OBJECTIVE_3 };
        for (int r = 0; r < rows.Length; r++)
        {
            Transform row = Group<GamePanelElement, GamePanelElementEnum>(p, rows[r], 380, 320 - 50 * r);
            GameObject icon = Child(row, "I_Icon", 0, 0);
            icon.AddComponent<Image>();
            Child(icon.transform, "T_Text", 0, 0).AddComponent<Text>();
            for (int s = 1; s <= 3; s++)
            {
                Child(row, "I_Star" + s, 30 + 30 * s, 0).AddComponent<Image>();
            }
        }

        // Objective 4 (misc objects): five slots, one image each.
        Transform misc = Group<GamePanelElement, GamePanelElementEnum>(p, GamePanelElementEnum.G_OBJECTIVE_4, 380, 170);
        for (int i = 0; i < 5; i++)
        {
            Child(misc, "I_Slot" + (i + 1), 40 * i, 0).AddComponent<Image>();
        }

        ButtonElement<GamePanelElement, GamePanelElementEnum>(p, GamePanelElementEnum.B_PAUSE, 600, 320);

        // The thumb stick: the joystick object holds the pad and the thumb; the panel shows and
        // hides the thumb's parent.
        GameObject joystick = Child(p, "Joystick", -460, -200);
        ImageElement<GamePanelElement, GamePanelElementEnum>(joystick.transform, GamePanelElementEnum.I_JOYSTICKPAD, 0, 0);
        GameObject thumb = ImageElement<GamePanelElement, GamePanelElementEnum>(joystick.transform, GamePanelElementEnum.I_JOYSTICKTHUMB, 0, 0);
        thumb.AddComponent<JoystickController>();

        // The control hints (the panel hides them in its Awake).
        ImageElement<GamePanelElement, GamePanelElementEnum>(p, GamePanelElementEnum.I_TILT_CONTROLS, 0, 0);
        ImageElement<GamePanelElement, GamePanelElementEnum>(p, GamePanelElementEnum.I_THUMB_CONTROLS, 0, 0);
    }

    static void BuildPausePanel(Transform canvas)
    {
        Transform p = Panel<PausePanel>(canvas, "PausePanel");
        ButtonElement<PausePanelElement, PausePanelElementEnum>(p, PausePanelElementEnum.B_CLOSE, 300, 200);
        ButtonElement<PausePanelElement, PausePanelElementEnum>(p, PausePanelElementEnum.B_RESUME, 0, 100);
        ButtonElement<PausePanelElement, PausePanelElementEnum>(p, PausePanelElementEnum.B_EXIT, 0, 20);
        ButtonElement<PausePanelElement, PausePanelElementEnum>(p, PausePanelElementEnum.B_SOUND, 0, -60);
        ButtonElement<PausePanelElement, PausePanelElementEnum>(p, PausePanelElementEnum.B_MUSIC, 0, -140);
        ButtonElement<PausePanelElement, PausePanelElementEnum>(p, PausePanelElementEnum.B_MOVEMENT, 0, -220);
    }

    static void BuildStageEndedPanel(Transform canvas)
    {
        Transform p = Panel<StageEndedPanel>(canvas, "StageEndedPanel");

        // The dimming backdrop first, so everything else lies over it.
        ImageElement<StageEndedPanelElement, StageEndedPanelElementEnum>(p, StageEndedPanelElementEnum.I_COLLIDER, 0, 0);
        ImageElement<StageEndedPanelElement, StageEndedPanelElementEnum>(p, StageEndedPanelElementEnum.I_STATUS, 0, 260);

        // One row per StageObjectiveType after None, in the enum's order.
        Transform rows = Group<StageEndedPanelElement, StageEndedPanelElementEnum>(p, StageEndedPanelElementEnum.G_OBJECTIVES, 0, 150);
        StageObjectiveType[] types = (StageObjectiveType[])Enum.GetValues(typeof(StageObjectiveType));
        for (int i = 1; i < types.Length; i++)
        {
            GameObject row = Child(rows, types[i].ToString(), 0, -70 * (i - 1));
            Child(row.transform, "I_Fg", 0, 0).AddComponent<Image>();
            Child(row.transform, "I_Icon", -260, 0).AddComponent<Image>();
            Child(row.transform, "I_Tick", 260, 0).AddComponent<Image>();
            Child(row.transform, "I_Cross", 260, 0).AddComponent<Image>();
            Child(row.transform, "I_Star1", 20, 0).AddComponent<Image>();
            Child(row.transform, "I_Star2", 100, 0).AddComponent<Image>();
            Child(row.transform, "I_Star3", 220, 0).AddComponent<Image>();
        }

        ButtonElement<StageEndedPanelElement, StageEndedPanelElementEnum>(p, StageEndedPanelElementEnum.B_REPLAY_STAGE, -80, -260);
        ButtonElement<StageEndedPanelElement, StageEndedPanelElementEnum>(p, StageEndedPanelElementEnum.B_BACK_TO_LEVELS, 0, -260);
        ButtonElement<StageEndedPanelElement, StageEndedPanelElementEnum>(p, StageEndedPanelElementEnum.B_NEXT_STAGE, 80, -260);

        // The "to be continued" screen carries its own two buttons (the panel hides it in Awake).
        GameObject end = ImageElement<StageEndedPanelElement, StageEndedPanelElementEnum>(p, StageEndedPanelElementEnum.I_TO_BE_CONTINUED, 0, 0);
        ButtonElement<StageEndedPanelElement, StageEndedPanelElementEnum>(end.transform, StageEndedPanelElementEnum.B_TO_BE_CONTINUED_MENU, -80, -260);
        ButtonElement<StageEndedPanelElement, StageEndedPanelElementEnum>(end.transform, StageEndedPanelElementEnum.B_TO_BE_CONTINUED_RETRY, 80, -260);
    }

    // ------------------------------------------------------------------ helpers

    /// <summary>A new active object under parent at a local position.</summary>
    static GameObject Child(Transform parent, string name, float x, float y)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent);
        go.transform.localPosition = new Vector3(x, y, 0f);
        go.transform.localRotation = Quaternion.identity;
        go.transform.localScale = Vector3.one;
        return go;
    }

    /// <summary>A full-screen panel under the Canvas with its panel script; active at load.</summary>
    static Transform Panel<TPanel>(Transform canvas, string name) where TPanel : Component
    {
        GameObject go = Child(canvas, name, 0, 0);
        go.AddComponent<TPanel>();
        return go.transform;
    }

    /// <summary>An element object named after its enum value, carrying the element component.</summary>
    static GameObject Element<TElement, TEnum>(Transform parent, TEnum value, float x, float y) where TElement : MyElement<TEnum>
    {
        GameObject go = Child(parent, value.ToString(), x, y);
        go.AddComponent<TElement>().element = value;
        return go;
    }

    /// <summary>A button element: an Image and a Button on one object, as Unity's buttons are.</summary>
    static GameObject ButtonElement<TElement, TEnum>(Transform parent, TEnum value, float x, float y) where TElement : MyElement<TEnum>
    {
        GameObject go = Element<TElement, TEnum>(parent, value, x, y);
        go.AddComponent<Image>();
        go.AddComponent<Button>();
        return go;
    }

    static GameObject ImageElement<TElement, TEnum>(Transform parent, TEnum value, float x, float y) where TElement : MyElement<TEnum>
    {
        GameObject go = Element<TElement, TEnum>(parent, value, x, y);
        go.AddComponent<Image>();
        return go;
    }

    static GameObject TextElement<TElement, TEnum>(Transform parent, TEnum value, float x, float y) where TElement : MyElement<TEnum>
    {
        GameObject go = Element<TElement, TEnum>(parent, value, x, y);
        go.AddComponent<Text>();
        return go;
    }

    /// <summary>A GetGameObject element: no Button, Image or Text on it, only children.</summary>
    static Transform Group<TElement, TEnum>(Transform parent, TEnum value, float x, float y) where TElement : MyElement<TEnum>
    {
        return Element<TElement, TEnum>(parent, value, x, y).transform;
    }
}
