/*
 * Holds references to the in-game UI panels and switches between them. The pause menu and the
 * gameplay HUD are always shown as opposites, and the win screen hides the HUD and opens through
 * the in-game menu controller. The first instance to reach Start becomes the static Instance, and
 * OnDestroy releases it only for that same object.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class UIManager : MonoBehaviour {

    private static UIManager _instance;
    public static UIManager Instance { get { return _instance; } }

    public Camera UICamera;

    public PauseMenuManager pauseMenuManager;
    public UIGameplayManager uiGameplayManager;
    public UIWinScreenManager uiWinScreen;

    [Space]
    public TouchInput touchInput;

    void Awake () {
        // The pause menu is hidden in Awake, so it is already off before any Start or
        // TogglePauseMenu call.
        pauseMenuManager.gameObject.SetActive(false);
    }

    void Start () {
        // A second manager does not replace the existing one: it additively loads the MainMenu
        // scene, logs an error and leaves the static reference untouched.
        if (_instance != null) {
            SceneManager.LoadSceneAsync("MainMenu", LoadSceneMode.Additive);
            Debug.LogError("START UI SCENE ");
            return;
        } else {
            _instance = this;
        }
    }

    /// <summary>
    /// Clears the singleton only when this object is the current instance.
    /// </summary>
    void OnDestroy () {
        if (_instance == this) {
            _instance = null;
        }
    }

    public void TogglePauseMenu(bool show) {
        pauseMenuManager.gameObject.SetActive(show);
        uiGameplayManager.gameObject.SetActive(!show);
    }

    public void ShowWinScreen() {
        uiGameplayManager.gameObject.SetActive(false);
        BaseMenuController<InGameMenuController>.Instance.OpenPage(uiWinScreen);
    }
}
