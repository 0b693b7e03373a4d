using System.Collections;
using UnityEngine;

// A tabview is a menu of the SettingsMenu that has a series of options. The tabview also has different UI elements, like sliders, buttons or toogles.
// Basically this is each one of the independent panels that switch appearance when you change the tab on the lefthand side of the menu.
public class TabView : MonoBehaviour {

    protected bool isVisible = false;
    protected BaseMenuView parentMenuView;

    /// <summary>
    /// The menu player, as BaseMenuView.mainPlayerIndex.
    /// </summary>
    protected static int mainPlayerIndex {
        get { return BaseMenuView.mainPlayerIndex; }
    }

    public bool IsVisible {
        get { return isVisible; }
    }

    private bool initialized = false;
    /// <summary>
    /// Runs once; settings are loaded before the UI, so InitUI can read them.
    /// </summary>
    public void Init(BaseMenuView parentMenu) {
        if (!initialized) {
            parentMenuView = parentMenu;
            InitSettings();
            InitUI();
            initialized = true;
        }

    }

    protected virtual void InitSettings() { }

    protected virtual void InitUI() { }

    public virtual void Refresh() { }

    protected void SetSelectedWidget(UISelectableWidget selectableWidget) {
        GameModeHandler.ActiveMenuController.GetActiveView().SetSelectedObject(BaseMenuView.mainPlayerIndex, selectableWidget, true);
    }

    public virtual void Show() {

        gameObject.SetActive(true);
        isVisible = true;
        // First-element selection waits one frame so the newly activated children are found and
        // enabled.
        StartCoroutine(SelectFirstTabElementDelayedCR());
        Refresh();
    }

    IEnumerator SelectFirstTabElementDelayedCR() {
        yield return null;

        UISelectableWidget[] camerasOptions = GetComponentsInChildren<UISelectableWidget>();

        for (int i = 0, iMax = camerasOptions.Length; i < iMax; i++) {
            UISelectableWidget option = camerasOptions[i];
            // Picks the first enabled selectable widget in child order and resets its scroll view.
            if (option && option.IsEnabled) {
                if (option.ScrollView) {
                    option.ScrollView.ResetPosition();
                }
                parentMenuView.SetSelectedObject(BaseMenuView.mainPlayerIndex, option, true);
                break;
            }
        }
    }

    /// <summary>
    /// The callback is ignored here; subclasses that delay the hide must call it themselves.
    /// </summary>
    public virtual void Hide(System.Action onHideDelayed) {
        isVisible = false;
        UISelectableWidget selectedObject = parentMenuView.GetSelectedObject(BaseMenuView.mainPlayerIndex, 0);
        if (selectedObject) {
            parentMenuView.RemoveSelection(BaseMenuView.mainPlayerIndex, selectedObject, true);
        }
        gameObject.SetActive(false);
    }

    protected virtual void OnDestroy() { }

    /// <summary>
    /// Position of key among the enum names, or -1 when it is absent. It matches enum values only
    /// while they run 0, 1, 2 in declaration order.
    /// </summary>
    protected int IndexOf(string key, System.Type enumType) {
        string[] names = System.Enum.GetNames(enumType);
        for (int i = 0, iMax = names.Length; i < iMax; i++) {
            if (names[i] == key)
                return i;
        }
        return -1;
    }
}
