/*
 * Shows paged online match history for the main player, or for playerId when opened from another
 * player's profile. Show takes the input tip entries from whichever parent view is open. It
 * subscribes to the availability event, then either waits for a connection or clears the grid and
 * requests the first page. The response callback reuses or creates grid rows keyed by match id.
 * Update shows a load-more tip when the last row is selected. The Y input cycles the request type
 * through LoadNextRequestType, which clears the grid and reloads.
 */
using System.Collections;
using System.Collections.Generic;
using BeldeTec.Core;
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class MatchHistorySection : OnlineReplaySection
{
	public GameObject loading;
	public OnlineReplayItem replayItemPrefab;
	public GameObject emptyResult;
	public UIGrid grid;
	public UILabel labelHeader;
	public GameObject holder;

	public GameObject waitingForOnlineConnection;
	/// <summary>
	/// An empty value means the main player; OtherPlayerProfileMenuView sets it in Show.
	/// </summary>
	[System.NonSerialized]
	public string playerId;
	
	private UIScrollView _scrollView;
	private MatchHistoryRequestType _requestType;
	private UIInputMappingEntry uiInputSelect;
	private UIInputMappingEntry uiInputX;
	private UIInputMappingEntry uiInputY;
	/// <summary>
	/// True from sending a request until its success or error callback runs.
	/// </summary>
	private bool _isLoadingReplays;

	private void Awake()
	{
		_scrollView = NGUITools.FindInParents<UIScrollView>(grid.gameObject);
		_requestType = MatchHistoryRequestType.All;
	}

	private void Update()
	{
		// Runs every frame to keep the select and load-more tips in line with the current
		// selection. It repositions the tip row only when a tip was newly shown or the select tip
		// was hidden.
		if (IsVisible && !waitingForOnlineConnection.gameObject.activeInHierarchy)
		{
			OnlineReplayItem selected = parentMenuView.GetSelectedObject(BaseMenuView.mainPlayerIndex, 0) as OnlineReplayItem;
			bool changedInputTips = false;
			if (selected)
			{
				if (!uiInputSelect.gameObject.activeSelf)
				{
					uiInputSelect.gameObject.SetActive(true);
					uiInputSelect.labelInputName.text = Localization.Get("VIEW_MATCH");
					changedInputTips = true;
				}

				// The load-more tip appears only once at least 20 rows exist and the last grid
				// child is selected. For example, with 20 rows, selecting the 20th shows it.
				if (grid.transform.childCount >= 20 && selected.transform == grid.transform.GetChild(grid.transform.childCount - 1))
				{
					if (!uiInputX.gameObject.activeSelf)
					{
						uiInputX.gameObject.SetActive(true);
						changedInputTips = true;
					}
				}
				else if (uiInputX.gameObject.activeSelf)
				{
					uiInputX.gameObject.SetActive(false);
				}
			}
			else if (uiInputSelect.gameObject.activeSelf)
			{
				uiInputSelect.gameObject.SetActive(false);
				changedInputTips = true;
			}

			if (changedInputTips)
			{
				parentMenuView.uiInputTips.Reposition();
			}
		}
	}

	public override void Show()
	{
		if (parentMenuView is StatsMenuView)
		{
			StatsMenuView parentView = parentMenuView as StatsMenuView;
			uiInputSelect = parentView.uiInputSelect;
			uiInputX = parentView.uiInputX;
			uiInputY = parentView.uiInputY;
		}
		else if (parentMenuView is OtherPlayerProfileMenuView)
		{
			OtherPlayerProfileMenuView parentView = parentMenuView as OtherPlayerProfileMenuView;
			playerId = parentView.playerId;
			uiInputSelect = parentView.uiInputSelect;
			uiInputX = parentView.uiInputX;
			uiInputY = parentView.uiInputY;

			BaseMenuController<MainMenuController>.Instance.characterShowcase.ShowShowcase(true);
		}

		// The input entries must be assigned before this call and before Refresh, because both
		// read them.
		base.Show();

#pragma warning disable 0618
		// Subscribed on every Show, whether online or not; Hide removes it.
		BeldeTecApi.OnBeldeTecAvailable += UpdateNetworkConnection;
#pragma warning restore 0618

		if (!BeldeTecApi.IsAvailable)
		{
			// Offline: only the waiting panel shows, and the grid is filled later by
			// UpdateNetworkConnection.
			waitingForOnlineConnection.SetActive(true);
			holder.SetActive(false);
			Singleton<OnlineHelper>.Instance.OnUserTriesToGetOnline();
		}
		else
		{
			waitingForOnlineConnection.SetActive(false);
			holder.SetActive(true);
			ClearGrid();
			emptyResult.SetActive(false);
			UpdateRequestType();
			LoadReplays();
		}
	}

	public override void Hide(System.Action onHideDelayed)
	{
		uiInputX.gameObject.SetActive(false);
		uiInputY.gameObject.SetActive(false);
		parentMenuView.uiInputTips.Reposition();
		waitingForOnlineConnection.gameObject.SetActive(false);
#pragma warning disable 0618
		BeldeTecApi.OnBeldeTecAvailable -= UpdateNetworkConnection;
#pragma warning restore 0618
		base.Hide(onHideDelayed);
	}

	public override void Refresh()
	{
		UpdateNetworkConnectionState(BeldeTecApi.IsAvailable);
		uiInputY.gameObject.SetActive(true);
		uiInputX.labelInputName.text = Localization.Get("LOAD_MORE");
		uiInputX.gameObject.SetActive(false);
		parentMenuView.uiInputTips.Reposition();
	}

	/// <summary>
	/// Each row's click handler is detached before destruction. Unity's Destroy is deferred to the
	/// end of the frame, so rows are deactivated first to hide them at once.
	/// </summary>
	protected void ClearGrid()
	{
		Transform gridTransform = grid.transform;
		for (int i = 0, n = gridTransform.childCount; i < n; i++)
		{
			GameObject obj = gridTransform.GetChild(i).gameObject;
			OnlineReplayItem onlineItem = obj.GetComponent<OnlineReplayItem>();
			if (onlineItem)
			{
				onlineItem.OnButtonClick -= Item_OnButtonClick;
			}
			obj.SetActive(false);
			Destroy(obj);
		}
	}

	public virtual void LoadReplays(bool loadMore = false)
	{
		LoadReplaysActual(loadMore);
	}

	private void LoadReplaysActual(bool loadMore = false)
	{
		if (BeldeTecApi.IsAvailable)
		{
			BeldeTecRequest req = new BeldeTecRequest("GetPlayerMatchHistoryRequest");
			// The server gets the enum name in lower case as the match type, and pId only when
			// viewing another player.
			req.AddString("t", _requestType.ToString().ToLower());
			if (!string.IsNullOrEmpty(playerId))
			{
				req.AddString("pId", playerId);
			}
			if (loadMore)
			{
				// Paging uses the current row count as the offset. For example, 20 loaded rows
				// request the next page with skip 20.
				req.Add("skip", grid.transform.childCount);
			}

			_isLoadingReplays = true;
			if (grid.transform.childCount > 0)
			{
				emptyResult.SetActive(false);
			}
			loading.SetActive(true);
			req.Send(delegate(BeldeTecObject res)
			{
				_isLoadingReplays = false;

				// Results are dropped if the object was destroyed or the tab hidden while the
				// request was in flight.
				if (!gameObject || !IsVisible)
				{
					// The view might have become invisible when the request finshed
					return;
				}

				loading.SetActive(false);
				JArray arr = (JArray)res.Get("data");
				if (arr.Count > 0)
				{
					emptyResult.SetActive(false);
					OnlineReplayItem selectedItem = BaseMenuController<MainMenuController>.Instance.GetActiveView().GetSelectedObject(BaseMenuView.mainPlayerIndex, 0) as OnlineReplayItem;

					Transform gridTransform = grid.transform;

					OnlineReplayItem firstInstance = null;
					List<List<MatchReplayPlayer>> replayPlayers = new List<List<MatchReplayPlayer>>();
					// The first pass collects the player lists for entries with a match id. The
					// second pass skips exactly the same entries, so offset indexes these lists in
					// step with the matches.
					foreach (JToken tok in arr)
					{
						string matchId = tok["_id"].ToString();
						if (!string.IsNullOrEmpty(matchId))
						{
							replayPlayers.Add(JsonConvert.DeserializeObject<List<MatchReplayPlayer>>(tok["players"].ToString()));
						}
					}

					int offset = 0;
					foreach (JToken tok in arr)
					{
						string matchId = tok["_id"].ToString();
						if (!string.IsNullOrEmpty(matchId))
						{
							MatchReplayData data = JsonConvert.DeserializeObject<MatchReplayData>(tok["meta"].ToString());
							List<MatchReplayPlayer> players = replayPlayers[offset];
							PlayerStats[] playerStats = JsonConvert.DeserializeObject<PlayerStats[]>(tok["stats"].ToString());
							// Per-player stats are paired by index, and only when both arrays
							// exist and have the same length. Otherwise the players keep no stats.
							if (players != null && playerStats != null && players.Count == playerStats.Length)
							{
								for (int i = 0, n = players.Count; i < n; i++)
								{
									MatchReplayPlayer player = players[i];
									player.stats = playerStats[i];
									// The element is copied out, updated and written back into the
									// list.
									players[i] = player;
								}
							}
							RankedMatchScore score = null;
							JToken scoreToken = tok["score"];
							if (scoreToken != null)
							{
								score = JsonConvert.DeserializeObject<RankedMatchScore>(scoreToken.ToString());
							}
							bool isSidelined = false;
							// The mere presence of a live field marks the match as sidelined,
							// whatever its value.
							if (tok["live"] != null)
							{
								isSidelined = true;
							}
							OnlineReplayItem item = null;
							// A row with the same match id is reused and reactivated, so a page
							// that repeats matches does not add duplicate rows.
							for (int gridChildId = 0, numChildren = gridTransform.childCount; gridChildId < numChildren; gridChildId++)
							{
								OnlineReplayItem oItem = gridTransform.GetChild(gridChildId).GetComponent<OnlineReplayItem>();
								if (oItem && oItem.MatchId == matchId)
								{
									oItem.gameObject.SetActive(true);
									item = oItem;
									break;
								}
							}
							if (!item)
							{
								item = InstantiateItem();
							}
							// Rows are labelled from the viewed player's perspective, either
							// playerId or the main player's own id.
							item.UpdateData(matchId, data, players, isSidelined, 0, true, score, string.IsNullOrEmpty(playerId) == false ? playerId : Singleton<MenuSelections>.Instance.MainPlayerSetup.OnlinePlayerIDString);
							if (firstInstance == null)
							{
								firstInstance = item;
							}

							offset++;
						}
					}

					// Selection moves to the first row of this response only when nothing valid is
					// selected. The grid and scroll view are then reset; otherwise the grid is
					// just repositioned and the current selection kept.
					if ((!selectedItem || !selectedItem.gameObject.activeSelf) && firstInstance)
					{
						BaseMenuController<MainMenuController>.Instance.GetActiveView().SetSelectedObject(BaseMenuView.mainPlayerIndex, firstInstance, true);
						StartCoroutine(RepositionGrid());
					}
					else
					{
						grid.Reposition();
					}
				}
				else if (!loadMore)
				{
					ClearGrid();
					emptyResult.SetActive(true);
				}
			}, delegate
			{
				_isLoadingReplays = false;
				if (!gameObject || !IsVisible)
				{
					return;
				}
				loading.SetActive(false);
				// On a failed request, the empty message shows only if no rows are already on
				// screen.
				if (grid.transform.childCount == 0)
				{
					emptyResult.SetActive(true);
				}
			});
		}
	}

	protected OnlineReplayItem InstantiateItem()
	{
		OnlineReplayItem item = Instantiate(replayItemPrefab, grid.transform);
		if (item)
		{
			// The scale is reset to one after parenting under the grid, and each new row gets the
			// click handler that ClearGrid later removes.
			item.transform.localScale = Vector3.one;
			item.OnButtonClick += Item_OnButtonClick;
		}

		return item;
	}

	protected IEnumerator RepositionGrid()
	{
		grid.Reposition();
		// Scroll reset waits one frame so it sees the repositioned grid.
		yield return null;
		if (_scrollView)
		{
			_scrollView.ResetPosition();
		}
	}

	/// <summary>
	/// Cycles All, Ranked, Quick, All. With hideOnlineFeatures set, Ranked is skipped, so All goes
	/// to Quick and Quick goes back to All. Any other value goes to Quick.
	/// </summary>
	private MatchHistoryRequestType GetNextRequestType()
	{
		switch (_requestType)
		{
			case MatchHistoryRequestType.Ranked:
				return MatchHistoryRequestType.Quick;
			case MatchHistoryRequestType.Quick:
				return MatchHistoryRequestType.All;
			case MatchHistoryRequestType.All:
				if (!GameplayController.DEBUG.hideOnlineFeatures)
				{
					return MatchHistoryRequestType.Ranked;
				}
				else
				{
					return MatchHistoryRequestType.Quick;
				}
			default:
				return MatchHistoryRequestType.Quick;
		}
	}

	private void UpdateRequestType()
	{
		if (!GameplayController.DEBUG.hideOnlineFeatures)
		{
			// The header names the current type, while the Y tip names the type that
			// LoadNextRequestType would switch to.
			labelHeader.text = Localization.Get("ONLINE_MATCH_HISTORY") + " " + Localization.Get(_requestType.GetDescription());
			MatchHistoryRequestType nextType = GetNextRequestType();
			uiInputY.labelInputName.text = Localization.Get(nextType.GetDescription());
			parentMenuView.uiInputTips.Reposition();
		}
		else
		{
			labelHeader.text = Localization.Get("ONLINE_MATCH_HISTORY");
			uiInputY.gameObject.SetActive(false);
			parentMenuView.uiInputTips.Reposition();
		}
	}

	public void LoadNextRequestType()
	{
		_requestType = GetNextRequestType();
		UpdateRequestType();
		ClearGrid();
		LoadReplays();
	}

	/// <summary>
	/// The grid is cleared on every availability change. It is refilled only when the service
	/// becomes available.
	/// </summary>
	private void UpdateNetworkConnection(bool oldAvail, bool newAvail)
	{
		UpdateNetworkConnectionState(newAvail);
		ClearGrid();
		if (newAvail)
		{
			emptyResult.SetActive(false);
			UpdateRequestType();
			LoadReplays();
		}
	}

	private void UpdateNetworkConnectionState(bool connectionStatus)
	{
		if (!connectionStatus)
		{
			waitingForOnlineConnection.SetActive(true);
			holder.SetActive(false);
		}
		else
		{
			waitingForOnlineConnection.SetActive(false);
			holder.SetActive(true);
		}
	}

	private void Item_OnButtonClick(UISelectableWidget sel, int playerIndex)
	{
		OnlineReplayItem item = sel as OnlineReplayItem;
		// Only rows with a match id open the match dialog.
		if (item && !string.IsNullOrEmpty(item.MatchId))
		{
			BaseMenuController<MainMenuController>.Instance.viewMatchDialog.Setup(item.MatchId, item.Version, item.Players, item.Level);
			BaseMenuController<MainMenuController>.Instance.OpenDialogWindow(BaseMenuController<MainMenuController>.Instance.viewMatchDialog);
		}
	}
}
