/*
 * Lets the player pick a matchmaking region from every MatchmakingRegion value. Show fills the
 * option button with each value's description and the value itself at the same index. It then
 * preselects a region guessed from the server geo data, falling back to the first option. Confirm
 * saves the choice into gameplay settings and platform prefs, returns to the previous view and
 * then invokes onRegionSet; other buttons go to the base view.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// For set Matchmaking Region.
/// </summary>
public class SetRegionDialog : BaseMenuView
{
    public UIOptionsButton matchmakingRegion;

    /// <summary>
    /// Kept across shows until ClearCallback and invoked only on confirm.
    /// </summary>
    public Action onRegionSet;

    public void ClearCallback()
    {
        onRegionSet = null;
    }

    public override void Show(bool fromHistory)
    {
        base.gameObject.SetActive(true);
        base.Show(fromHistory);

        // Load menu options

        if (matchmakingRegion)
        {
            List<string> labels = new List<string>();
            List<object> values = new List<object>();

            foreach (MatchmakingRegion item in Enum.GetValues(typeof(MatchmakingRegion)))
            {
                labels.Add(item.GetDescription());
                values.Add(item);
            }
            
            matchmakingRegion.SetOptions(labels, values);

            // Stays 0 when no server geo data or no country code is available.
            int curIndex = 0;
            
            // Guess currently selected one
            float? svrLatitude = null;
            float? svrLongitude = null;

            if ( Singleton<OnlineHelper>.Instance.ServerGeo != null )
            {
                svrLatitude = Convert.ToSingle( Singleton<OnlineHelper>.Instance.ServerGeo["latitude"] );
                svrLongitude = Convert.ToSingle( Singleton<OnlineHelper>.Instance.ServerGeo["longitude"] );
                var countryCode = Singleton<OnlineHelper>.Instance.ServerGeo["country_code"];
                if ( countryCode != null)
                {
                    MatchmakingRegion guessedRegion = GeoRegion.GetPrimaryRegion(countryCode.ToString(), svrLongitude);
                    // The values are boxed enum members and IndexOf compares with Equals, so the
                    // guessed region matches its entry by value.
                    curIndex = values.IndexOf(guessedRegion);
                }
            }
            
            // set current selected option according to the server
            matchmakingRegion.SetCurrentOption(curIndex);
        }
    }

    public override void Hide(bool isInHistory)
    {
        base.Hide(isInHistory);

        gameObject.SetActive(false);
    }

    public override bool IsVisible()
    {
        return gameObject.activeSelf;
    }

    public override void HandleButtonPress(int playerIndex, MenuInputButton btn)
    {
        if (btn == MenuInputButton.Confirm)
        {
            // Save settings
            GameSettings.CurrentSettings.GameplaySettings.matchmakingRegion = (int)matchmakingRegion.GetCurrentValue();

            GameSettings.CurrentSettings.GameplaySettings.Save(Singleton<MenuSelections>.Instance.MainPlayerSetup.platformData);

            Singleton<MenuSelections>.Instance.MainPlayerSetup.platformData.SavePrefs();

            // Settings are saved before leaving the view, and the callback runs only after leaving
            // it.
            GameModeHandler.ActiveMenuController.PreviousView();

            // Callback is set
            onRegionSet.InvokeSafe();
        }
        else
        {
            base.HandleButtonPress(playerIndex, btn);
        }
    }
}
