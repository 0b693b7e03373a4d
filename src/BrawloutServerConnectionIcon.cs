using BeldeTec.Core;
using UnityEngine;

/// <summary>
/// Shows whether the online service is being connected to (connecting) or cannot be reached
/// (offline); with the service available both are hidden. Updated when enabled and whenever the
/// service's state changes while shown.
/// </summary>
public class BrawloutServerConnectionIcon : MonoBehaviour
{
	public GameObject connecting;
	public GameObject offline;

	private bool _stateKnown;
	private bool _lastAvailable;
	private bool _lastConnecting;

	protected virtual void OnEnable()
	{
		UpdateState();
	}

	protected virtual void Update()
	{
		bool available = BeldeTecApi.IsAvailable;
		bool isConnecting = BeldeTecApi.IsConnecting;
		if (_stateKnown && (available != _lastAvailable || isConnecting != _lastConnecting))
		{
			UpdateState();
		}
		_stateKnown = true;
		_lastAvailable = available;
		_lastConnecting = isConnecting;
	}

	protected virtual void UpdateState()
	{
		bool available = BeldeTecApi.IsAvailable;
		connecting.SetActive(!available && BeldeTecApi.IsConnecting);
		offline.SetActive(!available && !BeldeTecApi.IsConnecting);
	}
}
