/*
 * Lays out children as a UIGrid does, then slants the column by shifting each child left in
 * proportion to its row, by tan(angle) times the row index times cellHeight.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIGridAngled : UIGrid
{
    public float angle = 6.5f;

    protected override void ResetPosition(List<Transform> list)    // Repositions the grid
    {
        base.ResetPosition(list);

        float offsetX = 0;
        for (int i = 0, imax = list.Count; i < imax; ++i)
        {
            Transform t = list[i];
            Vector3 v = t.localPosition;
            // With the default 6.5 degrees and a cellHeight of 100, row 2 shifts left by about
            // 0.114 * 2 * 100 = 22.8.
            offsetX = Mathf.Tan(angle * Mathf.Deg2Rad) * i * cellHeight;

            v = new Vector3(v.x - offsetX, v.y, v.z);
            t.localPosition = v;
        }
    }

    [ContextMenu("Execute")]
    public override void Reposition()
    {
        base.Reposition();
    }
}
