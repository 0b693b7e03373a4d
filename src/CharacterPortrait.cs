/*
 * Puts a character's HUD texture for one color variation on the required UITexture. It looks up
 * the hero in the store on Start and again whenever Refresh is called. An unknown characterId logs
 * an error.
 */
using UnityEngine;

[RequireComponent(typeof(UITexture))]
public class CharacterPortrait : MonoBehaviour
{
	private void Awake()
	{
		this._texture = base.GetComponent<UITexture>();
	}

	private void Start()
	{
		this.Refresh();
	}

	public void Refresh()
	{
		if (!string.IsNullOrEmpty(this.characterId))
		{
			HeroInfo heroInfo = EntryPoint.GLOBAL_CONFIG.store.GetHeroInfo(this.characterId);
			if (heroInfo)
			{
				this._texture.mainTexture = heroInfo.GetColorVariation(this.colorIndex).HUDTexture;
			}
			else
			{
				Debug.LogError("Invalid characterId " + this.characterId, this);
			}
		}
	}

	public string characterId;

	public int colorIndex;

	private UITexture _texture;
}
