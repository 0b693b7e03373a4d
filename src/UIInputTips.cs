/*
 * Keeps a set of input tip entries showing icons for the current controller type and re-lays them
 * out afterwards. RefreshTipsControllerTypes updates each entry's icon. Then, like Reposition, it
 * starts a coroutine that waits one frame and repositions each entry's own table before the parent
 * table.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class UIInputTips : MonoBehaviour
{
    public List<UIInputMappingEntry> uiInputMappingEntries;

    public void RefreshTipsControllerTypes(ControllerFonts controllerFont)
    {
        int listLength = uiInputMappingEntries.Count;
        for(int i = 0; i < listLength; i++)
        {
            UIInputMappingEntry inputMappingEntry = uiInputMappingEntries[i];
            if(inputMappingEntry)
            {
                inputMappingEntry.UpdateButtonInput(controllerFont);
            }
            else
            {
                Debug.LogError("Missing input tip reference on " + this, gameObject);
            }
        }

        // Unity cannot start coroutines on an inactive object, so the layout pass is skipped while
        // hidden.
        if(gameObject.activeInHierarchy)
        {
            StartCoroutine(RepositionDelayed());
        }
    }

    public void Reposition()
    {
        if(gameObject.activeInHierarchy)
        {
            StartCoroutine(RepositionDelayed());
        }
    }

    IEnumerator RepositionDelayed()
    {
        // Waits one frame after the icon changes before repositioning.
        yield return null;

        for(int i = 0; i < uiInputMappingEntries.Count; i++)
        {
            UIInputMappingEntry inputMappingEntry = uiInputMappingEntries[i];
            if(inputMappingEntry)
            {
                UITable uiTable = inputMappingEntry.GetComponent<UITable>();
                if(uiTable != null)
                {
                    uiTable.Reposition();
                }
            }
            else
            {
                Debug.LogError("Missing input tip reference!", gameObject);
            }
        }

        // The parent table goes last so it arranges the entries after their own tables have been
        // repositioned.
        UITable tableP = GetComponent<UITable>();
        if(tableP)
        {
            tableP.Reposition();
        }
    }
}
