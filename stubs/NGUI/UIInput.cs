// Stand-in for NGUI's UIInput: an editable text value shown on its label; one input at a time is selected for typing.
using UnityEngine;

public class UIInput : MonoBehaviour
{
	private static UIInput _selection;

	public UILabel label;

	[SerializeField] private string _value = "";

	public string value
	{
		get { return _value; }
		set
		{
			_value = value ?? "";
			if (label != null)
			{
				label.text = _value;
			}
		}
	}

	public bool isSelected
	{
		get { return _selection == this; }
		set { ChangeSelection(value); }
	}

	/// <summary>Starts or ends typing into this input.</summary>
	public void ChangeSelection(bool selected)
	{
		if (selected)
		{
			_selection = this;
		}
		else if (_selection == this)
		{
			_selection = null;
		}
	}

	private void OnDisable()
	{
		ChangeSelection(false);
	}
}
