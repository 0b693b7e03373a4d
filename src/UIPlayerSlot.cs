/*
 * Drives one player slot on the character select screen: the join or invite prompt, the player
 * name or CPU label, status text, team color, selection arrows, cancel progress bar and the
 * pedestal character. OnEnable reads the slot's PlayerSetup, subscribes to its change events and
 * to team and main-player changes, then runs handlers once to match the current state. OnDisable
 * removes those subscriptions. During an online session, slots of other players refresh their
 * status and name every frame from Update.
 */
using System;
using UnityEngine;

public class UIPlayerSlot : MonoBehaviour
{
	public PlayerIndex player;
	public Animation pressToJoinOrAddPlayer;
    public UILabel labelCharacterSelectedName;
    public UILabel inputTipPressToAddCPUorInvite;

	public UILabel labelStatus;
	public UILabel controlToggleMsg;
	public UIProgressBar progressBar;

	public GameObject leftTrigger, rightTrigger;
    
	public NetworkPlayerIDLabel playerName;
	public UILabel characterJoinStatus;
	public UITexture lobbyLeader;
	public CharacterOptions characterOptions;
    public GameObject badConnection;

	[Header("Scene Reference")]
	public CharacterPedestal characterPedestal;

	/// <summary>
	/// Online, the prompt shows an invite animation only when invites are allowed and the slot is
	/// empty. Offline, it is hidden for CPU, playing or loading slots; otherwise it plays the cycle
	/// animation when CPUs can be added and the join-only animation when they cannot.
	/// </summary>
	void ActivatePressToJoinInviteAddCPU(PlayerSetup pSetup)
	{
		// The tip text depends only on whether invites are allowed, not on the slot's state.
		if (inputTipPressToAddCPUorInvite)
		{
			if(BaseMenuController<MainMenuController>.Instance.characterSelectMenuView.CanInviteOtherPlayers)
			{
				this.inputTipPressToAddCPUorInvite.text = Localization.Get("PRESS_TO_INVITE", true, new string[0]);
			}
			else
			{
				this.inputTipPressToAddCPUorInvite.text = Localization.Get("PRESS_TO_ADD_CPU", true, new string[0]);
			}
		}

        if (Singleton<NORDEVEXMultiplayer>.Instance.IsStarted)
		{
			if(BaseMenuController<MainMenuController>.Instance.characterSelectMenuView.CanInviteOtherPlayers && !pSetup.IsPlaying)
			{
				this.pressToJoinOrAddPlayer.gameObject.SetActive(true);
				this.pressToJoinOrAddPlayer.Play("CharacterSelect_Press_To_Invite_Only");
			}
			else
			{
				this.pressToJoinOrAddPlayer.gameObject.SetActive(false);
			}
		}
		else if (pSetup.ControlledBy == CharacterControllerType.AI)
		{
            this.pressToJoinOrAddPlayer.gameObject.SetActive(false);
		}
		else if(pSetup.IsPlaying)
		{
            this.pressToJoinOrAddPlayer.gameObject.SetActive(false);
		}
		else if(pSetup.IsLoadingData)
		{
			this.pressToJoinOrAddPlayer.gameObject.SetActive(false);
		}
		else
		{
            this.pressToJoinOrAddPlayer.gameObject.SetActive(true);
			if(BaseMenuController<MainMenuController>.Instance.characterSelectMenuView.CanAddCPU)
			{
                this.pressToJoinOrAddPlayer.Play("CharacterSelect_Press_To_Join_Cycle");
			}
			else
			{
                this.pressToJoinOrAddPlayer.Play("CharacterSelect_Press_To_Join_Only");
            }
		}
	}
	void OnEnable()
	{
		if(Singleton<MenuSelections>.Instance)
		{
			this.labelCharacterSelectedName.gameObject.SetActive(false);

			PlayerSetup pSetup = Singleton<MenuSelections>.Instance.GetPlayerSetup(this.player);

			this.characterOptions.OnShow(pSetup, this.player);
		
			// Slots beyond the player count hide the prompt and return before subscribing to
			// anything, though the character options were still set up above.
			if (this.player >= (PlayerIndex)(Singleton<MenuSelections>.Instance.playerCount))
			{
                this.pressToJoinOrAddPlayer.gameObject.SetActive(false);
				return;
			}

			Singleton<MenuSelections>.Instance.OnTeamsChanged +=  TeamsOnChanged;
			BaseMenuController<MainMenuController>.Instance.characterSelectMenuView.OnPlayerSlotControllerByMainPlayerChanged += OnMainPlayerSelectionChanged;

			// Handlers run once with current values so the slot matches state set before it was
			// enabled. Passing the same status as old and new turns on the ready pose only when
			// the player is already ready.
			TeamsOnChanged(Singleton<MenuSelections>.Instance.GameModeSettings);

			pSetup.OnLobbyStatusChanged += PSetup_OnLobbyStatusChanged;
			this.PSetup_OnLobbyStatusChanged(pSetup.LobbyStatus, pSetup.LobbyStatus);

			pSetup.OnTeamIndexChanged += PSetup_OnTeamIndexChanged;

			pSetup.OnLoadDataStateChanged += PSetup_OnLoadDataStateChanged;

			// Offline every slot listens; online only the local player's slot does, and remote
			// slots get their status and name from Update instead.
			if (!Singleton<NORDEVEXMultiplayer>.Instance.IsStarted || Singleton<NORDEVEXMultiplayer>.Instance.PlayerIndex == (int)this.player)
			{
				// Only listen to changes from the ui if you are allowed to select settings of this player

				pSetup.OnColorIndexChanged += PSetup_OnCharacterColorChanged;
				pSetup.OnGearIdChanged += PSetup_OnGearIdChanged;
				pSetup.OnCharacterIdChanged += PSetup_OnCharacterIdChanged;
				pSetup.OnCancelSelectionPercentChanged += PSetup_OnCancelSelectionPercentChanged;
			}

			ActivatePressToJoinInviteAddCPU(pSetup);

			// Status text shows for remote slots online and is hidden offline, while the local
			// player's online slot keeps its previous state.
			if (Singleton<NORDEVEXMultiplayer>.Instance.IsStarted)
			{
				if (Singleton<NORDEVEXMultiplayer>.Instance.PlayerIndex != (int)this.player)
				{
					labelStatus.gameObject.SetActive(true);
				}
			}
			else
			{
				labelStatus.gameObject.SetActive(false);
			}

			if(Singleton<NORDEVEXMultiplayer>.Instance.IsStarted)
			{
				lobbyLeader.gameObject.SetActive(pSetup.IsLeader);

				pSetup.OnPlayerNameChanged += PSetup_OnPlayerNameChanged;
			}

			RefreshPlayerName();
		}
	}

	/// <summary>
	/// Loading state changes the join prompt, so the prompt is recomputed, and the pedestal's
	/// loading effect follows the flag.
	/// </summary>
	void PSetup_OnLoadDataStateChanged(bool isLoading)
	{

		PlayerSetup pSetup = Singleton<MenuSelections>.Instance.GetPlayerSetup(this.player);
		ActivatePressToJoinInviteAddCPU(pSetup); // Determine if the "press to join" should be on or off
		this.characterPedestal.ToggleLoadingFX(isLoading);
	}

	/// <summary>
	/// Ignored when playing single player locally without picking AI. Otherwise only CPU slots and
	/// the main player's own slot react: a slot becomes selected when it is the newly controlled
	/// one and CPUs are active, and is deselected otherwise.
	/// </summary>
	void OnMainPlayerSelectionChanged(int newMainPlayerControllerdSlot)
	{
		if(!BaseMenuController<MainMenuController>.Instance.characterSelectMenuView.PlayingSinglePlayerLocalWithoutPickingAI)
		{
			PlayerSetup pSetup = Singleton<MenuSelections>.Instance.GetPlayerSetup(this.player);

			if (pSetup.ControlledBy == CharacterControllerType.AI || BaseMenuView.mainPlayerIndex == (int)this.player)
			{
                bool shouldBeSelected = Singleton<MenuSelections>.Instance.AreCPUsActive();
                TogglePlayerslotSelected(newMainPlayerControllerdSlot == (int)this.player && shouldBeSelected);
            }
		}
	}

	void TeamsOnChanged(SyncedGameModeSettings gameModeSettings)
	{
		PlayerSetup pSetup = Singleton<MenuSelections>.Instance.GetPlayerSetup(this.player);
		// Team color shows only when the player is in the game and teams are on.
		this.characterPedestal.SetTeamColor(pSetup.TeamIndex, pSetup.IsPlaying && gameModeSettings.teams);
	}
	/// <summary>
	/// Removes every handler OnEnable may add, including ones it skipped through the early return
	/// or for remote slots.
	/// </summary>
	void OnDisable()
	{
		if(Singleton<MenuSelections>.Instance)
		{
            PlayerSetup pSetup = Singleton<MenuSelections>.Instance.GetPlayerSetup(this.player);

            pSetup.OnColorIndexChanged -= PSetup_OnCharacterColorChanged;
			pSetup.OnGearIdChanged -= PSetup_OnGearIdChanged;
			pSetup.OnCharacterIdChanged -= PSetup_OnCharacterIdChanged;
			pSetup.OnTeamIndexChanged -= PSetup_OnTeamIndexChanged;
			pSetup.OnLobbyStatusChanged -= PSetup_OnLobbyStatusChanged;
			pSetup.OnCancelSelectionPercentChanged -= PSetup_OnCancelSelectionPercentChanged;

			BaseMenuController<MainMenuController>.Instance.characterSelectMenuView.OnPlayerSlotControllerByMainPlayerChanged -= OnMainPlayerSelectionChanged;

			pSetup.OnPlayerNameChanged -= PSetup_OnPlayerNameChanged;

			pSetup.OnLoadDataStateChanged -= PSetup_OnLoadDataStateChanged;

			Singleton<MenuSelections>.Instance.OnTeamsChanged -= TeamsOnChanged;
		}
	}

	void Update()
	{
		// Only remote slots in an online session poll, rebuilding status and name text each frame.
		if(Singleton<NORDEVEXMultiplayer>.Instance.IsStarted && Singleton<NORDEVEXMultiplayer>.Instance.PlayerIndex != (int)this.player)
		{
			UpdatePlayerStatus();
		}
    }

    // Call function when toggle in code
    public void TogglePlayerslotSelected(bool selected)
	{
		// Both arrows follow the flag, and the character options receive it only when they are
		// active in the hierarchy.
		this.leftTrigger.gameObject.SetActive(selected);
		this.rightTrigger.gameObject.SetActive(selected);

        if(this.characterOptions.gameObject.activeInHierarchy)
        {
            this.characterOptions.SetSelected(selected);
        }
	}

	// Warning: This code gets called a lot!
	void UpdatePlayerStatus()
	{
		PlayerSetup pSetup = Singleton<MenuSelections>.Instance.GetPlayerSetup(this.player);
        // Cleared first, so statuses without a case below leave the label blank.
        this.labelStatus.text = String.Empty;
		
		switch(pSetup.LobbyStatus)
		{
		case PlayerLobbyStatus.Connecting:
			this.labelStatus.text = Localization.Get("CONNECTING", true);
			break;
		case PlayerLobbyStatus.SelectingCharacter:
			this.labelStatus.text = Localization.Get("SELECTING_CHARACTER", true);
			break;
		case PlayerLobbyStatus.SelectingOptions:
			this.labelStatus.text = Localization.Get("SELECTING_OPTIONS", true);
			break;
		case PlayerLobbyStatus.CharacterSelectReady:
			this.labelStatus.text = Localization.Get("READY", true);
			break;
		case PlayerLobbyStatus.MatchResults:
			this.labelStatus.text = Localization.Get("MATCH_RESULTS", true);
			break;
		}

		RefreshPlayerName();
	}

	public void RefreshPlayerName()
	{
		PlayerSetup pSetup = Singleton<MenuSelections>.Instance.GetPlayerSetup(this.player);
		// Online, the network name is shown with its verified flag, and in a private lobby an
		// empty name becomes a waiting-to-join message. Offline, a playing CPU slot shows the CPU
		// label and every other slot hides the name.
		if (Singleton<NORDEVEXMultiplayer>.Instance.IsStarted)
		{
			UpdatePlayerName(true, pSetup.PlayerName, pSetup.VerifiedOnlineAccount);
			if(BaseMenuController<MainMenuController>.Instance.characterSelectMenuView.InPrivateLobby && string.IsNullOrEmpty(pSetup.PlayerName))
			{
				UpdatePlayerName(false, Localization.Get("WAITING_TO_JOIN", true));
			}
		}
		else if (pSetup.IsPlaying)
		{
			if (pSetup.ControlledBy == CharacterControllerType.AI)
			{
				UpdatePlayerName(false, Localization.Get("CPU", true));
			}
            else
			{
				UpdatePlayerName(true, null);
			}
		}
		else
		{
			UpdatePlayerName(true, null);
		}
	}

	/// <summary>
	/// With isPlayer true, the name label shows in the slot's player color, or hides when the name
	/// is null or empty. With false, the name hides and the text goes into the join status label.
	/// </summary>
	void UpdatePlayerName(bool isPlayer, string name, bool isVerified = false)
	{
		if(isPlayer)
		{
			characterJoinStatus.gameObject.SetActive(false);
			if(String.IsNullOrEmpty(name))
			{
				this.playerName.gameObject.SetActive(false);
			}
			else
			{
				this.playerName.SetPlayerName(name, isVerified);
                this.playerName.gameObject.SetActive(true);
				this.playerName.SetColor(EntryPoint.GLOBAL_CONFIG.uiOptions.GetPlayerColor((int)this.player));
			}
		}
		else
		{
			this.characterJoinStatus.gameObject.SetActive(true);
			this.playerName.gameObject.SetActive(false);
			this.characterJoinStatus.text = name;
		}
	}

	void PSetup_OnTeamIndexChanged(int teamIndex)
	{
		// Unlike TeamsOnChanged, this shows the color whenever teams are on, without checking
		// whether the player is playing.
		this.characterPedestal.SetTeamColor(teamIndex, Singleton<MenuSelections>.Instance.Teams);
	}

	bool ShouldShowCharacterName(PlayerSetup pSetup)
	{
		return false;
	}


	void PSetup_OnCharacterIdChanged(string old, string newId)
	{
		// A null or empty new id leaves the current character shown.
		if(!string.IsNullOrEmpty(newId))
		{
			ReloadCharacter();
		}
	}

	void PSetup_OnCharacterColorChanged(int oldColorIndex, int newColorINdex)
	{
        PlayerSetup pSetup = Singleton<MenuSelections>.Instance.GetPlayerSetup(this.player);
        // Random picks skip the skin, color and gear refresh.
        if (!pSetup.RandomCharacter)
		{
			this.characterPedestal.SetCharacterSkinColorGear();
		}
    }

	void PSetup_OnGearIdChanged(int oldGear, int newGear)
	{
		PlayerSetup pSetup = Singleton<MenuSelections>.Instance.GetPlayerSetup(this.player);

		if (!pSetup.RandomCharacter)
		{
			this.characterPedestal.SetCharacterSkinColorGear();
		}
       
    }

    void ReloadCharacter()
	{
		PlayerSetup pSetup = Singleton<MenuSelections>.Instance.GetPlayerSetup(this.player);

        // In Practice mode CPU slots never show a character; every other case shows it. The name
        // label appears only for human players who chose a specific character.
        if (Singleton<MenuSelections>.Instance.GameMode != GameMode.Practice || pSetup.ControlledBy != CharacterControllerType.AI)
		{
            this.characterPedestal.ShowCharacter();
	
			if (!pSetup.RandomCharacter && pSetup.ControlledBy != CharacterControllerType.AI)
			{
				this.labelCharacterSelectedName.text = Localization.Get(HeroInfo.GetHeroInfoByStringID(pSetup.CharacterId).displayName, true);
				this.labelCharacterSelectedName.gameObject.SetActive(true);
            }
			else
			{
				this.labelCharacterSelectedName.gameObject.SetActive(false);
			}
		}
    }


	void PSetup_OnLobbyStatusChanged(PlayerLobbyStatus oldStatus, PlayerLobbyStatus newStatus)
	{
		PlayerSetup pSetup = Singleton<MenuSelections>.Instance.GetPlayerSetup(this.player);

		ActivatePressToJoinInviteAddCPU(pSetup); // Determine if the "press to join" should be on or off

		// Offline slots that are not playing lose their selection arrows; online slots keep
		// theirs.
		if (!Singleton<NORDEVEXMultiplayer>.Instance.IsStarted && !pSetup.IsPlaying)
		{
			this.TogglePlayerslotSelected(false);
		}

		// Show/Hide the character
		if (pSetup.IsPlaying)
		{
			this.characterPedestal.ShowPedestal();
		}
		else
		{
			this.characterPedestal.HidePedestal();
		}

		// Right now the colors will be visible even if status changes to connecting
		characterPedestal.SetTeamColor(pSetup.TeamIndex, Singleton<MenuSelections>.Instance.Teams);

		RefreshPlayerName();

		// Character options are visible only for a local player at the options stage. The name
		// label shows only for a local human who has picked a specific, non-random character while
		// still selecting.
		bool isLocalPlayer = PlayerSetup.IsLocalPlayer((int)this.player);
		
		this.characterOptions.gameObject.SetActive(isLocalPlayer && pSetup.LobbyStatus == PlayerLobbyStatus.SelectingOptions);
		if (isLocalPlayer && pSetup.LobbyStatus == PlayerLobbyStatus.SelectingCharacter && pSetup.ControlledBy != CharacterControllerType.AI && !pSetup.PlayerData.randomCharacter && pSetup.PlayerData.characterId != null)
		{
			this.labelCharacterSelectedName.text = Localization.Get(HeroInfo.GetHeroInfoByStringID(pSetup.PlayerData.characterId).displayName, true);
			this.labelCharacterSelectedName.gameObject.SetActive(true);

        }
		else
		{
            this.labelCharacterSelectedName.gameObject.SetActive(false);
		}

		// The ready pose turns on when entering ready and off only when leaving it; other
		// transitions leave it alone.
		if (newStatus == PlayerLobbyStatus.CharacterSelectReady)
		{
            this.characterPedestal.SetCharacterReady(true);
        }
		else if (oldStatus == PlayerLobbyStatus.CharacterSelectReady)
		{
            this.characterPedestal.SetCharacterReady(false);
        }
	}

	void PSetup_OnCancelSelectionPercentChanged(float percent)
	{
		// Values up to 0.1 keep the bar hidden: 0.05 hides it, while 0.5 shows it and sets it to
		// 0.5.
		if(percent > 0.1f)
		{
			this.progressBar.gameObject.SetActive(true);
			this.progressBar.Set(percent);
		}
		else
		{
			this.progressBar.gameObject.SetActive(false);
		}
	}


	void PSetup_OnPlayerNameChanged(string playerName)
	{
		RefreshPlayerName();
	}
}
