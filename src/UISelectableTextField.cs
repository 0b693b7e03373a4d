/*
 * Ties a UIInput text field to the selectable-widget system: a widget click starts editing, and
 * losing widget selection ends it. The handlers are attached once in Initialize and detached in
 * OnDestroy.
 */
using UnityEngine;

[RequireComponent(typeof(UIInput))]
public class UISelectableTextField : UISelectableWidget {

    
    private UIInput _uiInput;

    

    protected override void Initialize()
    {
        if (_initialized) return;

        _uiInput = GetComponent<UIInput>();

        OnSelectionChanged += UISelectableTextField_OnSelectionChanged;
        OnButtonClick += UISelectableTextField_OnButtonClick1;

        base.Initialize();
    }

    void _uiInput_OnSelectChangeEvent(bool selected)
    {
        // Turns the field becoming selected into an OnClick message to this object's components.
        if (selected)
        {
            SendMessage("OnClick");
        }
    }

    void UISelectableTextField_OnButtonClick1(UISelectableWidget arg1, int arg2)
    {
        // Editing starts only when the field is not already selected, so repeated clicks don't
        // select it again.
        if (!_uiInput.isSelected)
        {
            _uiInput.ChangeSelection(true);
        }
    }

    void UISelectableTextField_OnSelectionChanged(UISelectableWidget widget, OnPlayerSelectArgs args)
    {
        // Gaining widget selection doesn't start editing; only deselection is passed on to the
        // field.
        if (!args.selected)
        {
            _uiInput.ChangeSelection(args.selected);
        }
    }

    void OnDestroy()
    {
        OnSelectionChanged -= UISelectableTextField_OnSelectionChanged;
        OnButtonClick -= UISelectableTextField_OnButtonClick1;
    }

    
}
