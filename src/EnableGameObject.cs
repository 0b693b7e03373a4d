/*
 * Entry points for main-menu presentation. ShowLogo asks each platform splash screen that is
 * currently active in the hierarchy to show its press-X prompt. EnableGO switches on the effect
 * object assigned in tempFXActivator.
 */
using UnityEngine;

public class EnableGameObject : MonoBehaviour
{
	public Transform fxSpawnPoint;
	public GameObject tempFXActivator;

	public void ShowLogo()
    {
        // With no main menu controller instance, the call does nothing. Several splash screens can
        // receive the prompt if more than one is active.
        if(BaseMenuController<MainMenuController>.Instance)
        {
            if(BaseMenuController<MainMenuController>.Instance.eaSplashScreen.gameObject.activeInHierarchy)
            {
                BaseMenuController<MainMenuController>.Instance.eaSplashScreen.ShowBrawloutPressX();
            }
            if(BaseMenuController<MainMenuController>.Instance.ps4SplashScreen.gameObject.activeInHierarchy)
            {
                BaseMenuController<MainMenuController>.Instance.ps4SplashScreen.ShowBrawloutPressX();
            }
            if(BaseMenuController<MainMenuController>.Instance.xboxOneSplashScreen.gameObject.activeInHierarchy)
            {
                BaseMenuController<MainMenuController>.Instance.xboxOneSplashScreen.ShowBrawloutPressX();
            }
            if(BaseMenuController<MainMenuController>.Instance.switchSplashScreen.gameObject.activeInHierarchy)
            {
                BaseMenuController<MainMenuController>.Instance.switchSplashScreen.ShowBrawloutPressX();
            }
        }
    }
	
	public void EnableGO()
    {
        // This runs before any other check, so tempFXActivator must be assigned whenever EnableGO
        // is called.
        tempFXActivator.SetActive(true);
        
		if(fxSpawnPoint && Singleton<MenuSelections>.Instance && Singleton<MenuSelections>.Instance.MainPlayerSetup != null)
		{
		}
    }
}
