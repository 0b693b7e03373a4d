using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using UnityEngine;
using Debug = UnityEngine.Debug;
using URandom = UnityEngine.Random;

/// <summary>
/// Shared helpers of the game: physics rays with debug drawing, the byte layouts of a player's frame
/// inputs and position (replays and lockstep messages), ids, versions and small collection tools.
/// </summary>
public static class NordevexTools
{
	/// <summary>
	/// Length of one gameplay frame in seconds (the game runs at 60 frames per second).
	/// </summary>
	public const float FRAME = 1f / 60f;

	/// <summary>
	/// Bytes of one frame of inputs: the horizontal and vertical axes as one signed byte each (steps of
	/// 1/125, as InputEvents keeps them), then the buttons as 16 bits, in the order of the button
	/// references. Replays write and read each frame as this many bytes.
	/// </summary>
	public const int playerInputsSize = 4;

	/// <summary>
	/// Bytes of one character position: x and y as floats.
	/// </summary>
	public const int playerPositionSize = 8;

	const int MAX_SERIALIZED_BUTTONS = 16;
	const int BUTTONS_OFFSET = 2;

	/// <summary>
	/// Largest distance between two positions that still counts as the same (lockstep and replay checks).
	/// </summary>
	const float POSITION_TOLERANCE = 0.001f;

	#region Physics

	/// <summary>
	/// Physics raycast that also draws the ray (to the hit point when it hits) in the given colour.
	/// </summary>
	public static bool Raycast(Vector3 origin, Vector3 direction, float distance, int layerMask, out RaycastHit hit, Color debugColor)
	{
		bool hasHit = Physics.Raycast(origin, direction, out hit, distance, layerMask);

		if (hasHit)
		{
			Debug.DrawLine(origin, hit.point, debugColor);
		}
		else if (!float.IsInfinity(distance))
		{
			Debug.DrawLine(origin, origin + direction.normalized * distance, debugColor);
		}

		return hasHit;
	}

	#endregion

	#region Frame serialization

	public static void PlayerInputsToBytes(InputEvents[] inputs, byte[] buffer, int startIndex)
	{
		BinarySerializable.CheckBuffer(buffer, startIndex + playerInputsSize);

		sbyte horizontal = 0;
		sbyte vertical = 0;
		int buttons = 0;
		int buttonIndex = 0;

		for (int i = 0; i < inputs.Length; i++)
		{
			switch (inputs[i].inputType)
			{
				case InputType.HorizontalAxis:
					if (inputs[i].axis != 0) horizontal = inputs[i].GetAxisAsSByte();
					break;
				case InputType.VerticalAxis:
					if (inputs[i].axis != 0) vertical = inputs[i].GetAxisAsSByte();
					break;
				default:
					if (buttonIndex < MAX_SERIALIZED_BUTTONS && inputs[i].button)
					{
						buttons |= 1 << buttonIndex;
					}
					buttonIndex++;
					break;
			}
		}

		buffer[startIndex] = (byte)horizontal;
		buffer[startIndex + 1] = (byte)vertical;
		buffer[startIndex + BUTTONS_OFFSET] = (byte)(buttons & 0xFF);
		buffer[startIndex + BUTTONS_OFFSET + 1] = (byte)((buttons >> 8) & 0xFF);
	}

	public static InputEvents[] PlayerInputsFromBytes(RewiredInputReference[] inputReferences, byte[] buffer, int startIndex)
	{
		InputEvents[] inputs = new InputEvents[inputReferences.Length];
		PlayerInputsFromBytes(inputReferences, ref inputs, buffer, startIndex);
		return inputs;
	}

	/// <summary>
	/// Reads one frame of inputs into the given array (made anew when missing or of the wrong length),
	/// one slot per input reference.
	/// </summary>
	public static void PlayerInputsFromBytes(RewiredInputReference[] inputReferences, ref InputEvents[] inputs, byte[] buffer, int startIndex)
	{
		BinarySerializable.CheckBuffer(buffer, startIndex + playerInputsSize);

		if (inputs == null || inputs.Length != inputReferences.Length)
		{
			inputs = new InputEvents[inputReferences.Length];
		}

		float horizontal = (sbyte)buffer[startIndex] / 125f;
		float vertical = (sbyte)buffer[startIndex + 1] / 125f;
		int buttons = buffer[startIndex + BUTTONS_OFFSET] | (buffer[startIndex + BUTTONS_OFFSET + 1] << 8);
		int buttonIndex = 0;

		for (int i = 0; i < inputReferences.Length; i++)
		{
			switch (inputReferences[i].inputType)
			{
				case InputType.HorizontalAxis:
					inputs[i] = new InputEvents(InputType.HorizontalAxis, horizontal);
					break;
				case InputType.VerticalAxis:
					inputs[i] = new InputEvents(InputType.VerticalAxis, vertical);
					break;
				default:
					inputs[i] = new InputEvents(buttonIndex < MAX_SERIALIZED_BUTTONS && (buttons & (1 << buttonIndex)) != 0);
					buttonIndex++;
					break;
			}
		}
	}

	public static void PlayerPositionToBytes(Vector2 position, byte[] buffer, int startIndex)
	{
		BinarySerializable.Write(position.x, buffer, startIndex);
		BinarySerializable.Write(position.y, buffer, startIndex + sizeof(float));
	}

	public static Vector2 PlayerPositionFromBytes(byte[] buffer, int startIndex)
	{
		float x, y;
		BinarySerializable.Read(out x, buffer, startIndex);
		BinarySerializable.Read(out y, buffer, startIndex + sizeof(float));
		return new Vector2(x, y);
	}

	/// <summary>
	/// Writes an int in the machine's byte order, as BitConverter.ToInt32 reads it back.
	/// </summary>
	public static void IntToBytes(int value, byte[] buffer, int startIndex)
	{
		BinarySerializable.Write(value, buffer, startIndex);
	}

	public static bool CompareCharacterPositions(Vector2 a, Vector2 b)
	{
		return Mathf.Abs(a.x - b.x) <= POSITION_TOLERANCE && Mathf.Abs(a.y - b.y) <= POSITION_TOLERANCE;
	}

	#endregion

	#region Ids and versions

	public static string PlayerIdToString(ulong playerId)
	{
		return playerId.ToString();
	}

	/// <summary>
	/// Parses an id written by PlayerIdToString; anything else gives 0 (no online id).
	/// </summary>
	public static ulong PlayerIdFromString(string playerId)
	{
		ulong id;
		return ulong.TryParse(playerId, out id) ? id : 0;
	}

	/// <summary>
	/// Packs the game version "major.minor.patch[.build]" into one number, a byte per part, so that
	/// matchmaking only pairs players of the same version.
	/// </summary>
	public static uint AppVersionToUInt()
	{
		string version = EntryPoint.PRELOADED_CONFIG != null ? EntryPoint.PRELOADED_CONFIG.version : null;
		if (string.IsNullOrEmpty(version))
		{
			return 0;
		}

		string[] parts = version.Split('.');
		uint result = 0;
		for (int i = 0; i < 4; i++)
		{
			uint part = 0;
			if (i < parts.Length)
			{
				uint.TryParse(parts[i].Trim(), out part);
			}
			result = (result << 8) | (part & 0xFF);
		}

		return result;
	}

	public static string ToRoman(int number)
	{
		if (number <= 0)
		{
			return number.ToString();
		}

		int[] values = { 1000, 900, 500, 400, 100, 90, 50, 40, 10, 9, 5, 4, 1 };
		string[] numerals = { "M", "CM", "D", "CD", "C", "XC", "L", "XL", "X", "IX", "V", "IV", "I" };

		StringBuilder sb = new StringBuilder();
		for (int i = 0; i < values.Length; i++)
		{
			while (number >= values[i])
			{
				sb.Append(numerals[i]);
				number -= values[i];
			}
		}

		return sb.ToString();
	}

	#endregion

	#region Collections

	public static T GetRandom<T>(params T[] options)
	{
		if (options == null || options.Length == 0)
		{
			return default(T);
		}

		return options[URandom.Range(0, options.Length)];
	}

	/// <summary>
	/// Returns a copy of the array without the element at index.
	/// </summary>
	public static T[] RemoveAt<T>(T[] array, int index)
	{
		T[] result = new T[array.Length - 1];
		Array.Copy(array, 0, result, 0, index);
		Array.Copy(array, index + 1, result, index, array.Length - index - 1);
		return result;
	}

	/// <summary>
	/// Stable in-place sort, fast on the short, nearly sorted lists it is used on and free of allocations.
	/// </summary>
	public static void NordevexInsertionSort<T>(List<T> list, Comparison<T> comparison)
	{
		for (int i = 1; i < list.Count; i++)
		{
			T item = list[i];
			int j = i - 1;
			while (j >= 0 && comparison(list[j], item) > 0)
			{
				list[j + 1] = list[j];
				j--;
			}
			list[j + 1] = item;
		}
	}

	#endregion

	#region Debug

	public static void DebugDrawRectangle(Rect rect)
	{
		Color color = Color.yellow;
		Vector3 bottomLeft = new Vector3(rect.xMin, rect.yMin);
		Vector3 bottomRight = new Vector3(rect.xMax, rect.yMin);
		Vector3 topLeft = new Vector3(rect.xMin, rect.yMax);
		Vector3 topRight = new Vector3(rect.xMax, rect.yMax);

		Debug.DrawLine(bottomLeft, bottomRight, color);
		Debug.DrawLine(bottomRight, topRight, color);
		Debug.DrawLine(topRight, topLeft, color);
		Debug.DrawLine(topLeft, bottomLeft, color);
	}

	public static void DebugDrawTriangle(Vector2 a, Vector2 b, Vector2 c, Color color)
	{
		Debug.DrawLine(a, b, color);
		Debug.DrawLine(b, c, color);
		Debug.DrawLine(c, a, color);
	}

	public static void DrawGizmosRectangle(Rect rect)
	{
		Vector3 bottomLeft = new Vector3(rect.xMin, rect.yMin);
		Vector3 bottomRight = new Vector3(rect.xMax, rect.yMin);
		Vector3 topLeft = new Vector3(rect.xMin, rect.yMax);
		Vector3 topRight = new Vector3(rect.xMax, rect.yMax);

		Gizmos.DrawLine(bottomLeft, bottomRight);
		Gizmos.DrawLine(bottomRight, topRight);
		Gizmos.DrawLine(topRight, topLeft);
		Gizmos.DrawLine(topLeft, bottomLeft);
	}

	/// <summary>
	/// Shows the file in the Windows file explorer; elsewhere opens the folder that holds it.
	/// </summary>
	public static void OpenWinExplorerAtFile(string filePath)
	{
		if (string.IsNullOrEmpty(filePath))
		{
			return;
		}

		string fullPath = Path.GetFullPath(filePath);
		if (Environment.OSVersion.Platform == PlatformID.Win32NT)
		{
			Process.Start("explorer.exe", "/select,\"" + fullPath + "\"");
		}
		else
		{
			Application.OpenURL("file://" + Path.GetDirectoryName(fullPath));
		}
	}

	#endregion
}
