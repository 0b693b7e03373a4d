/*
 * Shows a stat name and its value in two labels; SetValue updates only the value label.
 */
using UnityEngine;

public class StatKeyValue : MonoBehaviour
{
    public UILabel labelStat;

    public UILabel labelValue;

    public void SetEntry(string stat, string value)
    {
        labelStat.text = stat;
        labelValue.text = value;
    }

    public void SetValue(string value)
    {
        labelValue.text = value;
    }
}
