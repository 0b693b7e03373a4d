/*
 * Fills a fixed pool of pre-placed mapping entries with the button names and input icons for one
 * control scheme. Each public Show method builds a list of InputInfo values. AddEntries then
 * writes them into the pool in order through AddEntry, advancing prePopulatedListCurrentIndex, and
 * hides any slots left over. Clear must run before each fill so the index restarts at slot 0.
 * Initialize makes the first Clear happen once, on Awake or on the first Show call, whichever
 * comes first.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class UIInputMappings : MonoBehaviour
{
    public UIGrid gridButtons;
    /// <summary>
    /// Pre-placed entry slots, filled in list order; their count caps how many inputs can be shown.
    /// </summary>
    public List<UIInputMappingEntry> uiInputMappings;

    private bool initialized;

    /// <summary>
    /// Next slot AddEntry will fill; Clear resets it to 0.
    /// </summary>
    private int prePopulatedListCurrentIndex;

    void Awake()
    {
        Initialize();
    }

    void Initialize()
    {
        if(!initialized)
        {
            initialized = true;
            Clear();
        }    
    }

    /// <summary>
    /// Resets the fill position; when no pool list is assigned, it also destroys every child under
    /// the grid.
    /// </summary>
    void Clear()
    {
        prePopulatedListCurrentIndex = 0;
        if(uiInputMappings == null)
        {
            Transform current = gridButtons.transform;
            int childCount = current.childCount;
            for(int i = 0; i < childCount; i++)
            {
                Transform child = current.GetChild(i);
                Destroy(child.gameObject);
            }
        }
    }

    /// <summary>
    /// Inputs beyond the pool size are skipped without error: with 5 slots, a sixth call leaves the
    /// index at 5 and changes nothing. The label key is the upper-cased button name, so "Dodge" is
    /// looked up as "DODGE".
    /// </summary>
    void AddEntry(InputInfo inputInfo)
    {
        if(uiInputMappings.Count > prePopulatedListCurrentIndex)
        {
            uiInputMappings[prePopulatedListCurrentIndex].gameObject.SetActive(true);

            if(uiInputMappings[prePopulatedListCurrentIndex].labelInputName != null)
            {
                uiInputMappings[prePopulatedListCurrentIndex].labelInputName.text = Localization.Get(inputInfo.buttonName.ToUpper(), true);
            }

            // The button type is set before UpdateButtonInput so the icon is chosen for the new
            // input with the given font.
            uiInputMappings[prePopulatedListCurrentIndex].inputButtonType = inputInfo.buttonInput;
            uiInputMappings[prePopulatedListCurrentIndex].UpdateButtonInput(inputInfo.controllerFont);
            prePopulatedListCurrentIndex++;
        }
    }

    void AddEntries(List<InputInfo> entriesList)
    {
        for(int i = 0; i < entriesList.Count; i++)
        {
            AddEntry(entriesList[i]);
        }

        // Slots past the new list would stay visible from an earlier call unless hidden here; for
        // example, 2 replay entries in a 6-slot pool hide slots 2 to 5.
        if(uiInputMappings != null && entriesList.Count < uiInputMappings.Count)
        {
            for(int j = entriesList.Count; j < uiInputMappings.Count; j++)
            {
                uiInputMappings[j].gameObject.SetActive(false);
            }
        }
    }

    public void ShowInputs()
    {
        Initialize();
        Clear();

        int p = 0;
        // Shows the bindings of the player who last paused. It falls back to player 0 when there
        // is no gameplay controller or the index is negative.
        if(GameplayController.Instance != null && GameplayController.Instance.PlayerIndexLastPressedPause >= 0)
        {
            p = GameplayController.Instance.PlayerIndexLastPressedPause;
        }

        PlayerSetup player = Singleton<MenuSelections>.Instance.GetPlayerSetup(p);
        ControllerFonts controllerFont = player.RewiredControllerType;
        List<InputInfo> inputsList = new List<InputInfo>();
        inputsList.Add(new InputInfo("Attack", InputButtonType.Attack, controllerFont));
        inputsList.Add(new InputInfo("Special", InputButtonType.Special, controllerFont));
        inputsList.Add(new InputInfo("Jump", InputButtonType.Jump, controllerFont));
        inputsList.Add(new InputInfo("Dodge", InputButtonType.Dash, controllerFont));
        inputsList.Add(new InputInfo("ENTER_RAGE", InputButtonType.EnterRage, controllerFont));
        AddEntries(inputsList);
    }

    public void ShowReplayControls()
    {
        Initialize();
        Clear();

        PlayerSetup player = Singleton<MenuSelections>.Instance.GetPlayerSetup(0);
        ControllerFonts controllerFont = player.RewiredControllerType;

        List<InputInfo> inputsList = new List<InputInfo>();
        inputsList.Add(new InputInfo("SLOW_DOWN", InputButtonType.SwitchLeft, controllerFont));
        inputsList.Add(new InputInfo("SPEED_UP", InputButtonType.SwitchRight, controllerFont));
        AddEntries(inputsList);
    }

    public void ShowKeyboardControls(bool P1 = true)
    {
        Initialize();
        Clear();
        List<InputInfo> inputsList = new List<InputInfo>();

        // P1 true picks the primary keyboard font; false picks the secondary keyboard layout.
        inputsList.Add(new InputInfo("Move", InputButtonType.Move, (P1 ? ControllerFonts.Keyboard : ControllerFonts.KeyboardSecondary)));
        inputsList.Add(new InputInfo("Attack", InputButtonType.Attack, (P1 ? ControllerFonts.Keyboard : ControllerFonts.KeyboardSecondary)));
        inputsList.Add(new InputInfo("Special", InputButtonType.Special, (P1 ? ControllerFonts.Keyboard : ControllerFonts.KeyboardSecondary)));
        inputsList.Add(new InputInfo("Jump", InputButtonType.Jump, (P1 ? ControllerFonts.Keyboard : ControllerFonts.KeyboardSecondary)));
        inputsList.Add(new InputInfo("Dodge", InputButtonType.Dash, (P1 ? ControllerFonts.Keyboard : ControllerFonts.KeyboardSecondary)));
        inputsList.Add(new InputInfo("ENTER_RAGE", InputButtonType.EnterRage, (P1 ? ControllerFonts.Keyboard : ControllerFonts.KeyboardSecondary)));

        AddEntries(inputsList);
    }

    /// <summary>
    /// Carries one row's label key, input type and icon font from the Show methods to AddEntry.
    /// </summary>
    struct InputInfo
    {
        public string buttonName;
        public InputButtonType buttonInput;
        public ControllerFonts controllerFont;

        public InputInfo(string name, InputButtonType input, ControllerFonts controllerFontUsed)
        {
            this.buttonName = name;
            this.buttonInput = input;
            this.controllerFont = controllerFontUsed;
        }
    }

}
