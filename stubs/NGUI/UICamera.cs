// Stand-in for NGUI's UICamera: the UI cameras in use and the sending of UI messages to objects (no input is read here).
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class UICamera : MonoBehaviour
{
	/// <summary>Every enabled UI camera.</summary>
	public static BetterList<UICamera> list = new BetterList<UICamera>();

	public bool useMouse = true;

	private Camera _camera;

	public Camera cachedCamera
	{
		get
		{
			if (_camera == null)
			{
				_camera = GetComponent<Camera>();
			}
			return _camera;
		}
	}

	private void OnEnable()
	{
		list.Add(this);
	}

	private void OnDisable()
	{
		list.Remove(this);
	}

	/// <summary>Sends the message, with its argument, to the object's scripts, if the object is active.</summary>
	public static void Notify(GameObject go, string funcName, object obj)
	{
		if (go != null && go.activeInHierarchy)
		{
			go.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
		}
	}

	public delegate float GetAxisFunc(string name);

	/// <summary>Reads an input axis by name; no axis reaches the engine stand-in, so 0 until a host sets its own reader.</summary>
	public static GetAxisFunc GetAxis = name => 0f;

	/// <summary>The enabled UI camera that draws the layer, or null.</summary>
	public static UICamera FindCameraForLayer(int layer)
	{
		int mask = 1 << layer;
		for (int i = 0; i < list.size; ++i)
		{
			UICamera cam = list[i];
			Camera c = cam.cachedCamera;
			if (c != null && (c.cullingMask & mask) != 0)
			{
				return cam;
			}
		}
		return null;
	}
}
