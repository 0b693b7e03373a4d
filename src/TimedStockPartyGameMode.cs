/*
 * A timed mode in which each character has a fixed number of lives. Characters are registered
 * through AddController, and RestartGame refills and displays their lives using SetLivesCount.
 * Each fallout costs one life. A character reaching zero lives is scored by elimination order and
 * turned into a ghost; when only one is left alive, the game ends. When time runs out, every
 * survivor gets the same score.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public abstract class TimedStockPartyGameMode : TimedGameMode
{
	protected List<BrawlerCharacterController> _characters;
	
	protected int _charactersAlive;
	
	protected int characterLivesCount;

	public override IEnumerator Initialize()
	{
		yield return GameModeHandler.Instance.StartCoroutine(base.Initialize());
		
		_characters = new List<BrawlerCharacterController>(4);
		
		_charactersAlive = 0;
	}

	protected abstract void SetLivesCount();
	
	public override void RestartGame()
	{
		// Must run before the loop so that characterLivesCount holds this round's value.
		SetLivesCount();
		
		base.RestartGame();

		_charactersAlive = _characters.Count;

		for (int i = 0; i < _characters.Count; i++)
		{
			_characters[i].Lives = characterLivesCount;

			BaseMenuController<InGameMenuController>.Instance.uiGameplay.SetLifeCount(_characters[i].Player, _characters[i].Lives);
		}
	}

	public override void AddController(BrawlerCharacterController bcc)
	{
		base.AddController(bcc);

		_characters.Add(bcc);
		
		_charactersAlive++;
	}

	protected override void GameTimeOver()
	{
		for (int i = 0; i < _characters.Count; i++)
		{
			if(_characters[i].Lives > 0)
			{
				// Every survivor gets the alive count plus one; for example, 2 of 4 alive gives
				// each a score of 3.
				_characters[i].statistics.playerStats.gameScore = _charactersAlive + 1;
			}
		}
		
		base.GameTimeOver();
	}
	
	protected override void Character_OnCharacterFallout(global::DamageReceiver dr)
	{
		var bcc = dr as BrawlerCharacterController;

		if (bcc != null)
		{
			if (bcc.Lives > 0)
			{
				BaseMenuController<InGameMenuController>.Instance.uiGameplay.SetLifeCount(bcc.Player, --bcc.Lives);

				if (bcc.Lives == 0)
				{
					_charactersAlive--;
					
					// The score follows elimination order. With 4 characters, the first one out
					// gets 4 - 3 = 1 and the next gets 2. The last survivor is given 4.
					bcc.statistics.playerStats.gameScore = _characters.Count - _charactersAlive;
					
					if(_charactersAlive == 1)
					{
						for (int i = 0; i < _characters.Count; i++)
						{
							if(_characters[i].Lives > 0)
							{
								_characters[i].statistics.playerStats.gameScore = _characters.Count;
							}
						}
						
						EndGame();
					}
					else
					{
						bcc.Character.BehaviourState.IsGhost = true;

						bcc.Character.CharacterMaterialFX.ToggleGhost(true);
					}
				}
			}
			else if (bcc.Character.BehaviourState.IsGhost)
			{
				// A ghost character with no lives left has the ghost effect applied again on every
				// fallout.
				bcc.Character.CharacterMaterialFX.ToggleGhost(true);
			}
		}

		base.Character_OnCharacterFallout(dr);
	}

	public override string GetPlayerScoreName()
	{
		return "SCORE_STANDING";
	}

	public override string GetPlayerScore(PlayerStatistics statistics)
	{
		return statistics.playerStats.placement.ToString();
	}
}
