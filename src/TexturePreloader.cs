/*
 * Puts a black cube in front of the gameplay camera, then brings one element of every object pool
 * into view before removing the cube and calling back. Awake waits for GameplayController to
 * exist, because the cube is parented to its camera. CacheTextures runs the preload, removes the
 * cover without a fade, then invokes onComplete. The cover must already exist by then, since
 * FadeDestroyCover reads its renderer.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;

public class TexturePreloader : MonoBehaviour
{
    public Material cookShaderCover;

    GameObject cameraCoverObject;

    void Awake()
    {
        StartCoroutine(CreateCoverWhenPossible());
    }

    IEnumerator CreateCoverWhenPossible()
    {
        while(GameplayController.Instance == null)
        {
            yield return null;
        }
        CreateCameraCoverPlane();
    }

    public void CacheTextures(ObjectPool pool, System.Action onComplete)
    {
        StartCoroutine(CacheTexturesCR(onComplete, pool));
    }

    IEnumerator FadeDestroyCover(float fadeLength = 1)
    {
        Material mat = cameraCoverObject.GetComponent<Renderer>().sharedMaterial;
        mat.SetColor("_Color", new Color(0, 0, 0, 1));

        if (fadeLength > 0)
        {
            Color color = new Color(0, 0, 0, 1);
            // Alpha falls by deltaTime / fadeLength each frame, so fadeLength 1 takes about one
            // second; with fadeLength 0 the loop is skipped and the cover is removed at once.
            while (color.a > 0)
            {
                color.a -= Time.deltaTime * 1 / fadeLength;
                mat.SetColor("_Color", color);
                yield return null;
            }
        }
        DestroyCameraCoverPlane();

    }

    void CreateCameraCoverPlane()
    {
        cameraCoverObject = GameObject.CreatePrimitive(PrimitiveType.Cube);
        cameraCoverObject.GetComponent<Renderer>().material = cookShaderCover;

        cookShaderCover.SetColor("_Color", new Color(0, 0, 0, 1));

        cameraCoverObject.transform.parent = GameplayController.Instance.ProCameraController.transform;
        // Pool objects are later placed at this same local depth of 0.6 in front of the camera.
        cameraCoverObject.transform.localPosition = new Vector3(0, 0, 0.6f);
        cameraCoverObject.transform.localRotation = Quaternion.identity;

        cameraCoverObject.transform.localEulerAngles += new Vector3(0, 0, 180);

        cameraCoverObject.transform.localScale = (Vector3.one * 3).MaskMultiply(1, 1, 0.1f);
        cameraCoverObject.layer = 0;
    }

    void DestroyCameraCoverPlane()
    {
        if (cameraCoverObject)
        {
            Destroy(cameraCoverObject);
        }
        // The reference is cleared even when the object was already destroyed, so later checks
        // treat the cover as gone.
        cameraCoverObject = null;
    }

    IEnumerator CacheTexturesCR(System.Action onComplete, ObjectPool pool)
    {
        // Each step is awaited, so the cover is removed only after every batch is done, and
        // onComplete runs last.
        yield return StartCoroutine(PreloadAllPoolItems(pool));

        yield return StartCoroutine(FadeDestroyCover(0));

        onComplete.InvokeSafe();
    }

    IEnumerator PreloadAllPoolItems(ObjectPool objectPool)
    {
        int counter = 0;

        int objectsToInstantiateOneFrame = 10;
        float instantiatexOffset = 0.1f;

        GameObject[] objectInstantiated = new GameObject[objectsToInstantiateOneFrame];

        foreach (KeyValuePair<GameObject, ObjectPool.AdvancedObjectPool> aop in objectPool.Pools)
        {
            // One element is taken from each pool and removed from it, so the object is owned here
            // and destroyed below rather than returned.
            objectInstantiated[counter] = aop.Value.GetNextElement();

            aop.Value.RemoveElementFromPool(objectInstantiated[counter]);

            objectInstantiated[counter].transform.parent = GameplayController.Instance.ProCameraController.transform;
            // Objects in a batch are spaced 0.1 apart along the camera's x axis at the cover's
            // depth; the sixth in a batch sits at x 0.5.
            objectInstantiated[counter].transform.localPosition = new Vector3(instantiatexOffset * counter, 0, 0.6f);

            ActivateAllChildrenUnderTransform(objectInstantiated[counter].transform);

            // Post-increment means the check sees the old value, so a batch flushes after its
            // tenth object (old counter 9). The loop then waits one frame with all ten active
            // before destroying them.
            if (counter++ >= objectsToInstantiateOneFrame - 1)
            {
                counter = 0;

                yield return null;

                for (int i = 0; i < objectsToInstantiateOneFrame; i++)
                {
                    if (objectInstantiated[i] != null)
                    {
                        Destroy(objectInstantiated[i]);
                        objectInstantiated[i] = null;
                    }
                }
            }
        }

        // Destroys the last partial batch without waiting a frame; with 23 pools, that is the
        // final 3 objects.
        for (int i = 0; i < objectsToInstantiateOneFrame; i++)
        {
            if (objectInstantiated[i] != null)
            {
                Destroy(objectInstantiated[i]);
                objectInstantiated[i] = null;
            }
        }
    }

    void ActivateAllChildrenUnderTransform(Transform trans)
    {
        // Activates every object in the subtree. Each parent is activated before its children are
        // checked, so inactive children are switched on as well.
        if (!trans.gameObject.activeInHierarchy)
        {
            trans.gameObject.SetActive(true);
        }

        for (int i = 0; i < trans.childCount; i++)
        {
            ActivateAllChildrenUnderTransform(trans.GetChild(i));
        }
    }
}
