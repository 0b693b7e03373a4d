/*
 * Each frame, updates the input of every character controller in the current GameplayController
 * and checks whether that controller's menu Back button was pressed.
 */
using UnityEngine;

public class SimpleNavigation : MonoBehaviour
{
    void Update()
    {
        foreach (var ctrl in GameplayController.Instance.CharacterControllers)
        {
            var input = ctrl.Input;

            input.DoInputUpdate(null);

            if (input.GetButtonPressed(input.GetInputReferenceByMenuButton(MenuInputButton.Back)))
            {
            }
        }        
    }
}
