/*
 * Names the X, Y and Z axes, with missing-doc warnings turned off.
 */
#pragma warning disable 1591

public enum AxisType
{
    AxisX,
    AxisY,
    AxisZ
}


#pragma warning restore 1591
