/*
 * Stand-in for the game's menu scene, built in code: one canvas with the version label, the panels
 * of the start menu, pause menu, settings and credits, their screens, the UI manager, the menu
 * manager and the event system. Not the real game: no scene file and no art.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class GameScene
{
    public const string Version = "0.9.1";

    /// Builds the scene inactive, then activates it, so every behaviour wakes with its fields set.
    public static GameObject Build()
    {
        GameObject canvas = new GameObject("Canvas", typeof(RectTransform), typeof(Canvas));
        canvas.SetActive(false);
        ((RectTransform)canvas.transform).sizeDelta = new Vector2(1920f, 1080f);

        GameObject systems = Child(canvas, "Systems", 0f, 0f);
        UIManager ui = systems.AddComponent<UIManager>();
        systems.AddComponent<EventSystem>();
        MenuManager menu = systems.AddComponent<MenuManager>();
        menu.versionNumberText = Text(canvas, "VersionNumber", "", 28f);

        GameObject startPanel = Child(canvas, "MenuButtons", 400f, 500f);
        StartMenuUGUI start = Screen<StartMenuUGUI>(canvas, "StartMenu", startPanel);
        start.playButton = Button(startPanel, "Play");
        start.progressButton = Button(startPanel, "Progress");
        start.settingsButton = Button(startPanel, "Settings");
        start.creditsButton = Button(startPanel, "Credits");
        start.buttons.AddRange(new Selectable[] { start.playButton, start.progressButton, start.settingsButton, start.creditsButton });
        menu.menuButtons = startPanel;

        GameObject pausePanel = Child(canvas, "PausePanel", 400f, 600f);
        Text(pausePanel, "Title", "Paused", 64f);
        PauseScreenUGui pause = Screen<PauseScreenUGui>(canvas, "PauseMenu", pausePanel);
        pause.resumeButton = Button(pausePanel, "Resume");
        pause.progressButton = Button(pausePanel, "Progress");
        pause.settingsButton = Button(pausePanel, "Settings");
        pause.mainMenuButton = Button(pausePanel, "Main menu");
        pause.buttons.AddRange(new Selectable[] { pause.resumeButton, pause.progressButton, pause.settingsButton, pause.mainMenuButton });

        GameObject settingsPanel = Child(canvas, "SettingsPanel", 1000f, 800f);
        Text(settingsPanel, "Title", "Settings", 64f);
        SettingsMenuUGUI settings = Screen<SettingsMenuUGUI>(canvas, "SettingsMenu", settingsPanel);
        settings.toggleFullscreen = Toggle(settingsPanel, "Fullscreen", true);
        settings.toggleCameraMotion = Toggle(settingsPanel, "Camera motion", true);
        settings.toggleFastMode = Toggle(settingsPanel, "Fast mode", false);
        settings.toggleShowTutorialsAgain = Toggle(settingsPanel, "Show tutorials again", false);
        settings.backButton = Button(settingsPanel, "Back");

        // The credits: a title, a scroll view inside a frame, its texts of three sizes, a vertical
        // scrollbar on the view's right edge and a Back button.
        GameObject creditsPanel = Child(canvas, "CreditsPanel", 1200f, 900f);
        Text(creditsPanel, "Title", "Credits", 64f);
        GameObject frame = Child(creditsPanel, "Frame", 800f, 700f);
        GameObject view = Child(frame, "ScrollView", 820f, 700f);
        GameObject content = Child(Child(view, "Viewport", 800f, 700f), "Content", 0f, 300f);
        RectTransform contentRect = (RectTransform)content.transform;
        contentRect.anchorMin = new Vector2(0f, 1f);
        contentRect.anchorMax = new Vector2(1f, 1f);
        contentRect.pivot = new Vector2(0.5f, 1f);
        content.AddComponent<VerticalLayoutGroup>();
        content.AddComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;
        Text(content, "Team", "The Team", 48f);
        Text(content, "CreditsText", "Design: Aino Koski\nCode: Ilmari Laine\nMusic: Saga Virta", 36f);
        Text(content, "Thanks", "Thank you for playing!", 24f);
        GameObject bar = Child(view, "Scrollbar", 20f, 0f);
        RectTransform barRect = (RectTransform)bar.transform;
        barRect.anchorMin = new Vector2(1f, 0f);
        barRect.anchorMax = new Vector2(1f, 1f);
        barRect.pivot = new Vector2(1f, 0.5f);
        ScrollRect scroll = view.AddComponent<ScrollRect>();
        scroll.content = contentRect;
        scroll.verticalScrollbar = bar.AddComponent<Scrollbar>();
        CreditsScreenUGUI credits = Screen<CreditsScreenUGUI>(canvas, "CreditsScreen", creditsPanel);
        credits.m_BackButton = Button(creditsPanel, "Back");
        credits.buttons.Add(credits.m_BackButton);

        start.pauseScreen = pause;
        start.settingsScreen = settings;
        start.creditsScreen = credits;
        pause.settingsScreen = settings;
        pause.startScreen = start;
        pausePanel.SetActive(false);
        settingsPanel.SetActive(false);
        creditsPanel.SetActive(false);
        ui.currentScreen = start;

        canvas.SetActive(true);
        return canvas;
    }

    private static GameObject Child(GameObject parent, string name, float width, float height)
    {
        GameObject go = new GameObject(name, typeof(RectTransform));
        go.transform.SetParent(parent.transform, false);
        ((RectTransform)go.transform).sizeDelta = new Vector2(width, height);
        return go;
    }

    private static TextMeshProUGUI Text(GameObject parent, string name, string text, float size)
    {
        TextMeshProUGUI label = Child(parent, name, 600f, size * 1.2f).AddComponent<TextMeshProUGUI>();
        label.text = text;
        label.fontSize = size;
        return label;
    }

    private static Button Button(GameObject parent, string label)
    {
        GameObject go = Child(parent, label + "Button", 300f, 60f);
        Text(go, "Label", label, 40f);
        return go.AddComponent<Button>();
    }

    // A label, and beside it the checkbox.
    private static Toggle Toggle(GameObject parent, string label, bool isOn)
    {
        GameObject row = Child(parent, label + "Row", 800f, 60f);
        Text(row, "Label", label, 36f);
        Toggle toggle = Child(row, "Toggle", 40f, 40f).AddComponent<Toggle>();
        toggle.SetIsOnWithoutNotify(isOn);
        return toggle;
    }

    private static T Screen<T>(GameObject canvas, string name, GameObject panel) where T : UIScreenUGUI
    {
        T screen = Child(canvas, name, 0f, 0f).AddComponent<T>();
        screen.rootTransform = (RectTransform)panel.transform;
        return screen;
    }
}
