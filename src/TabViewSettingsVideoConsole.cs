/*
 * Provides the console video tab, with two optional toggles, 4K output and motion blur, that write
 * straight into the shared GraphicsSettings. Each toggle change saves immediately while the tab is
 * visible. The 4K toggle also applies the settings at once, while motion blur is only stored.
 * While the tab is hidden, updates to the settings from elsewhere are copied back into the
 * toggles.
 */
using System;

public class TabViewSettingsVideoConsole : TabViewSaveChanges
{
    public UIOptionsButton resolution4K;
    public UIOptionsButton motionBlur;
    private GraphicsSettings _graphicsSettings;

    protected override void InitSettings()
    {
    }

    protected override void InitUI()
    {
        _graphicsSettings = GameSettings.CurrentSettings.GraphicsSettings;

        // Both toggles are optional; each is wired only when assigned. Convert.ToInt32 turns the
        // bool into option 1 (true) or 0 (false).
        if (resolution4K)
        {
            resolution4K.OnOptionChanged += Resolution4K_OnOptionChanged;
            resolution4K.SetCurrentOption(System.Convert.ToInt32(_graphicsSettings.use4K), true);
        }

        if (motionBlur)
        {
            motionBlur.OnOptionChanged += MotionBlur_OnOptionChanged;
            motionBlur.SetCurrentOption(System.Convert.ToInt32(_graphicsSettings.advancedGraphicsSettings.effectMotionBlur), true);
        }

        _graphicsSettings.OnSettingUpdated += OnGraphicsSettingsChanged; 
    }

    private void OnGraphicsSettingsChanged()
    {
        // The toggles are refreshed only while the tab is hidden, so the player's own changes on a
        // visible tab are not overwritten.
        if (!IsVisible && _graphicsSettings != null)
        {
            if (resolution4K)
            {
                resolution4K.SetCurrentOption(System.Convert.ToInt32(_graphicsSettings.use4K), true);
            }

            if (motionBlur)
            {
                motionBlur.SetCurrentOption(System.Convert.ToInt32(_graphicsSettings.advancedGraphicsSettings.effectMotionBlur), true);
            }
        }
    }

    public override void Show()
    {
        base.Show();

        // The explicit cast requires the parent to be a SettingsMenuView or null. Hiding the hint
        // makes the menu ignore ResetInput on this tab.
        var settingsMenuView = (SettingsMenuView)parentMenuView;
        if (settingsMenuView)
        {
            settingsMenuView.inputTipResetToDefaults.gameObject.SetActive(false);
        }
    }

    protected override void OnDestroy()
    {
        if (resolution4K)
        {
            resolution4K.OnOptionChanged -= Resolution4K_OnOptionChanged;
        }

        if (motionBlur)
        {
            motionBlur.OnOptionChanged -= MotionBlur_OnOptionChanged;
        }        

        if (_graphicsSettings != null)
        {
            _graphicsSettings.OnSettingUpdated -= OnGraphicsSettingsChanged;
        }
    }

    public override void SaveChanges()
    {
        // Only the visible tab marks the shared settings as changed; when hidden this does
        // nothing.
        if (IsVisible)
        {
            GameSettings.CurrentSettings.GraphicsSettings.MarkedChanged(true);
        }
    }

    private void Resolution4K_OnOptionChanged(int idx, string name)
    {
        // Convert.ToBoolean maps option 0 to false and any other index to true. The settings are
        // applied before they are marked changed.
        _graphicsSettings.use4K = Convert.ToBoolean(idx);
        _graphicsSettings.ApplySettings();
        SaveChanges();
    }

    private void MotionBlur_OnOptionChanged(int idx, string name)
    {
        // Stored and marked changed, but ApplySettings is not called here.
        _graphicsSettings.advancedGraphicsSettings.effectMotionBlur = Convert.ToBoolean(idx);
        SaveChanges();
    }
}
