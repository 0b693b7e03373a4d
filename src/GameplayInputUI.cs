/*
 * Mirrors one player's current input on an on-screen controller display by switching idle and
 * pressed versions of each button graphic. One pass over the input list records the two movement
 * axes and the dash and rage states, and sets most face, d-pad and C-stick graphics directly.
 * After that pass the dash area is resolved from the combined states. Movement is then drawn
 * either as d-pad arrows or as an analog stick with a direction line and an angle readout, chosen
 * by isUsingJoystick.
 */
using UnityEngine;

public class GameplayInputUI : MonoBehaviour
{
    public GameObject buttonJump;
    public GameObject buttonJumpOver;

    public GameObject buttonAttack;
    public GameObject buttonAttackOver;

    public GameObject buttonSpecial;
    public GameObject buttonSpecialOver;

    public GameObject buttonDash;
    public GameObject buttonDashOver;

    public GameObject buttonRageOver;
    public GameObject buttonDPadU;
    public GameObject buttonDPadD;
    public GameObject buttonDPadL;
    public GameObject buttonDPadR;

    public GameObject buttonDPadUOver;
    public GameObject buttonDPadDOver;
    public GameObject buttonDPadLOver;
    public GameObject buttonDPadROver;

    public UILabel infoStickAngle;
    public GameObject stickBG;
    public GameObject stickBGOver;
    public GameObject stick;
    public Transform stickOver;
    public Transform stickLine;
    public Transform stickMinPos;
    public Transform stickMaxPos;

    public GameObject cStickU;
    public GameObject cStickD;
    public GameObject cStickL;
    public GameObject cStickR;

    /// <summary>
    /// The two arrays are read in parallel by index: the loop length comes from InputReferences,
    /// and each inputs[i] is paired with InputReferences[i].
    /// </summary>
    public void UpdateInput(InputEvents[] inputs, RewiredInputReference[] InputReferences,bool isUsingJoystick)
    {
        // If the list contains no axis entry, these freshly constructed events are used instead;
        // if it contains several, the last one wins.
        InputEvents horizontal = new InputEvents();
        InputEvents vertical = new InputEvents();

        bool buttonDashPressed = false;
        bool buttonRage1 = false;
        bool buttonRage2 = false;

        for (int i = 0, l = InputReferences.Length; i < l; i++)
        {
            InputEvents input = inputs[i];
            switch (input.inputType)
            {
                case InputType.HorizontalAxis:
                    {
                        horizontal = input;
                        break;
                    }
                case InputType.VerticalAxis:
                    {
                        vertical = input;
                        break;
                    }
                case InputType.Button:
                    {
                        // The button's identity comes from the paired reference's original engine
                        // button, not from the input event itself.
                        switch((InputButton)InputReferences[i].OriginalEngineRelatedButton)
                        {
                            case InputButton.Jump:
                                {
                                    buttonJump.SetActive(!input.button);
                                    buttonJumpOver.SetActive(input.button);
                                    break;
                                }
                            case InputButton.ButtonA:
                                {
                                    buttonAttack.SetActive(!input.button);
                                    buttonAttackOver.SetActive(input.button);
                                    break;
                                }
                            case InputButton.ButtonB:
                                {
                                    buttonSpecial.SetActive(!input.button);
                                    buttonSpecialOver.SetActive(input.button);
                                    break;
                                }
                            // Dash and both rage buttons are only recorded here because they share
                            // one display area that is resolved after the loop.
                            case InputButton.Dash:
                                {
                                    buttonDashPressed = input.button;
                                    break;
                                }
                            case InputButton.RageL:
                                {
                                    buttonRage1 = input.button;
                                    break;
                                }
                            case InputButton.RageR:
                                {
                                    buttonRage2 = input.button;
                                    break;
                                }
                            case InputButton.Up:
                                {
                                    buttonDPadU.SetActive(!input.button);
                                    buttonDPadUOver.SetActive(input.button);
                                    break;
                                }
                            case InputButton.Down:
                                {
                                    buttonDPadD.SetActive(!input.button);
                                    buttonDPadDOver.SetActive(input.button);
                                    break;
                                }
                            // Each C-stick direction has a single graphic that is shown only while
                            // that direction is held.
                            case InputButton.CstickBack:
                                {
                                    cStickL.SetActive(input.button);
                                    break;
                                }
                            case InputButton.CstickDown:
                                {
                                    cStickD.SetActive(input.button);
                                    break;
                                }
                            case InputButton.CstickForward:
                                {
                                    cStickR.SetActive(input.button);
                                    break;
                                }
                            case InputButton.CstickUp:
                                {
                                    cStickU.SetActive(input.button);
                                    break;
                                }
                        }
                        break;
                    }
            }
        }

        // Holding both RageL and RageR shows the rage highlight and takes precedence over Dash;
        // with neither, the idle dash graphic shows.
        if(buttonRage2 && buttonRage1)
        {
            buttonDash.SetActive(false);
            buttonDashOver.SetActive(false);
            buttonRageOver.SetActive(true);
        }
        else if (buttonDashPressed)
        {
            buttonDash.SetActive(false);
            buttonDashOver.SetActive(true);
            buttonRageOver.SetActive(false);
        }
        else
        {
            buttonDash.SetActive(true);
            buttonDashOver.SetActive(false);
            buttonRageOver.SetActive(false);
        }

        if (!isUsingJoystick)
        {
            // Keyboard-style input shows the d-pad group, which is the grandparent of the up
            // arrow, and hides the stick group.
            buttonDPadU.transform.parent.parent.gameObject.SetActive(true);
            stick.transform.parent.gameObject.SetActive(false);

            // Only the sign of the axis matters here; for example, an axis of 0.2 lights the right
            // arrow exactly as 1 does.
            if (horizontal.axis > 0)
            {
                buttonDPadR.SetActive(false);
                buttonDPadROver.SetActive(true);
                buttonDPadL.SetActive(true);
                buttonDPadLOver.SetActive(false);
            }
            else if (horizontal.axis < 0)
            {
                buttonDPadR.SetActive(true);
                buttonDPadROver.SetActive(false);
                buttonDPadL.SetActive(false);
                buttonDPadLOver.SetActive(true);
            }
            else
            {
                buttonDPadR.SetActive(true);
                buttonDPadROver.SetActive(false);
                buttonDPadL.SetActive(true);
                buttonDPadLOver.SetActive(false);
            }
            // The vertical axis runs after the button loop, so its result overwrites the Up and
            // Down button states set earlier for these arrows.
            if (vertical.axis > 0)
            {
                buttonDPadU.SetActive(false);
                buttonDPadUOver.SetActive(true);
                buttonDPadD.SetActive(true);
                buttonDPadDOver.SetActive(false);
            }
            else if (vertical.axis < 0)
            {
                buttonDPadU.SetActive(true);
                buttonDPadUOver.SetActive(false);
                buttonDPadD.SetActive(false);
                buttonDPadDOver.SetActive(true);
            }
            else
            {
                buttonDPadU.SetActive(true);
                buttonDPadUOver.SetActive(false);
                buttonDPadD.SetActive(true);
                buttonDPadDOver.SetActive(false);
            }
        }
        else
        {
            // With a joystick the d-pad group is hidden, so the Up and Down button states set
            // above have no visible effect.
            buttonDPadU.transform.parent.parent.gameObject.SetActive(false);
            stick.transform.parent.gameObject.SetActive(true);

            float x = 0;
            float y = 0;

            y = vertical.axis;
            x = horizontal.axis;

            Vector2 stickDir = new Vector2(x, y);

            // Can exceed 1 on diagonals; (1, 1) gives about 1.414.
            float stickMag = stickDir.magnitude;


            // The stick background highlight is always switched off; only the base background is
            // used.
            stickBGOver.SetActive(false);

            if (stickMag>0)
            {

                stickLine.gameObject.SetActive(true);
                infoStickAngle.gameObject.SetActive(true);
    
                stickBG.SetActive(true);
                stick.SetActive(false);
                // Vector3.Lerp clamps its factor to 0..1, so any magnitude of 1 or more places the
                // marker at stickMaxPos.
                stickOver.position = Vector3.Lerp(stickMinPos.position, stickMaxPos.position, stickMag);            
                // Vector2.Angle returns an unsigned angle from 0 to 180 degrees relative to right,
                // so it can't tell up from down.
                float stickAngle = Vector2.Angle(stickDir, Vector2.right);
                if (y < 0)
                {
                    // Below the horizontal this becomes 360 minus the angle: (0, -1) gives 90,
                    // which becomes 270, and (1, -1) gives 45, which becomes 315.
                    stickAngle = 180 - stickAngle + 180;
                }

                stickLine.localEulerAngles = new Vector3(0, 0, stickAngle);
                // Shown as whole degrees, truncated toward zero, for example 44.9 shows as 44.
                infoStickAngle.text = ((int)stickAngle).ToString();
                infoStickAngle.transform.position = stickOver.position;
            }
            else
            {
                stickLine.gameObject.SetActive(false);
                infoStickAngle.gameObject.SetActive(false);

                stickBG.SetActive(true);
                stick.SetActive(true);
            }
        }
    }
}
