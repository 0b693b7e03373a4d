/*
 * Turns abstract input actions into text tags, either glyph tags for controller fonts or
 * colour-marked key names for keyboard tutorials, and substitutes them into placeholder-laden UI
 * strings. Key names come from the Rewired system player's controller maps, looked up by action
 * name, map category, layout and axis pole. They are then translated into font tags through
 * per-controller string tables. Keyboard lookups are cached in two static dictionaries that are
 * filled lazily on first use and rebuilt only when UpdateKeyboardMaps is called. Joystick lookups
 * are resolved fresh on every call against the main player's first joystick.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rewired;
using UnityEngine;

/// <summary>
/// Entry points are FormatTextWithButtons and FormatTextKeyboardTutorial for whole strings, and
/// Button or ButtonSwitchGameplay for a single action; everything else supports them.
/// </summary>
public static class ButtonMappings {
	/// <summary>
	/// Cache of primary keyboard bindings per action, holding raw key names with arrow names
	/// swapped for arrow glyphs rather than font tags; it is read from the "Player1" keyboard
	/// layout.
	/// </summary>
	private static Dictionary<InputButtonType, List<string>> keyboardMaps;

	/// <summary>
	/// Same cache for the secondary keyboard font, read from the "Player2" layout; it is always
	/// rebuilt together with keyboardMaps, so a null keyboardMaps stands for both being unbuilt.
	/// </summary>
	private static Dictionary<InputButtonType, List<string>> secondaryKeyboardMaps;

	private static Dictionary<string, int> keyNameIndices;

	private static Dictionary<string, int> arrowKeyNameIndices;

	/// <summary>
	/// Must be called again after keyboard rebindings change, because both dictionaries are rebuilt
	/// only here and every reader otherwise uses the cached lists.
	/// </summary>
	public static void UpdateKeyboardMaps() {
		keyboardMaps = new Dictionary<InputButtonType, List<string>>();
		secondaryKeyboardMaps = new Dictionary<InputButtonType, List<string>>();
		// Enum.GetValues yields one entry per named member, so two names sharing a value produce
		// the same key twice; the ContainsKey branch overwrites instead of letting Add throw on
		// the duplicate.
		var allInputButtonTypes = Enum.GetValues(typeof(InputButtonType));
		foreach (InputButtonType mapType in allInputButtonTypes) {
			if (keyboardMaps.ContainsKey(mapType)) {
				// Keyboard lookups always pass controller id 0 and PresetA; for keyboard maps the
				// layout is chosen by font alone, not by preset.
				keyboardMaps[mapType] = GetMappingFor(0, mapType, ControllerFonts.Keyboard, ControllerType.Keyboard, ControlSettings.SettingsControllerPreset.PresetA);
				secondaryKeyboardMaps[mapType] = GetMappingFor(0, mapType, ControllerFonts.KeyboardSecondary, ControllerType.Keyboard, ControlSettings.SettingsControllerPreset.PresetA);
			} else {
				keyboardMaps.Add(mapType, GetMappingFor(0, mapType, ControllerFonts.Keyboard, ControllerType.Keyboard, ControlSettings.SettingsControllerPreset.PresetA));
				secondaryKeyboardMaps.Add(mapType, GetMappingFor(0, mapType, ControllerFonts.KeyboardSecondary, ControllerType.Keyboard, ControlSettings.SettingsControllerPreset.PresetA));
			}
		}
	}
	/// <summary>
	/// Replaces placeholders in a fixed order, each with the first (or second) entry returned by
	/// Button for the given font, so the result depends on the live Rewired maps at call time.
	/// </summary>
	public static string FormatTextWithButtons(string text, ControllerFonts controllerFont) {
		text = text.Replace("[LS]", Button(InputButtonType.Move, controllerFont)[0]);
		// Direction words are rewritten to stick tags rather than resolved to bindings, so they
		// pass through as glyph tags in the font itself.
		text = text.Replace("[FWD]", "[LR]");
		text = text.Replace("[BACK]", "[LL]");
		text = text.Replace("[UP]", "[LU]");
		text = text.Replace("[DOWN]", "[LD]");
		// The lowercase form is normalised first so the single [JUMP] replacement below covers
		// both spellings.
		text = text.Replace("[Jump]", "[JUMP]");
		// [A] is resolved before [B]; generic and Switch tables emit B as "{B}" with braces, so a
		// B glyph inserted here is not caught again by the later "[B]" replacement.
		text = text.Replace("[A]", Button(InputButtonType.Special, controllerFont)[0]);
		text = text.Replace("[B]", Button(InputButtonType.Attack, controllerFont)[0]);
		text = text.Replace("[JUMP]", Button(InputButtonType.Jump, controllerFont)[0]);
		// The combined trigger form has to be replaced before the lone [Dash] tag; it needs two
		// Dash entries, so keyboard fonts (one Dash binding, see below) leave it untouched.
		if (controllerFont != ControllerFonts.Keyboard && controllerFont != ControllerFonts.KeyboardSecondary) {
			text = text.Replace("[LT]+[RT]", Button(InputButtonType.Dash, controllerFont)[0] + " + " + Button(InputButtonType.Dash, controllerFont)[1]);
		}
		// On keyboard fonts only the first Dash binding is used, because the cached keyboard list
		// is read for index 0 only here.
		text = text.Replace("[Dash]", Button(InputButtonType.Dash, controllerFont)[0]);
		if (controllerFont != ControllerFonts.Keyboard && controllerFont != ControllerFonts.KeyboardSecondary) {
			text = text.Replace("[Dash2]", Button(InputButtonType.Dash, controllerFont)[1]);
		}

		// [START] and [ESC] map to different actions, Start and Pause, even though on Switch fonts
		// both produce the same plus or minus tag.
		text = text.Replace("[START]", Button(InputButtonType.Start, controllerFont)[0]);
		text = text.Replace("[ESC]", Button(InputButtonType.Pause, controllerFont)[0]);
		return text;
	}
	/// <summary>
	/// Builds keyboard tutorial text, wrapping each resolved key name in italic, bold and colour
	/// markup with colorCode. primaryLayout picks the "Player1" or "Player2" bindings. Key names
	/// are upper-cased except in the movement list.
	/// </summary>
	public static string FormatTextKeyboardTutorial(string text, string colorCode, bool primaryLayout) {
		// Lazily fills both caches on first use; later calls reuse them until UpdateKeyboardMaps
		// runs again.
		if (keyboardMaps == null) {
			UpdateKeyboardMaps();
		}

		Dictionary<InputButtonType, List<string>> colorPalette = null;
		if (primaryLayout) {
			colorPalette = keyboardMaps;
		} else {
			colorPalette = secondaryKeyboardMaps;
		}

		// Each tag takes only index 0 of the action's bindings; an action with no keyboard map
		// yields "" from AddStringsRangeSafe, which still renders as empty coloured markup.
		text = text.Replace("[B]", ColorFormatKeyboardInput(colorPalette[InputButtonType.Attack][0].ToUpper(), colorCode));
		text = text.Replace("[A]", ColorFormatKeyboardInput(colorPalette[InputButtonType.Special][0].ToUpper(), colorCode));
		text = text.Replace("[FWD]", ColorFormatKeyboardInput(colorPalette[InputButtonType.MoveR][0].ToUpper(), colorCode));
		text = text.Replace("[BACK]", ColorFormatKeyboardInput(colorPalette[InputButtonType.MoveL][0].ToUpper(), colorCode));
		text = text.Replace("[UP]", ColorFormatKeyboardInput(colorPalette[InputButtonType.MoveU][0].ToUpper(), colorCode));
		text = text.Replace("[DOWN]", ColorFormatKeyboardInput(colorPalette[InputButtonType.MoveD][0].ToUpper(), colorCode));
		// Both two-button dash phrasings collapse to a single [Dash] first, so the next [Dash]
		// replacement shows one key; reordering these lines would leave "[Dash2]" or "[LB] or
		// [RB]" in the output.
		text = text.Replace("[Dash] or [Dash2]", "[Dash]");
		text = text.Replace("[LB] or [RB]", "[Dash]");
		text = text.Replace("[Dash]", ColorFormatKeyboardInput(colorPalette[InputButtonType.Dash][0].ToUpper(), colorCode));
		// The combined trigger phrase becomes the first EnterRage key, not a pair of keys.
		text = text.Replace("[LT]+[RT]", ColorFormatKeyboardInput(colorPalette[InputButtonType.EnterRage][0].ToUpper(), colorCode));
		text = text.Replace("[Jump]", "[JUMP]");
		text = text.Replace("[JUMP]", ColorFormatKeyboardInput(colorPalette[InputButtonType.Jump][0].ToUpper(), colorCode));
		text = text.Replace("[START]", ColorFormatKeyboardInput(colorPalette[InputButtonType.Start][0].ToUpper(), colorCode));
		text = text.Replace("[ESC]", ColorFormatKeyboardInput(colorPalette[InputButtonType.Pause][0].ToUpper(), colorCode));

		// Move bindings come in the order GetMappingFor builds them: vertical positive, vertical
		// negative, horizontal positive, horizontal negative.
		var listButtonsMoveArrows = colorPalette[InputButtonType.Move];
		var areAll4ArrowsOnMove = true;
		for (var i = 0; i < listButtonsMoveArrows.Count; i++) {
			// Arrow keys are stored as glyphs, so each is turned back into its name before
			// testing; for example "↑" becomes "Up Arrow", which contains "ARROW".
			var arrowName = StringRemoveSpecialCharacter(listButtonsMoveArrows[i]);
			// Any single non-arrow binding clears the flag; an empty binding list leaves it true
			// and prints ARROWS.
			if (!arrowName.ToUpper().Contains("ARROW")) {
				areAll4ArrowsOnMove = false;
			}
		}

		if (areAll4ArrowsOnMove) {
			// When every movement binding is an arrow key, one coloured "ARROWS" label replaces
			// [LS] instead of four separate keys.
			text = text.Replace("[LS]", ("[I][B][" + colorCode + "]ARROWS[-][/B][/I]"));
		} else {
			var fontButton = string.Empty;
			// Otherwise each binding is wrapped separately and joined with " / ". For W, S, D, A
			// this gives four coloured entries in up, down, right, left order, with no trailing
			// separator after the last.
			for (var i = 0; i < listButtonsMoveArrows.Count; i++) {
				fontButton += ColorFormatKeyboardInput(listButtonsMoveArrows[i], colorCode);
				if (i < listButtonsMoveArrows.Count - 1) {
					fontButton += " / ";
				}
			}

			text = text.Replace("[LS]", fontButton);
		}

		// Turns any arrow glyphs still present, such as those in a mixed movement list, back into
		// their names so the final text holds no glyph characters.
		text = StringRemoveSpecialCharacter(text);
		return text;
	}
	/// <summary>
	/// The [&lt;] and [&gt;] markers sit inside the colour span around the key name; for example
	/// "Q" with colour "ff0000" gives "[I][B][ff0000][&lt;]Q[&gt;][-][/B][/I]".
	/// </summary>
	private static string ColorFormatKeyboardInput(string input, string colorCode) {
		return ("[I][B][" + colorCode + "][<]" + input + "[>][-][/B][/I]");
	}
	/// <summary>
	/// The five Switch fonts go to the hand-written Switch table; every other font, including both
	/// keyboard fonts, resolves through the Rewired maps.
	/// </summary>
	public static List<string> Button(InputButtonType ID, ControllerFonts controllerFont) {
		if (controllerFont == ControllerFonts.SwitchHandheld || controllerFont == ControllerFonts.SwitchMiniL || controllerFont == ControllerFonts.SwitchPro || controllerFont == ControllerFonts.SwitchDual || controllerFont == ControllerFonts.SwitchMiniR) {
			return ButtonSwitch(ID, controllerFont);
		}

		return ButtonFromMapping(ID, controllerFont);
	}

	/// <summary>
	/// Keyboard fonts return the cached list itself, not a copy, so callers that modify it change
	/// the cache; an action missing from the cache returns null.
	/// </summary>
	public static List<string> ButtonFromMapping(InputButtonType ID, ControllerFonts controllerFont) {
		List<string> outputMapping = null;
		if (controllerFont == ControllerFonts.Keyboard) {
			if (keyboardMaps == null) {
				UpdateKeyboardMaps();
			}

			keyboardMaps.TryGetValue(ID, out outputMapping);
			return outputMapping;
		}

		if (controllerFont == ControllerFonts.KeyboardSecondary) {
			// The null check is on keyboardMaps even on the secondary path, which holds because
			// both dictionaries are always built together.
			if (keyboardMaps == null) {
				UpdateKeyboardMaps();
			}

			secondaryKeyboardMaps.TryGetValue(ID, out outputMapping);
			return outputMapping;
		}

		// Prefers the main player's first joystick and its saved preset; failing that, it falls
		// back to the system player's first joystick with PresetA. With no joystick at all it uses
		// controller id 0 and PresetA.
		PlayerSetup mainPlayerSetup = Singleton<MenuSelections>.Instance.GetPlayerSetup(BaseMenuView.mainPlayerIndex);
		ControlSettings.SettingsControllerPreset preset = ControlSettings.SettingsControllerPreset.PresetA;
		var controllerId = 0;
		if (mainPlayerSetup != null && mainPlayerSetup.RewiredPlayer != null && mainPlayerSetup.RewiredPlayer.controllers.joystickCount > 0) {
			Joystick joystick = mainPlayerSetup.RewiredPlayer.controllers.Joysticks[0];
			controllerId = joystick.id;
			preset = GameSettings.CurrentSettings.ControlSettings.GetControllerPreset(joystick);
		} else if (ReInput.players.SystemPlayer.controllers.joystickCount > 0) {
			Joystick joystick = ReInput.players.SystemPlayer.controllers.Joysticks[0];
			controllerId = joystick.id;
			preset = ControlSettings.SettingsControllerPreset.PresetA;
		}

		return GetActualMappingFor(controllerId, ID, controllerFont, ControllerType.Joystick, preset);
	}
	/// <summary>
	/// Move on a joystick is answered with the stick tag directly, because GetMappingFor only logs
	/// an error and returns an empty list for that case.
	/// </summary>
	private static List<string> GetActualMappingFor(int controllerId, InputButtonType inputButtonType, ControllerFonts cFont, ControllerType cType, ControlSettings.SettingsControllerPreset preset) {
		if (inputButtonType == InputButtonType.Move && cType == ControllerType.Joystick) {
			var moveSymbol = new List<string>();
			moveSymbol.Add("[LS]");
			return moveSymbol;
		}

		List<string> identifiers = GetMappingFor(controllerId, inputButtonType, cFont, cType, preset);
		return FontButtonsFromMappingsIdentifiers(identifiers.ToArray(), cFont);
	}
	/// <summary>
	/// Menu actions get fixed Switch tags without consulting the maps. The Mini fonts use
	/// directional face-button tags and the others use lettered tags; all other actions fall
	/// through to the mapped lookup.
	/// </summary>
	public static List<string> ButtonSwitch(InputButtonType ID, ControllerFonts controllerFont) {
		var outFontChars = new List<string>();
		switch (ID) {
			case InputButtonType.Confirm:
				if (controllerFont == ControllerFonts.SwitchMiniL || controllerFont == ControllerFonts.SwitchMiniR) {
					outFontChars.Add("[DR]");
				} else {
					outFontChars.Add("[A]");
				}

				break;
			case InputButtonType.Back:
				if (controllerFont == ControllerFonts.SwitchMiniL || controllerFont == ControllerFonts.SwitchMiniR) {
					outFontChars.Add("{DD}");
				} else {
					outFontChars.Add("{B}");
				}

				break;
			case InputButtonType.Toggle:
				if (controllerFont == ControllerFonts.SwitchMiniL || controllerFont == ControllerFonts.SwitchMiniR) {
					outFontChars.Add("[DU]");
				} else {
					outFontChars.Add("[X]");
				}

				break;
			case InputButtonType.Toggle2:
				if (controllerFont == ControllerFonts.SwitchMiniL || controllerFont == ControllerFonts.SwitchMiniR) {
					outFontChars.Add("[DL]");
				} else {
					outFontChars.Add("[Y]");
				}

				break;
			case InputButtonType.SwitchLeft:
				if (controllerFont == ControllerFonts.SwitchMiniL || controllerFont == ControllerFonts.SwitchMiniR) {
					outFontChars.Add("[SL]");
				} else {
					outFontChars.Add("[LT]");
				}

				break;
			case InputButtonType.SwitchRight:
				if (controllerFont == ControllerFonts.SwitchMiniL || controllerFont == ControllerFonts.SwitchMiniR) {
					outFontChars.Add("[SR]");
				} else {
					outFontChars.Add("[RT]");
				}

				break;
			// Pause and Start share the same choice: the Pro font has its own plus tag, the MiniL
			// font shows minus, and every other Switch font shows plus.
			case InputButtonType.Pause:
				if (controllerFont == ControllerFonts.SwitchPro) {
					outFontChars.Add("[PPlus]");
				} else if (controllerFont == ControllerFonts.SwitchMiniL) {
					outFontChars.Add("[MIN]");
				} else {
					outFontChars.Add("[PLUS]");
				}

				break;
			case InputButtonType.Start:
				if (controllerFont == ControllerFonts.SwitchPro) {
					outFontChars.Add("[PPlus]");
				} else if (controllerFont == ControllerFonts.SwitchMiniL) {
					outFontChars.Add("[MIN]");
				} else {
					outFontChars.Add("[PLUS]");
				}

				break;
			case InputButtonType.ResetInput:
				if (controllerFont == ControllerFonts.SwitchMiniL || controllerFont == ControllerFonts.SwitchMiniR) {
					outFontChars.Add("[DL]");
				} else {
					outFontChars.Add("[Y]");
				}

				break;
			default:
				return ButtonFromMapping(ID, controllerFont);
		}

		return outFontChars;
	}
	/// <summary>
	/// Gameplay variant of the Switch table with fixed tags for combat actions as well. It reads
	/// the main player setup and its Rewired player without null checks, so both must exist before
	/// calling.
	/// </summary>
	public static List<string> ButtonSwitchGameplay(InputButtonType ID, ControllerFonts controllerFont) {
		PlayerSetup mainPlayerSetup = Singleton<MenuSelections>.Instance.GetPlayerSetup(BaseMenuView.mainPlayerIndex);
		// Starts from the player's stored preset; a connected joystick's own saved preset takes
		// precedence.
		ControlSettings.SettingsControllerPreset preset = mainPlayerSetup.ControlPreset;
		if (mainPlayerSetup.RewiredPlayer.controllers.joystickCount > 0) {
			Joystick joystick = mainPlayerSetup.RewiredPlayer.controllers.Joysticks[0];
			preset = GameSettings.CurrentSettings.ControlSettings.GetControllerPreset(joystick);
		}

		var outFontChars = new List<string>();
		switch (ID) {
			case InputButtonType.Confirm:
				if (controllerFont == ControllerFonts.SwitchMiniL || controllerFont == ControllerFonts.SwitchMiniR) {
					outFontChars.Add("[DR]");
				} else {
					outFontChars.Add("[A]");
				}

				break;
			case InputButtonType.Back:
				if (controllerFont == ControllerFonts.SwitchMiniL || controllerFont == ControllerFonts.SwitchMiniR) {
					outFontChars.Add("{DD}");
				} else {
					outFontChars.Add("{B}");
				}

				break;
			case InputButtonType.Toggle:
				if (controllerFont == ControllerFonts.SwitchMiniL || controllerFont == ControllerFonts.SwitchMiniR) {
					outFontChars.Add("[DU]");
				} else {
					outFontChars.Add("[X]");
				}

				break;
			case InputButtonType.Toggle2:
				if (controllerFont == ControllerFonts.SwitchMiniL || controllerFont == ControllerFonts.SwitchMiniR) {
					outFontChars.Add("[DL]");
				} else {
					outFontChars.Add("[Y]");
				}

				break;
			case InputButtonType.SwitchLeft:
				if (controllerFont == ControllerFonts.SwitchMiniL || controllerFont == ControllerFonts.SwitchMiniR) {
					outFontChars.Add("[SL]");
				} else {
					outFontChars.Add("[LT]");
				}

				break;
			case InputButtonType.SwitchRight:
				if (controllerFont == ControllerFonts.SwitchMiniL || controllerFont == ControllerFonts.SwitchMiniR) {
					outFontChars.Add("[SR]");
				} else {
					outFontChars.Add("[RT]");
				}

				break;
			case InputButtonType.Attack:
				if (controllerFont == ControllerFonts.SwitchMiniL || controllerFont == ControllerFonts.SwitchMiniR) {
					outFontChars.Add("[DR]");
				} else {
					outFontChars.Add("[A]");
				}

				break;
			case InputButtonType.Special:
				if (controllerFont == ControllerFonts.SwitchMiniL || controllerFont == ControllerFonts.SwitchMiniR) {
					outFontChars.Add("{DD}");
				} else {
					outFontChars.Add("{B}");
				}

				break;
			// Jump lists every tag that triggers it. Mini fonts under PresetA give two tags and
			// any other preset gives one, while full controllers always give [Y] and [X].
			case InputButtonType.Jump:
				if (controllerFont == ControllerFonts.SwitchMiniL || controllerFont == ControllerFonts.SwitchMiniR) {
					if (preset == ControlSettings.SettingsControllerPreset.PresetA) {
						outFontChars.Add("[DL]");
						outFontChars.Add("[DU]");
					} else {
						outFontChars.Add("[DL]");
					}
				} else {
					outFontChars.Add("[Y]");
					outFontChars.Add("[X]");
				}

				break;
			case InputButtonType.Dash:
				// Dash on Mini fonts is [SL] and [SR] under PresetA, plus [DU] first under other
				// presets; full controllers list four shoulder and trigger tags.
				if (controllerFont == ControllerFonts.SwitchMiniL || controllerFont == ControllerFonts.SwitchMiniR) {
					if (preset == ControlSettings.SettingsControllerPreset.PresetA) {
						outFontChars.Add("[SL]");
						outFontChars.Add("[SR]");
					} else {
						outFontChars.Add("[DU]");
						outFontChars.Add("[SL]");
						outFontChars.Add("[SR]");
					}
				} else {
					outFontChars.Add("[LT]");
					outFontChars.Add("[RT]");
					outFontChars.Add("[ZL]");
					outFontChars.Add("[ZR]");
				}

				break;
			case InputButtonType.Move:
				outFontChars.Add("[LS]");
				break;
			case InputButtonType.Dpad_Down:
				outFontChars.Add("{AD}");
				break;
			case InputButtonType.Dpad_Left:
				outFontChars.Add("[AL]");
				break;
			case InputButtonType.Dpad_Up:
				outFontChars.Add("[AU]");
				break;
			case InputButtonType.Dpad_Right:
				outFontChars.Add("[AR]");
				break;
			// Both rage actions return one combined string joined by the "{+}" tag, not two list
			// entries, so index 0 holds the whole chord.
			case InputButtonType.EnterRage:
			case InputButtonType.EnterRageSimple:
				if (controllerFont == ControllerFonts.SwitchMiniL || controllerFont == ControllerFonts.SwitchMiniR) {
					outFontChars.Add("[SL]{+}[SR]");
				} else {
					outFontChars.Add("[ZL]{+}[ZR]");
				}

				break;
			// Unlike ButtonSwitch, there is no MiniL minus case here, so MiniL shows plus.
			case InputButtonType.Pause:
				if (controllerFont == ControllerFonts.SwitchPro) {
					outFontChars.Add("[PPlus]");
				} else {
					outFontChars.Add("[PLUS]");
				}

				break;
			case InputButtonType.Start:
				if (controllerFont == ControllerFonts.SwitchPro) {
					outFontChars.Add("[PPlus]");
				} else {
					outFontChars.Add("[PLUS]");
				}

				break;
			// ResetInput is "[Y]" for every Switch font here, whereas ButtonSwitch gives Mini
			// fonts "[DL]".
			case InputButtonType.ResetInput:
				outFontChars.Add("[Y]");
				break;
			default:
				return ButtonFromMapping(ID, controllerFont);
		}

		return outFontChars;
	}

	/// <summary>
	/// Resolves an action to raw element names. Each case picks the Rewired action name (the enum
	/// name unless renamed), the map category, and the axis pole; directional and rage cases return
	/// early with their own lookups, and the rest share the single positive-pole lookup at the end.
	/// </summary>
	private static List<string> GetMappingFor(int controllerId, InputButtonType buttonType, ControllerFonts controllerFront, ControllerType cType, ControlSettings.SettingsControllerPreset preset) {
		var actionName = buttonType.ToString();
		var identifiersToReturn = new List<string>();
		var layoutName = "Default";
		if (cType == ControllerType.Keyboard) {
			// Keyboard layouts are chosen by font: Keyboard reads "Player1" and any other font
			// reads "Player2".
			layoutName = controllerFront == ControllerFonts.Keyboard ? "Player1" : "Player2";
		} else {
			Controller c = ReInput.controllers.GetController(ControllerType.Joystick, controllerId);
			// Joystick layouts come from JoystickMapper for the main player, the controller and
			// the preset; c is null if no joystick has that id.
			layoutName = Singleton<JoystickMapper>.Instance.GetCurrentLayout(Singleton<MenuSelections>.Instance.MainPlayerSetup, c, preset);
		}

		// The menu category is the default, so actions not listed in the switch below, as well as
		// the listed menu actions, are read from it.
		var categoryName = JoystickMapper.GetMenuControlLayout();

		switch (buttonType) {
			case InputButtonType.Confirm:
				categoryName = JoystickMapper.GetMenuControlLayout();
				break;
			case InputButtonType.Back:
				categoryName = JoystickMapper.GetMenuControlLayout();
				break;
			case InputButtonType.Toggle:
				categoryName = JoystickMapper.GetMenuControlLayout();
				break;
			case InputButtonType.SwitchLeft:
				categoryName = JoystickMapper.GetMenuControlLayout();
				break;
			case InputButtonType.SwitchRight:
				categoryName = JoystickMapper.GetMenuControlLayout();
				break;
			// Attack and Special are stored under different Rewired action names than their enum
			// names.
			case InputButtonType.Attack:
				actionName = "ButtonA";
				categoryName = "CharacterController";
				break;
			case InputButtonType.Special:
				actionName = "ButtonB";
				categoryName = "CharacterController";
				break;
			case InputButtonType.Dash:
				categoryName = "CharacterController";
				break;
			case InputButtonType.EnterRage: {
				categoryName = "CharacterController";

				// Left and right rage bindings are appended one after the other. Each missing map
				// contributes one "" entry, so the list is never empty, but it may hold blanks.
				AddStringsRangeSafe(ref identifiersToReturn, LoadIdentifierFromMaps("RageL", cType, controllerId, categoryName, layoutName, Pole.Positive));
				AddStringsRangeSafe(ref identifiersToReturn, LoadIdentifierFromMaps("RageR", cType, controllerId, categoryName, layoutName, Pole.Positive));

				return identifiersToReturn;
			}
			case InputButtonType.EnterRageSimple: {
				categoryName = "CharacterController";

				// The simple variant passes useFirstInputOnly, taking at most the first matching
				// element map for each side.
				AddStringsRangeSafe(ref identifiersToReturn, LoadIdentifierFromMaps("RageL", cType, controllerId, categoryName, layoutName, Pole.Positive, true));
				AddStringsRangeSafe(ref identifiersToReturn, LoadIdentifierFromMaps("RageR", cType, controllerId, categoryName, layoutName, Pole.Positive, true));

				return identifiersToReturn;
			}
			case InputButtonType.Move:
				categoryName = "CharacterController";

				if (cType == ControllerType.Keyboard) {
					// Four lookups in this fixed order give up, down, right, left, which
					// FormatTextKeyboardTutorial relies on when joining keys.
					AddStringsRangeSafe(ref identifiersToReturn, LoadIdentifierFromMaps("Vertical Movement", cType, controllerId, categoryName, layoutName, Pole.Positive));
					AddStringsRangeSafe(ref identifiersToReturn, LoadIdentifierFromMaps("Vertical Movement", cType, controllerId, categoryName, layoutName, Pole.Negative));
					AddStringsRangeSafe(ref identifiersToReturn, LoadIdentifierFromMaps("Horizontal Movement", cType, controllerId, categoryName, layoutName, Pole.Positive));
					AddStringsRangeSafe(ref identifiersToReturn, LoadIdentifierFromMaps("Horizontal Movement", cType, controllerId, categoryName, layoutName, Pole.Negative));
				} else {
					// Joystick Move returns an empty list after logging; GetActualMappingFor
					// avoids reaching here by answering "[LS]" itself.
					Debug.LogError("Can't ask Move for controller");
				}

				return identifiersToReturn;
			case InputButtonType.Jump:
				categoryName = "CharacterController";
				break;
			case InputButtonType.Pause:
				categoryName = "CharacterController";
				break;
			case InputButtonType.Toggle2:
				categoryName = JoystickMapper.GetMenuControlLayout();
				break;
			case InputButtonType.ResetInput:
				categoryName = JoystickMapper.GetMenuControlLayout();
				break;
			case InputButtonType.Start:
				categoryName = JoystickMapper.GetMenuControlLayout();
				break;
			case InputButtonType.MoveU:
				categoryName = "CharacterController";
				// Single directions read one pole of the movement axis: positive vertical for up
				// and negative for down, positive horizontal for right and negative for left.
				AddStringsRangeSafe(ref identifiersToReturn, LoadIdentifierFromMaps("Vertical Movement", cType, controllerId, categoryName, layoutName, Pole.Positive));
				return identifiersToReturn;
			case InputButtonType.MoveD:
				categoryName = "CharacterController";
				AddStringsRangeSafe(ref identifiersToReturn, LoadIdentifierFromMaps("Vertical Movement", cType, controllerId, categoryName, layoutName, Pole.Negative));
				return identifiersToReturn;
			case InputButtonType.MoveR:
				categoryName = "CharacterController";
				AddStringsRangeSafe(ref identifiersToReturn, LoadIdentifierFromMaps("Horizontal Movement", cType, controllerId, categoryName, layoutName, Pole.Positive));
				return identifiersToReturn;
			case InputButtonType.MoveL:
				categoryName = "CharacterController";
				AddStringsRangeSafe(ref identifiersToReturn, LoadIdentifierFromMaps("Horizontal Movement", cType, controllerId, categoryName, layoutName, Pole.Negative));
				return identifiersToReturn;
			// D-pad actions are renamed to their Rewired names without underscores.
			case InputButtonType.Dpad_Down:
				categoryName = "CharacterController";
				actionName = "DpadDown";
				break;
			case InputButtonType.Dpad_Up:
				categoryName = "CharacterController";
				actionName = "DpadUp";
				break;
			case InputButtonType.Dpad_Left:
				categoryName = "CharacterController";
				actionName = "DpadLeft";
				break;
			case InputButtonType.Dpad_Right:
				categoryName = "CharacterController";
				actionName = "DpadRight";
				break;
			default:
				break;
		}

		// Shared tail lookup for every case that breaks out of the switch, always on the positive
		// pole.
		AddStringsRangeSafe(ref identifiersToReturn, LoadIdentifierFromMaps(actionName, cType, controllerId, categoryName, layoutName, Pole.Positive));
		return identifiersToReturn;
	}

	/// <summary>
	/// A null range, meaning no controller map was found, becomes one empty string, so the list
	/// gains an entry instead of staying empty. A found map with no matching bindings adds nothing.
	/// </summary>
	private static void AddStringsRangeSafe(ref List<string> outputList, string[] rangeToAdd) {
		if (rangeToAdd != null) {
			outputList.AddRange(rangeToAdd);
		} else {
			outputList.Add(string.Empty);
		}
	}

	/// <summary>
	/// Category id 1 names the gameplay category; every other id, including 0 and negatives, falls
	/// back to the menu layout name.
	/// </summary>
	public static string CategoryIdToString(int categoryId) {
		if (categoryId == 1) {
			return "CharacterController";
		}

		return JoystickMapper.GetMenuControlLayout();
	}

	public static List<string> FontButtonsFromMappingsIdentifiers(string[] identifiers, ControllerFonts controllerFont) {
		// Keyboard identifiers are already display names, so they are copied into a new list
		// untranslated.
		if (controllerFont == ControllerFonts.Keyboard || controllerFont == ControllerFonts.KeyboardSecondary) {
			return new List<string>(identifiers);
		}

		var outputFontButtons = new List<string>();
		// Output keeps the input's order and length, one tag per identifier.
		for (var i = 0; i < identifiers.Length; i++) {
			outputFontButtons.Add(FontButtonsFromMappingPerIdentifier(identifiers[i], controllerFont));
		}

		return outputFontButtons;
	}
	/// <summary>
	/// Picks the translation table by font; PS4, GameCube, both keyboard fonts and any unlisted
	/// font all use the general table.
	/// </summary>
	public static string FontButtonsFromMappingPerIdentifier(string inputIdentifier, ControllerFonts controllerFont) {
		switch (controllerFont) {
			case ControllerFonts.SwitchHandheld:
			case ControllerFonts.SwitchMiniL:
			case ControllerFonts.SwitchPro:
			case ControllerFonts.SwitchMiniR:
			case ControllerFonts.SwitchDual:
				return MappingButtonSwitchFull(inputIdentifier);
			case ControllerFonts.PS4:
			case ControllerFonts.Keyboard:
			case ControllerFonts.GameCube:
			case ControllerFonts.KeyboardSecondary:
			default:
				return MappingButtonGeneralControllers(inputIdentifier);
		}
	}

	/// <summary>
	/// Maps Switch element names to font tags, accepting both the "Stick …" and "Left Stick …"
	/// spellings. Stick clicks map to the down-direction tags: Left Stick Button gives [LD] and
	/// Right Stick Button gives [RSD].
	/// </summary>
	public static string MappingButtonSwitchFull(string mappingID) {
		switch (mappingID) {
			case "Stick Left":
			case "Left Stick Left":
				return "[LL]";
			case "Stick Right":
			case "Left Stick Right":
				return "[LR]";
			case "Stick Down":
			case "Left Stick Down":
			case "Left Stick Button":
				return "[LD]";
			case "Stick Up":
			case "Left Stick Up":
				return "[LU]";
			case "Right Stick Up":
				return "[RSU]";
			case "Right Stick Button":
			case "Right Stick Down":
				return "[RSD]";
			case "Right Stick Left":
				return "[RSL]";
			case "Right Stick Right":
				return "[RSR]";
			case "A":
				return "[A]";
			case "B":
				return "{B}";
			case "X":
				return "[X]";
			case "Y":
				return "[Y]";
			case "L":
				return "[LT]";
			case "R":
				return "[RT]";
			case "ZL":
				return "[ZL]";
			case "ZR":
				return "[ZR]";
			case "SL":
				return "[SL]";
			case "SR":
				return "[SR]";
			case "Minus":
				return "[MIN]";
			case "Plus":
				return "[PLUS]";
			case "D-Pad Right":
			case "Right Button":
				return "[AR]";
			case "D-Pad Left":
			case "Left Button":
				return "[AL]";
			case "D-Pad Down":
			case "Down Button":
				return "{AD}";
			case "D-Pad Up":
			case "Up Button":
				return "[AU]";
			case "Z":
				return "[Z]";
			default:
				// Unknown names are logged and returned unchanged, so the raw element name appears
				// in the UI text.
				Debug.Log("Button String: " + mappingID);
				return mappingID;
		}
	}
	/// <summary>
	/// Folds several controller naming styles into one tag set: descriptive names, shape names such
	/// as Cross or Circle, numbered shoulder names, and lowercase variants. For example "Cross",
	/// "cross button" and "A" all give "[A]".
	/// </summary>
	public static string MappingButtonGeneralControllers(string mappingID) {
		switch (mappingID) {
			case "Left Stick Left":
			case "left stick left":
				return "[LL]";
			case "Left Stick Right":
			case "left stick right":
				return "[LR]";
			case "Left Stick Down":
			case "left stick down":
				return "[LD]";
			case "Left Stick Button":
			case "L3 button":
				return "[LS]";
			case "Right Stick Button":
			case "R3 button":
				return "[RS]";
			case "Left Stick Up":
			case "left stick up":
				return "[LU]";
			case "Left Trigger":
			case "L Press":
			case "L":
			case "L2":
			case "L2 button":
				return "[LT]";
			case "Right Trigger":
			case "R Press":
			case "R":
			case "R2":
			case "R2 button":
				return "[RT]";
			case "A":
			case "Cross":
			case "cross button":
				return "[A]";
			case "B":
			case "Circle":
			case "circle button":
				return "{B}";
			case "X":
			case "Square":
			case "square button":
				return "[X]";
			case "Y":
			case "Triangle":
			case "triangle button":
				return "[Y]";
			case "Left Shoulder":
			case "L1":
			case "L1 button":
				return "[LB]";
			case "Right Shoulder":
			case "R1":
			case "R1 button":
				return "[RB]";
			case "Back":
			case "Menu":
			case "Guide":
				return "[SEL]";
			case "Share":
			case "PS Button":
				return "[HOME]";
			case "Touchpad Button":
			case "touch pad button":
				return "[TP]";
			case "View":
			case "Start":
			case "Options":
			case "OPTIONS button":
				return "[STRT]";
			case "D-Pad Up":
			case "up button":
				return "[DU]";
			case "D-Pad Right":
			case "right button":
				return "[DR]";
			case "D-Pad Left":
			case "left button":
				return "[DL]";
			case "D-Pad Down":
			case "down button":
				return "{DD}";
			case "Right Stick Up":
			case "right stick up":
				return "[RSU]";
			case "Right Stick Right":
			case "right stick right":
				return "[RSR]";
			case "Right Stick Left":
			case "right stick left":
				return "[RSL]";
			case "Right Stick Down":
			case "right stick down":
				return "[RSD]";
			case "Z":
				// "Z" becomes "[ZT]" here but "[Z]" in the Switch table.
				return "[ZT]";
			default:
				// Unknown names pass through unchanged and, unlike the Switch table, are not
				// logged.
				return mappingID;
		}
	}

	/// <summary>
	/// Reads the system player's map for the given controller, category and layout, not the main
	/// player's; a missing map returns null rather than an empty array.
	/// </summary>
	public static string[] LoadIdentifierFromMaps(string aName, ControllerType controllerType, int controllerId, string actionCategory, string layout, Pole axisContribution, bool useFirstInputOnly = false) {
		ControllerMap cMap = ReInput.players.SystemPlayer.controllers.maps.GetMap(controllerType, controllerId, actionCategory, layout);
		if (cMap != null) {
			var allInputs = new List<string>();
			// An unknown action name logs an error and yields an empty array, which
			// AddStringsRangeSafe adds as nothing.
			var aId = ReInput.mapping.GetAction(aName);

			if (aId != null) {
				foreach (ActionElementMap aem in cMap.AllMaps) {
					// Only element maps for this action whose axis contribution matches the
					// requested pole are kept, so each direction of a movement axis is read
					// separately.
					if (aem.actionId == aId.id && aem.axisContribution == axisContribution) {
						var inData = "NONE";
						if (controllerType == ControllerType.Keyboard) {
							inData = aem.elementIdentifierName;
							// Keyboard names have arrow names replaced by arrow glyphs before
							// splitting, which is why the caches hold "↑" rather than "Up Arrow".
							var specChar = StringToSpecialCharacter(inData);
							// A name containing '+' is split into its parts, and each part is
							// added once across all matches; for example "A+B" followed by "B"
							// yields "A", "B".
							var listData = specChar.Split('+');
							for (var i = 0; i < listData.Length; i++) {
								if (!allInputs.Contains(listData[i])) {
									allInputs.Add(listData[i]);
								}
							}

							// With useFirstInputOnly the loop stops after the first matching
							// element map, keeping all of that map's '+' parts.
							if (useFirstInputOnly) {
								break;
							}
						} else {
							// Joystick names are split and de-duplicated the same way but keep
							// their original spelling, since the font tables match on the plain
							// names.
							inData = aem.elementIdentifierName;
							var listData = inData.Split('+');
							for (var i = 0; i < listData.Length; i++) {
								if (!allInputs.Contains(listData[i])) {
									allInputs.Add(listData[i]);
								}
							}

							if (useFirstInputOnly) {
								break;
							}
						}
					}
				}
			} else {
				Debug.LogError("No action found with name: " + aName);
			}

			return allInputs.ToArray();
		}

		return null;
	}

	/// <summary>
	/// Replaces the four arrow key names with single arrow glyphs; other text is untouched.
	/// </summary>
	public static string StringToSpecialCharacter(string inputName) {
		inputName = inputName.Replace("Up Arrow", "↑");
		inputName = inputName.Replace("Down Arrow", "↓");
		inputName = inputName.Replace("Left Arrow", "←");
		inputName = inputName.Replace("Right Arrow", "→");
		return inputName;
	}

	/// <summary>
	/// Inverse of StringToSpecialCharacter, so a round trip restores "Up Arrow" from "↑"; it runs
	/// on whole tutorial strings as well as single key names.
	/// </summary>
	public static string StringRemoveSpecialCharacter(string inputText) {
		inputText = inputText.Replace("↑", "Up Arrow");
		inputText = inputText.Replace("↓", "Down Arrow");
		inputText = inputText.Replace("←", "Left Arrow");
		inputText = inputText.Replace("→", "Right Arrow");
		return inputText;
	}

	private enum SwitchControllerMode {
		Handheld,
		SmallDetached,
		Pro
	}
}
