/*
 * A ScriptableObject asset that holds an array of arbitrary Unity object references.
 */
using UnityEngine;

public class AssetBundleInfo : ScriptableObject
{
    public Object[] references;
}
