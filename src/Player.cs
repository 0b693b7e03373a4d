/*
 * Pairs a player index with its character controller and fetches the matching menu setup on
 * demand.
 */
using System;
using UnityEngine;

[Serializable]
public class Player
{
    [Header("Required Fields")] 
    public PlayerIndex index;

	private PlayerSetup _playerSetup;

	[Space(10)] 
	public BrawlerCharacterController controller;

    public bool Enabled => controller != null;
    public PlayerSetup PlayerSetup
    {
		get
		{
			// Keeps retrying while the singleton is absent or returns null; once a setup is found
			// it is cached.
			if (_playerSetup == null && Singleton<MenuSelections>.Instance)
			{
				_playerSetup = Singleton<MenuSelections>.Instance.GetPlayerSetup((int)index);
			}

			return _playerSetup;
		}
	}
}
