/*
 * Builds descriptions of the Rewired actions in one category and returns Rewired players by index.
 * Each RewiredInputReference maps an action to an input type and an engine button number. Axes are
 * mapped by whether the action name contains "Vertical". Buttons are mapped by parsing the action
 * name as a member of the category's button enum.
 */
using System.Collections.Generic;
using Rewired;

public class RewiredInputManager : ManagerBase<RewiredInputManager>
{
	public RewiredInputReference[] InputReferences { get; protected set; }

	protected override void Initialize()
	{
	}

	public RewiredInputReference[] GetInputReferences(NordevexInputCategory inputCategory)
	{
		// The capacity is the total action count, an upper bound for any one category.
		List<RewiredInputReference> referenceList = new List<RewiredInputReference>(ReInput.mapping.Actions.Count);
		
		foreach (var action in ReInput.mapping.Actions)
		{
			if (action.categoryId == (int)inputCategory)
			{
				var inputReference = new RewiredInputReference(action, action.type);

				referenceList.Add(inputReference);
			}
		}

		return referenceList.ToArray();
	}


	public Rewired.Player GetInputForPlayers(int index)
	{
		var player = ReInput.players.GetPlayer(index);

		return player;
	}
}

public class RewiredInputReference
{
	public RewiredInputReference(Rewired.InputAction action, Rewired.InputActionType inputType)
	{
		actionName = action.name;

		actionID = action.id;

		actionCategoryId = action.categoryId;

		if (inputType == Rewired.InputActionType.Axis)
		{
			// Vertical axes map to button 2, and every other axis maps to 0.
			if (actionName.Contains("Vertical"))
			{
				this.inputType = InputType.VerticalAxis;

				engineRelatedButton = 2;
			}
			else
			{
				this.inputType = InputType.HorizontalAxis;

				engineRelatedButton = 0;
			}
		}
		else
		{
			this.inputType = InputType.Button;

			object act = null;

			if (action.categoryId == (int)NordevexInputCategory.Character)
			{
				// Enum.Parse throws if the action name matches no InputButton member. Button
				// actions in other categories keep 0.
				act = System.Enum.Parse(typeof(InputButton), actionName);

				engineRelatedButton = (int)act;
			}

			if (action.categoryId == (int)NordevexInputCategory.Menu)
			{
				act = System.Enum.Parse(typeof(MenuInputButton), actionName);

				engineRelatedButton = (int)act;
			}
		}

		// Records the mapping as it was at construction, since engineRelatedButton has a public
		// setter and can be changed afterwards.
		OriginalEngineRelatedButton = engineRelatedButton;
	}

	public string actionName { get; private set; }

	public int actionID { get; private set; }

	public int actionCategoryId { get; private set; }

	public InputType inputType { get; private set; }

	public int engineRelatedButton { get; set; }

	public int OriginalEngineRelatedButton { get; set; }

	public float heldDown { get; set; }
}
