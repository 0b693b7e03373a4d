using System.Collections;
using System.Collections.Generic;
using BeldeTec.Core;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>
/// A tab of the TV view: a list of online matches from the server, loaded in pages of PAGE_SIZE
/// (Load More in the parent view asks for the next page). Clicking a match opens it.
/// </summary>
public class BrawloutTVSection : OnlineReplaySection
{
	const int PAGE_SIZE = 20;

	public GameObject loading;
	public GameObject emptyResult;
	public OnlineReplayItem replayItemPrefab;
	public UIGrid grid;
	/// <summary>
	/// The server request that lists this tab's matches.
	/// </summary>
	public string requestName = "GetLiveMatchesRequest";

	protected BrawloutTVMenuView _parentView;

	public override void Show()
	{
		_parentView = (BrawloutTVMenuView)parentMenuView;
		base.Show();

		ClearGrid();
		emptyResult.SetActive(false);
		_parentView.loadMore.SetActive(false);
		_parentView.UpdateConnectionState(BeldeTecApi.IsAvailable);
		if (BeldeTecApi.IsAvailable)
		{
			LoadReplays(false);
		}
		else
		{
			loading.SetActive(false);
			Singleton<OnlineHelper>.Instance.OnUserTriesToGetOnline();
		}
	}

	public override void Hide(System.Action onHideDelayed)
	{
		_parentView.loadMore.SetActive(false);
		loading.SetActive(false);
		base.Hide(onHideDelayed);
	}

	/// <summary>
	/// Asks for the first page again, or with loadMore for the page after the rows shown. Rows of
	/// matches already listed are updated in place.
	/// </summary>
	public virtual void LoadReplays(bool loadMore = false)
	{
		if (!BeldeTecApi.IsAvailable)
		{
			return;
		}

		BeldeTecRequest req = new BeldeTecRequest(requestName);
		if (loadMore)
		{
			req.Add("skip", grid.transform.childCount);
		}

		loading.SetActive(grid.transform.childCount == 0);
		req.Send(delegate(BeldeTecObject res)
		{
			// The tab may have been hidden or destroyed while the request was in flight.
			if (!gameObject || !IsVisible)
			{
				return;
			}

			loading.SetActive(false);
			JArray arr = res.Get("data") as JArray;
			if (arr == null || arr.Count == 0)
			{
				if (!loadMore)
				{
					ClearGrid();
					emptyResult.SetActive(true);
				}
				_parentView.loadMore.SetActive(false);
				return;
			}

			emptyResult.SetActive(false);
			List<List<MatchReplayPlayer>> replayPlayers = new List<List<MatchReplayPlayer>>();
			OnlineReplayItem firstItem = null;
			foreach (JToken tok in arr)
			{
				string matchId = tok["_id"] != null ? tok["_id"].ToString() : null;
				if (string.IsNullOrEmpty(matchId))
				{
					continue;
				}

				MatchReplayData data = JsonConvert.DeserializeObject<MatchReplayData>(tok["meta"].ToString());
				List<MatchReplayPlayer> players = JsonConvert.DeserializeObject<List<MatchReplayPlayer>>(tok["players"].ToString());
				replayPlayers.Add(players);
				int viewers = tok["viewers"] != null ? (int)tok["viewers"] : 0;

				OnlineReplayItem item = FindItem(matchId) ?? InstantiateItem();
				item.gameObject.SetActive(true);
				item.UpdateData(matchId, data, players, tok["live"] != null, viewers, tok["live"] == null, null, null);
				if (firstItem == null)
				{
					firstItem = item;
				}
			}

			if (MenuSelections.Instance.MultiAccountSupport)
				LoadReplayCharacterNames(replayPlayers, grid.transform);
			_parentView.loadMore.SetActive(arr.Count >= PAGE_SIZE);

			if (!loadMore && firstItem)
			{
				parentMenuView.SetSelectedObject(BaseMenuView.mainPlayerIndex, firstItem, true);
			}
			StartCoroutine(RepositionGrid());
		}, delegate
		{
			loading.SetActive(false);
		});
	}

	OnlineReplayItem FindItem(string matchId)
	{
		Transform gridTransform = grid.transform;
		for (int i = 0, n = gridTransform.childCount; i < n; i++)
		{
			OnlineReplayItem item = gridTransform.GetChild(i).GetComponent<OnlineReplayItem>();
			if (item && item.MatchId == matchId)
			{
				return item;
			}
		}
		return null;
	}

	OnlineReplayItem InstantiateItem()
	{
		OnlineReplayItem item = Instantiate(replayItemPrefab, grid.transform);
		item.transform.localScale = Vector3.one;
		item.OnButtonClick += Item_OnButtonClick;
		return item;
	}

	void ClearGrid()
	{
		Transform gridTransform = grid.transform;
		for (int i = gridTransform.childCount - 1; i >= 0; i--)
		{
			GameObject obj = gridTransform.GetChild(i).gameObject;
			OnlineReplayItem item = obj.GetComponent<OnlineReplayItem>();
			if (item)
			{
				item.OnButtonClick -= Item_OnButtonClick;
			}
			obj.SetActive(false);
			Destroy(obj);
		}
	}

	IEnumerator RepositionGrid()
	{
		yield return null;
		grid.Reposition();
	}

	void Item_OnButtonClick(UISelectableWidget sel, int playerIndex)
	{
		OnlineReplayItem item = sel as OnlineReplayItem;
		if (item && !string.IsNullOrEmpty(item.MatchId))
		{
			BaseMenuController<MainMenuController>.Instance.viewMatchDialog.Setup(item.MatchId, item.Version, item.Players, item.Level);
			BaseMenuController<MainMenuController>.Instance.OpenDialogWindow(BaseMenuController<MainMenuController>.Instance.viewMatchDialog);
		}
	}
}
