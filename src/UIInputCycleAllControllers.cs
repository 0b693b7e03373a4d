/*
 * Cycles a button prompt through controller fonts. Every updateFrequencySec real seconds it picks
 * a random font from a fixed connected list, skipping the fonts in the joined list, and shows the
 * first mapped button for inputButtonType in that font.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class UIInputCycleAllControllers : MonoBehaviour
{
    public InputButtonType inputButtonType;
    public FontChangerByControls labelInputButton;
    public float updateFrequencySec = 1f;

    List<ControllerFonts> connectedControllers;
    List<ControllerFonts> joinedControllers;
    List<ControllerFonts> availableControllers;
    float lastTimeUpdated = 0f;

    /// <summary>
    /// Both lists are fixed: five connected fonts, with Xbox marked as joined, which leaves four to
    /// choose from.
    /// </summary>
    void Awake()
    {
        connectedControllers = new List<ControllerFonts>();
        joinedControllers = new List<ControllerFonts>();
        availableControllers = new List<ControllerFonts>();

        connectedControllers.Add(ControllerFonts.Keyboard);
        connectedControllers.Add(ControllerFonts.KeyboardSecondary);
        connectedControllers.Add(ControllerFonts.Xbox);
        connectedControllers.Add(ControllerFonts.PS4);
        connectedControllers.Add(ControllerFonts.GameCube);

        joinedControllers.Add(ControllerFonts.Xbox);

        lastTimeUpdated = Time.realtimeSinceStartup;
    }

    [ContextMenu("Refresh Button")]
    public void RefreshButtonForController()
    {
        // Rebuilds the lists and timer through Awake before refreshing, so the context menu also
        // works outside play start.
        Awake();
        UpdateButtonInput();
    }

    public void UpdateButtonInput()
    {
        availableControllers.Clear();

        for (int i = 0; i < connectedControllers.Count; ++i)
        {
            if (!joinedControllers.Contains(connectedControllers[i]))
            {
                availableControllers.Add(connectedControllers[i]);
            }
        }

        // The integer Random.Range excludes its upper bound, so with four available fonts the
        // index is 0 to 3.
        int randomFont = Random.Range(0, availableControllers.Count);
        ControllerFonts font = availableControllers[randomFont];

        List<string> buttonList = ButtonMappings.Button(inputButtonType, font);
        labelInputButton.SetInputButton(buttonList[0], font);

        UITable table = GetComponent<UITable>();
        if (table)
        {
            table.Reposition();
        }
    }

    /// <summary>
    /// Real time since startup keeps the cycle independent of Time.timeScale.
    /// </summary>
    void Update()
    {
        if (Time.realtimeSinceStartup - lastTimeUpdated > updateFrequencySec)
        {
            lastTimeUpdated = Time.realtimeSinceStartup;
            UpdateButtonInput();
        }
    }
}
