using UnityEngine;
    
// This tabview saves the changes when the tab will be hidden (when user changes tab or closes the menu)
public class TabViewSaveChanges : TabView {

    /// <summary>
    /// Changes are saved before the panel is deactivated.
    /// </summary>
    public override void Hide(System.Action onHideDelayed) {
        SaveChanges();
        base.Hide(onHideDelayed);
    }

    public virtual void SaveChanges() { 
        Debug.LogWarning("Changes not saved for : " + name);
    }
    
    public virtual void RevertToDefaults() { 
        Debug.LogWarning("Revert not implemented for: " + name); 
    }
}
