/*
 * Builds and refreshes the column of arcade-mode match entries shown for one tower. Init keeps the
 * match array, clears and refills the grid with one entry per match, sizes the optional frame
 * decoration and places the player frame by tower, then lays the grid out now and again one frame
 * later. UpdateToDeadOpponents later re-initialises a single existing entry, reading its CPU from
 * the array Init stored, so Init must run first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// Token: 0x020013BD RID: 5053
public class ArcadeTower : MonoBehaviour
{
	// Token: 0x0600828D RID: 33421 RVA: 0x00042B1B File Offset: 0x00040D1B
	public void UpdateToDeadOpponents(int matchIndex)
	{
		// matchIndex counts beaten matches, so zero or less marks nothing; a value of 3 becomes
		// list index 2 below.
		if (matchIndex <= 0)
		{
			return;
		}
		matchIndex--;
		if (matchIndex < 0)
		{
			matchIndex = 0;
		}
		if (matchIndex < this.allItems.Count)
		{
			UIArcadeMatch match = this.allItems[matchIndex];
			if (match != null)
			{
				Animation component = match.GetComponent<Animation>();
				if (component != null)
				{
					component.Play();
				}
				// The middle argument flags the final match in the stored array; the last is true
				// here, where Init passes whether progress has passed this match.
				match.Init(this._allMatches[matchIndex].cpuID, matchIndex == this._allMatches.Length - 1, true);
			}
		}
	}

	// Token: 0x0600828E RID: 33422 RVA: 0x0008795C File Offset: 0x00085B5C
	public void Init(ArcadeModeManager.ArcadeModeMatch[] allMatches, Texture2D playerCharacterTexture, int currentMatchProgress = 0, ArcadeModeManager.Tower currentTower = ArcadeModeManager.Tower.EASY)
	{
		this._allMatches = allMatches;
		UIGridListsWithPrefabsHelper.ClearGridList<UIArcadeMatch>(this.gridAllMatches, ref this.allItems, null, null);
		this.texturePlayer.mainTexture = playerCharacterTexture;
		int i = allMatches.Length;
		if (this.towerFrameLongLine)
		{
			// The height grows linearly with the match count and is truncated to int; with the
			// default values, 3 matches give 10 + 300 * 3 = 910.
			this.towerFrameLongLine.height = (int)(this.towerFrameLongLineBase + this.towerFrameLongLinePerItem * (float)i);
		}
		if (this.playerFrameContents)
		{
			float x = 0f;
			if (currentTower == ArcadeModeManager.Tower.EASY)
			{
				x = this.playerIconXPosition1Opponent;
			}
			else if (currentTower == ArcadeModeManager.Tower.MEDIUM)
			{
				x = this.playerIconXPosition2Opponents;
			}
			else
			{
				x = this.playerIconXPosition3Opponents;
			}
			this.playerFrameContents.transform.localPosition = new Vector3(x, this.playerFrameContents.transform.localPosition.y, this.playerFrameContents.transform.localPosition.z);
		}
		if (this.frameTriangles.Length > 0 && this.gridFrameTriangles)
		{
			// One triangle sits between each pair of matches: 3 matches activate entries 0 and 1
			// and deactivate the rest, so the array needs at least count - 1 entries.
			for (int j = 0; j < i - 1; j++)
			{
				this.frameTriangles[j].SetActive(true);
			}
			for (int k = i - 1; k < this.frameTriangles.Length; k++)
			{
				this.frameTriangles[k].SetActive(false);
			}
			this.gridFrameTriangles.repositionNow = true;
		}
		int num = 0;
		foreach (ArcadeModeManager.ArcadeModeMatch arcadeModeMatch in allMatches)
		{
			UIArcadeMatch item = UIGridListsWithPrefabsHelper.CreateListItem<UIArcadeMatch>(this.gridAllMatches, this.prefabArcadeMatch, ref this.allItems);
			// i counts down from the match count, so 3 matches are named 03_Match, 02_Match,
			// 01_Match in creation order.
			item.gameObject.name = i.ToString("00") + "_Match";
			// With currentMatchProgress 2, matches 0 and 1 get true and later ones get false.
			item.Init(arcadeModeMatch.cpuID, num == allMatches.Length - 1, currentMatchProgress > num);
			num++;
			i--;
		}
		this.gridAllMatches.repositionNow = true;
		// A second layout pass one frame later lets the grid lay out again after this frame's
		// child changes.
		base.StartCoroutine(this.RepositionGrid());
	}

	// Token: 0x06008290 RID: 33424 RVA: 0x00042B94 File Offset: 0x00040D94
	protected IEnumerator RepositionGrid()
	{
		yield return null;
		this.gridAllMatches.Reposition();
		yield break;
	}

	// Token: 0x04006DAB RID: 28075
	public UIArcadeMatch prefabArcadeMatch;

	// Token: 0x04006DAC RID: 28076
	public UIGrid gridAllMatches;

	// Token: 0x04006DAD RID: 28077
	public Transform playerIcon;

	// Token: 0x04006DAE RID: 28078
	public UITexture texturePlayer;

	// Token: 0x04006DAF RID: 28079
	[Header("Optional")]
	public UIWidget towerFrameLongLine;

	// Token: 0x04006DB0 RID: 28080
	public UIGrid gridFrameTriangles;

	// Token: 0x04006DB1 RID: 28081
	public GameObject[] frameTriangles;

	// Token: 0x04006DB2 RID: 28082
	public Transform playerFrameContents;

	// Token: 0x04006DB3 RID: 28083
	private ArcadeModeManager.ArcadeModeMatch[] _allMatches;

	// Token: 0x04006DB4 RID: 28084
	public Color colorLabel = Color.green;

	// Token: 0x04006DB5 RID: 28085
	public float towerFrameLongLineBase = 10f;

	// Token: 0x04006DB6 RID: 28086
	public float towerFrameLongLinePerItem = 300f;

	// Token: 0x04006DB7 RID: 28087
	public float playerIconXPosition1Opponent = 10f;

	// Token: 0x04006DB8 RID: 28088
	public float playerIconXPosition2Opponents = 100f;

	// Token: 0x04006DB9 RID: 28089
	public float playerIconXPosition3Opponents = 200f;

	// Token: 0x04006DBA RID: 28090
	private List<UIArcadeMatch> allItems = new List<UIArcadeMatch>();
}
