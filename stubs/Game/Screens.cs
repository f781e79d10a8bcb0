/*
 * Stand-in for the game's own menu code (Assembly-CSharp): the UI manager, its screens and the main
 * menu's MenuManager. Not the real game: there is no gameplay, and Play only opens the pause menu.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static class Main
{
    public static UIManager UIManager;
}

/// Shows one screen at a time; Show can remember the screen it hides, for CloseCurrentUIScreen
/// to go back to. Both act only on the screens in allScreens.
public class UIManager : MonoBehaviour
{
    public List<UIScreenUGUI> allScreens = new List<UIScreenUGUI>();
    public UIScreenUGUI currentScreen;
    [NonSerialized] private readonly Stack<UIScreenUGUI> previous = new Stack<UIScreenUGUI>();

    private void Awake()
    {
        Main.UIManager = this;
        allScreens.AddRange(FindObjectsByType<UIScreenUGUI>(FindObjectsInactive.Include, FindObjectsSortMode.None));
    }

    public void Show(UIScreenUGUI screen, bool rememberPrevious)
    {
        if (!allScreens.Contains(screen)) return;
        if (currentScreen != null)
        {
            currentScreen.Hide();
            if (rememberPrevious) previous.Push(currentScreen);
        }
        currentScreen = screen;
        screen.Show();
    }

    /// The game's back action.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CloseCurrentUIScreen()
    {
        if (!allScreens.Contains(currentScreen) || previous.Count == 0) return;
        currentScreen.Hide();
        currentScreen = previous.Pop();
        currentScreen.Show();
    }
}

/// A screen whose panel, rootTransform, lies outside the screen's own object.
public class UIScreenUGUI : MonoBehaviour
{
    public RectTransform rootTransform;

    public void Show() => rootTransform.gameObject.SetActive(true);

    public void Hide() => rootTransform.gameObject.SetActive(false);
}

public class UIMenuScreenUGUI : UIScreenUGUI
{
    public List<Selectable> buttons = new List<Selectable>();
}

public class StartMenuUGUI : UIMenuScreenUGUI
{
    public Button playButton;
    public Button progressButton;
    public Button settingsButton;
    public Button creditsButton;
    public UIScreenUGUI pauseScreen;
    public UIScreenUGUI settingsScreen;
    public UIScreenUGUI creditsScreen;

    private void Awake() => RegisterCallbacks();

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void RegisterCallbacks()
    {
        playButton.onClick.AddListener(() => Main.UIManager.Show(pauseScreen, true));
        settingsButton.onClick.AddListener(() => Main.UIManager.Show(settingsScreen, true));
        creditsButton.onClick.AddListener(() => Main.UIManager.Show(creditsScreen, true));
    }
}

public class PauseScreenUGui : UIMenuScreenUGUI
{
    public Button resumeButton;
    public Button progressButton;
    public Button settingsButton;
    public Button mainMenuButton;
    public UIScreenUGUI settingsScreen;
    public UIScreenUGUI startScreen;

    private void Awake() => RegisterCallbacks();

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void RegisterCallbacks()
    {
        resumeButton.onClick.AddListener(() => Main.UIManager.CloseCurrentUIScreen());
        settingsButton.onClick.AddListener(() => Main.UIManager.Show(settingsScreen, true));
        mainMenuButton.onClick.AddListener(() => Main.UIManager.Show(startScreen, false));
    }
}

public class SettingsMenuUGUI : UIMenuScreenUGUI
{
    public Toggle toggleFullscreen;
    public Toggle toggleCameraMotion;
    public Toggle toggleFastMode;
    public Toggle toggleShowTutorialsAgain;
    public Button backButton;

    private void Awake() => RegisterCallbacks();

    private void RegisterCallbacks() => backButton.onClick.AddListener(() => Main.UIManager.CloseCurrentUIScreen());
}

public class CreditsScreenUGUI : UIMenuScreenUGUI
{
    public Button m_BackButton;

    private void Awake() => RegisterCallbacks();

    private void RegisterCallbacks() => m_BackButton.onClick.AddListener(() => Main.UIManager.CloseCurrentUIScreen());
}

public class MenuManager : MonoBehaviour
{
    public bool isInitScene;
    public TextMeshProUGUI versionNumberText;
    public GameObject menuButtons;

    public void PlayConfirmSFX() => Console.WriteLine("(sound: confirm)");

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Start() => versionNumberText.text = "v" + GameScene.Version;
}
