/*
 * Drives a level select button's look from its StageInfo or its random flag; assigning either
 * property reruns UpdateLook. A stage shows its thumbnail, localized name and highlight color,
 * while random shows a localized label and stays enabled. LevelInfo must be set before RandomStage
 * is set to false, because that path reads it.
 */
using System;
using UnityEngine;
using Com.LuisPedroFonseca.ProCamera2D;

public class UIButtonLevelSelect : UISelectableWidget {
    public UITexture texture;
    public UILabel labelStageName;
    public UIWidget widgetHighlight;

    private StageInfo _levelInfo;

    private bool _randomStage;

    public bool RandomStage {
        get {
            return _randomStage;
        }
        set {
            _randomStage = value;
            UpdateLook();
        }
    }

    public StageInfo LevelInfo {
        get {
            return this._levelInfo;
        }
        set {
            this._levelInfo = value;
            UpdateLook();
        }
    }

    private void UpdateLook() {
        if (!RandomStage) {
            texture.mainTexture = this._levelInfo.levelSelectLargeThumb;
            labelStageName.text = Localization.Get(this._levelInfo.displayName);
            widgetHighlight.color = this._levelInfo.levelSelectHighlight;
            // The stage is enabled when the main player's progress unlocks it in the store or its
            // store ID is in the merged unlocked list.
            SetEnabled(Singleton<StoreManager>.Instance.IsItemUnlocked(Singleton<MenuSelections>.Instance.MainPlayerProgress, (StoreItem)this._levelInfo) || Singleton<MenuSelections>.Instance.mergedUnlockedCharactersAndScenes.Contains(this._levelInfo.storeID), true, true);
        } else {
            labelStageName.text = Localization.Get("RANDOM");
            SetEnabled(true, false, false);
        }
    }




}
