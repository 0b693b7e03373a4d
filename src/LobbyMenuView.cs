/*
 * Lobby menu view holding the list-item prefab, grid, scroll view, loading indicator, and the
 * state for searching for and creating lobbies, with a local or online lobby type.
 */
using UnityEngine;
using System.Collections.Generic;
using Rewired;

public class LobbyMenuView : BaseMenuView
{
	public UIWaitingOnlineConnection loadingIndicator;

	public UILobbyListItem uiLobbyListItemPrefab;
	public UIGrid grid;
	public UIScrollView _scrollView;

	List<UILobbyListItem> allItems = new List<UILobbyListItem>();
	
	public enum LobbyType
	{
		Local,
		Online
	}
	public LobbyType _lobbyType = LobbyType.Local;
	
	bool searchingForLobbies = false;
	bool searchingForlobbiesActual;
	
	bool creatingLobby = false;

	float lastSeachAt = -1;
	const float SEARCH_TIMEOUT = 6;

	Coroutine searchCoroutine;
	Coroutine createHostCoroutine;

	/// <summary>
	/// Uses activeSelf, so an inactive parent does not make this report false.
	/// </summary>
	public override bool IsVisible()
	{
		return gameObject.activeSelf;
	}
}
