/*
 * Feeds a smear shader the tracked transform's current position together with a position from
 * several frames earlier, using a queue as a delay line.
 */
using System.Collections.Generic;
using UnityEngine;

public class SmearEffect : MonoBehaviour
{
    public CharacterMaterialFXSmear characterMaterialFXSmear;
    private Queue<Vector3> _recentPositions = new Queue<Vector3>();

    private int frameLag = 6;

    public int FrameLag
    {
        get { return frameLag; }
        set { frameLag = value; }
    }

    public Transform TransformSmearPositionBasedOn { get; set; }

    public void ResetPositions()
    {
        // Clearing the queue and setting both shader positions to the current one removes any
        // stretch.
        _recentPositions.Clear();
        if (TransformSmearPositionBasedOn != null)
        {
            characterMaterialFXSmear.SetVectorValueOnAllMeshes("_PrevPosition", TransformSmearPositionBasedOn.position);
            characterMaterialFXSmear.SetVectorValueOnAllMeshes("_Position", TransformSmearPositionBasedOn.position);
        }
    }

    private void LateUpdate()
    {
        if (TransformSmearPositionBasedOn != null)
        {
            // With frameLag 6, the first dequeue happens on the eighth call and returns the
            // position enqueued seven calls earlier; after that the queue stays at seven entries.
            if (_recentPositions.Count > frameLag)
            {
                characterMaterialFXSmear.SetVectorValueOnAllMeshes("_PrevPosition", _recentPositions.Dequeue());
            }

            characterMaterialFXSmear.SetVectorValueOnAllMeshes("_Position", TransformSmearPositionBasedOn.position);
            _recentPositions.Enqueue(TransformSmearPositionBasedOn.position);
        }
    }
}
