/*
 * Lets the player type a code and sends it to the BeldeTec backend as a RedeemItemRequest. While a
 * request is pending, _isRedeeming blocks further sends and swaps the button label for a loading
 * indicator. The reply closes the dialog if it is still the active view. On success it shows the
 * unlocked store items and reloads player progress; on failure it shows an error message.
 */
using BeldeTec.Core;
using System.Collections.Generic;
using UnityEngine;

public class RedeemDialog : BaseMenuView
{
    public UILabel labelInputField;

    public UIInput inputRedeem;

    public UISelectableWidget buttonRedeem;

    public GameObject loading;
    
    public GameObject labelRedeem;

    /// <summary>
    /// True from sending a request until its response arrives.
    /// </summary>
    private bool _isRedeeming;

    public override void Show(bool fromHistory)
    {
        base.gameObject.SetActive(true);
        base.Show(fromHistory);

        buttonRedeem.OnButtonClick += ButtonRedeem_OnButtonClick;
        
        // Returning from history keeps the typed code; only a fresh open clears it.
        if (!fromHistory)
        {
            if (inputRedeem)
            {
                inputRedeem.value = string.Empty;
            }
            
            UpdateLoading();
        }
    }

    void InputRedeem_OnSelectChangeEvent(bool obj)
    {
    }

    void ConsoleInterface_OnVirtualKeyboardInput(string obj)
    {
        inputRedeem.value = obj;
        // Moves focus off the text field onto the redeem button once virtual keyboard text
        // arrives.
        RemoveSelection( mainPlayerIndex, inputRedeem.gameObject.GetComponent<UISelectableTextField>(), true );
        SetSelectedObject(mainPlayerIndex, buttonRedeem);
    }

    public override void Hide(bool isInHistory)
    {
        buttonRedeem.OnButtonClick -= ButtonRedeem_OnButtonClick;

        base.Hide(isInHistory);

        gameObject.SetActive(false);
    }

    public override bool IsVisible()
    {
        return gameObject.activeSelf;
    }
    
    #region Loading
    
    void UpdateLoading()
    {
        loading.SetActive(_isRedeeming);
        labelRedeem.SetActive(!_isRedeeming);
    }
    #endregion
    
    #region Buttons callbacks
    void ButtonRedeem_OnButtonClick(UISelectableWidget arg1, int arg2)
    {
        if ( !inputRedeem || _isRedeeming)
        {
            return;
        }
        
        string code = inputRedeem.value;
        if ( code != null )
        {
            // Surrounding whitespace is dropped, so "  AB12 " is sent as "AB12"; a code that is
            // empty after trimming sends nothing.
            code = code.Trim();
        }
        
        if ( code != string.Empty)
        {
            // When the API is not available, the click is ignored without feedback.
            if  ( BeldeTecApi.IsAvailable )
            {
                _isRedeeming = true;
                UpdateLoading();
                
                BeldeTecRequest req = new BeldeTecRequest("RedeemItemRequest");
                req.AddString("code", code);
                req.Send( (response) =>
                {
                    _isRedeeming = false;
                    UpdateLoading();

                    if (BaseMenuController<MainMenuController>.Instance.GetActiveView() == this)
                    {
                        BaseMenuController<MainMenuController>.Instance.PreviousView();
                    }
                    
                    if ( response.GetBool("success") )
                    {
                        Singleton<OnlineHelper>.Instance.NeedToRefreshPlayerProgress = true;
                        
                        try
                        {
                            // The response carries the store IDs as a JSON string; a parse or
                            // display failure is logged instead of thrown.
                            List<int> storeIds = JsonHelper.DeserializeObject<List<int>>(response.GetAsString("storeIds"));
                            Singleton<StoreManager>.Instance.ShowReceivedUnlocks(storeIds);
                        }
                        catch (System.Exception e)
                        {
                            Debug.LogError(e);
                        }
                        finally
                        {
                            // Sits in finally so progress reloads even when showing the unlocks
                            // fails.
                            Singleton<OnlineHelper>.Instance.ReloadPlayerProgressFromServer(); // reload data cached on the client with that returned from the request result
                        }
                    }
                    else
                    {
                        BaseMenuController<MainMenuController>.Instance.ShowMessageDialog(Localization.Get("REDEEM_CODE_ERROR"), true);
                    }
                });
            }
        }
    }
    #endregion
}
