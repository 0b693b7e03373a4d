/*
 * Caches the UITexture and UILabel on the same GameObject, so code that builds option entries can
 * fill in each entry's icon and text.
 */
using UnityEngine;

public class CharacterOptionValue : MonoBehaviour
{
    [HideInInspector]
    public int itemIndex;
    [HideInInspector]
    public UITexture itemTexture;
    [HideInInspector]
    public UILabel itemLabel;
    [HideInInspector]
    public string itemLocalizationKey;

    void Awake()
    {
        itemTexture = GetComponent<UITexture>();
        itemLabel = GetComponent<UILabel>();
    }
}
