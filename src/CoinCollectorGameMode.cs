/*
 * Runs a timed coin-collecting party mode. Initialize loads the coin and radar-dot prefabs from an
 * asset bundle and builds a set of spawn points from the level's navigation grid. DoInputUpdate
 * then drops a wave of coins at each interval and clears uncollected ones once their lifetime has
 * passed. A character's score is its coin count: collecting adds one, a hit from an attacker
 * knocks some coins out, and falling out scatters all of them. Spawned coins are tracked in
 * coinsSpawn until RemoveSpawnedCoin drops them and hands their spawn point back to
 * SpawnPointHolder.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using AssetBundles;
using UnityEngine;

public class CoinCollectorGameMode : TimedGameMode
{
    private float coinPickupR = 1f;

    private GameObject coinPrefab;
    private GameObject radarDotPrefab;

    private List<CollectCoin> coinsSpawn;

    private SpawnPointHolder _airSpawnpoints;

    /// <summary>
    /// Replaced by WaveNumberTotal in Initialize, then lowered by one as each wave spawns.
    /// </summary>
    private int _remainingWaves = 4;

    private CoinCollectorGameModeHolder _gameModeHolder;

    private float _waveIntervalSeconds;
    /// <summary>
    /// Seconds left in the current wave. Zero or below means the next wave is due, so Initialize
    /// zeroes it to make the first wave spawn on the first update.
    /// </summary>
    private float _timeTillNextWave;
    /// <summary>
    /// Coin speed for the current wave, copied from the holder when a wave spawns and read through
    /// GetNextCoinSpeed.
    /// </summary>
    private float _nextCoinSpeed;

    SoundEffect coinCollectSoundEffect;
    SoundEffect coinFlyBackSoundEffect;
    SoundEffect coinFlyInSoundEffect;
    SoundEffect coinFallOutOfCharacterSoundEffect;

    public override IEnumerator Initialize()
    {
        yield return GameModeHandler.Instance.StartCoroutine(base.Initialize());
        var loadOperation = AssetBundleManager.LoadAssetAsync("gamemodes/coincollector", "CoinCollectorGameModeHolder", typeof(CoinCollectorGameModeHolder));

        yield return GameModeHandler.Instance.StartCoroutine(loadOperation);

        _gameModeHolder = loadOperation.GetAsset<CoinCollectorGameModeHolder>();

        // The bundle's asset list must hold the coin prefab at index 0 and the radar dot prefab at
        // index 1.
        coinPrefab = (GameObject)_gameModeHolder.assets[0];
        radarDotPrefab = (GameObject)_gameModeHolder.assets[1];

        coinsSpawn = new List<CollectCoin>();

        coinCollectSoundEffect = _gameModeHolder.customSoundEffects1;
        coinFlyInSoundEffect = _gameModeHolder.customSoundEffects2;
        coinFlyBackSoundEffect = _gameModeHolder.customSoundEffects3;
        coinFallOutOfCharacterSoundEffect = _gameModeHolder.customSoundEffects4;

        _airSpawnpoints = new SpawnPointHolder();
                // Only blocked cells above y = 0 that lie inside the level bounds, shrunk by the
                // camera offsets, become coin points; without the grid no point is added at all.
                if (LevelSetup.Instance.coinsCollectorPoints) 
        {
            var cells = LevelSetup.Instance.coinsCollectorPoints.grid.cells;
            var width = LevelSetup.Instance.coinsCollectorPoints.grid.width;

            for (int k = cells.Length, i = 0; i < k; i++)
            {
                if (cells[i].position.y > 0 
                    && cells[i].celType == NavCellType.Blocked
                    && cells[i].position.x >= LevelSetup.Instance.horizontalBounds.x + _gameModeHolder.CameraBoundsOffsetX && cells[i].position.x <= LevelSetup.Instance.horizontalBounds.y - _gameModeHolder.CameraBoundsOffsetX
                    && cells[i].position.y >= LevelSetup.Instance.verticalBounds.x + _gameModeHolder.CameraBoundsOffsetY && cells[i].position.y <= LevelSetup.Instance.verticalBounds.y - _gameModeHolder.CameraBoundsOffsetY )
                {
                    // The cell one row below sits width entries earlier in the flat array. Cells
                    // in the first row have no such cell and are always accepted; other cells are
                    // accepted only when the cell below is Ground or Blocked.
                    if (i >= width)
                    {
                        var cellUnder = cells[i - width];
                        if (cellUnder.celType == NavCellType.Ground && cellUnder.celType != NavCellType.TrueOneWay && cellUnder.celType != NavCellType.OneWay && cellUnder.celType != NavCellType.Blocked)
                        {
                            _airSpawnpoints.Addpoint(cells[i].position);
                        }
                        else if (cellUnder.celType == NavCellType.Blocked)
                        {
                            _airSpawnpoints.Addpoint(cells[i].position);
                        }
                    }
                    else
                    {
                        _airSpawnpoints.Addpoint(cells[i].position);
                    }
                }
            }
        }
        else
        {
            Debug.LogError("Coins Collector Points not prezent!");
        }

        // For example, 120 seconds of game time over 4 waves gives a wave every 30 seconds.
        _waveIntervalSeconds = Singleton<MenuSelections>.Instance.GameTimeSeconds / _gameModeHolder.WaveNumberTotal;
        _remainingWaves = _gameModeHolder.WaveNumberTotal;

        UIManager.Instance.uiGameplayManager.ToggleCoinCollectorProgressBar(true);
        UIManager.Instance.uiGameplayManager.SetCoinCollectorIntervals(_waveIntervalSeconds, _gameModeHolder.WaveLifeTimeSec, _gameTime, _gameModeHolder.WaveNumberTotal);
        UIManager.Instance.uiGameplayManager.UpdateCoinCollectorTimer(Mathf.CeilToInt(_timeTillNextWave));
        _timeTillNextWave = 0;
    }

    /// <summary>
    /// Adds one point to the collector, refreshes its score bar and plays the pickup sound on that
    /// character.
    /// </summary>
    public void CoinCollected(BrawlerCharacter bc)
    {
        bc.Controller.statistics.playerStats.gameScore++;
        UIManager.Instance.uiGameplayManager.SetPartyModeScoreScoreProgress(bc.Player, bc.Controller.statistics.playerStats.gameScore, PartyGameMode.CoinCollect);
        Singleton<AudioManager>.Instance.PlayCharacterSound(bc, coinCollectSoundEffect, null);
    }

    internal float GetNextCoinSpeed()
    {
        return _nextCoinSpeed;
    }

    /// <summary>
    /// Subscribes to the controller's hits so that attacks can knock coins loose, then shows its
    /// coin score panel starting at zero.
    /// </summary>
    public override void AddController(BrawlerCharacterController bcc)
    {
        base.AddController(bcc);
        bcc.OnHit += OnCharacterGetHit;

        UIManager.Instance.uiGameplayManager.uiGameplayPlayerInfos[(int)bcc.Player.index].coinCollectorScoreLabel.transform.parent.gameObject.SetActive(true);
        UIManager.Instance.uiGameplayManager.SetPartyModeScoreScoreProgress(bcc.Player, 0, PartyGameMode.CoinCollect);
    }

    private void OnCharacterGetHit(BrawlerCharacter victim, BrawlerCharacter damageDealer)
    {
        // Hits with no damage dealer drop nothing.
        if (GameModeHandler.Instance.GameplayEnded  || damageDealer == null)
            return;

        var scoreLost = victim.Controller.statistics.playerStats.gameScore;

        if (scoreLost > 0)
        {         
            var coinsToDrop = Mathf.CeilToInt(scoreLost * 0.3f);  // drop about 30% of the coins                    
            // The dropped count scales the 30% share by damage over 30 and is clamped between 1
            // and that share. With 10 coins (share 3) and a 15-damage hit, ceil(3 * 0.5) gives 2
            // coins, leaving a score of 8.
            float damMultipier = Mathf.CeilToInt(coinsToDrop * ((victim.Controller.LastHitData.damage) / 30f));
            Debug.Log("coinsToDrop: " + damMultipier);
            if (damMultipier < 1)
                damMultipier = 1;
            if (damMultipier > coinsToDrop)
                damMultipier = coinsToDrop;

            for (int i = 0; i < damMultipier; i++)
            {
                // Coins fly away from the attacker: a victim left of the dealer sends them left.
                // Each coin gets a horizontal speed of 8 times a random value and an upward speed
                // of 10.
                int direction = victim.charRoot.position.x < damageDealer.charRoot.position.x ?  -1 : 1;
                SpawnCoin(victim.charRoot.position, new Vector3(direction * GameplayController.Instance.Randoms.GetGenericRandom() * 8f, 10f, 0), false);
                scoreLost--;
            }
            Singleton<AudioManager>.Instance.PlaySound(coinFallOutOfCharacterSoundEffect);

            SetPlayerScore(victim.Controller, scoreLost);
        }
    }

    public SpawnPointInfo GetRandomCointPosition(bool isFallout)
    {
        if(isFallout)
        {
            return _airSpawnpoints.GetRandomCoinSpawnPosition();
        }
        else
        {
            return _airSpawnpoints.GetRandomCoinSpawnPosition();
        }
    }
    
    public override void StartGame()
    {
        base.StartGame();
    }

    public override void DoInputUpdate()
    {
        if (GameModeHandler.Instance.GameplayEnded)
            return;

        base.DoInputUpdate();

        // Every tracked coin is updated before the wave timer runs, including after the last wave.
        for (int i = 0; i < coinsSpawn.Count; i++)
        {
            coinsSpawn[i].DoInputUpdate();
        }

        // While a wave runs, the timer counts down. Once the remaining time is at or below the
        // interval minus WaveLifeTimeSec, uncollected coins are told to deactivate on every update
        // until the next wave. With a 40 second interval and a 30 second lifetime, this starts
        // when 10 seconds remain.
        if(_timeTillNextWave > 0)
        {
            _timeTillNextWave -= GameplayController.InputDeltaTime;
            UIManager.Instance.uiGameplayManager.UpdateCoinCollectorTimer(_gameTimer / _gameTime);
            //remove not collected coins after the wave lifetime
            if (_timeTillNextWave <= _waveIntervalSeconds - _gameModeHolder.WaveLifeTimeSec)
            {
                ClearOldCoins();
            }
        }
        else if(_remainingWaves > 0)
        {
            // When the timer has run out and waves remain, the timer restarts at the full interval
            // and CoinsPerWave coins are spawned at (0, 25, 0) with zero velocity.
            --_remainingWaves;

            _timeTillNextWave = _waveIntervalSeconds;
            _nextCoinSpeed = _gameModeHolder.CoinSpeed;

            for (int i = 0; i < _gameModeHolder.CoinsPerWave; i++)
            {
                SpawnCoin(new Vector3(0, 25f, 0), Vector3.zero, false);
            }
           
            Singleton<AudioManager>.Instance.PlaySound(coinFlyInSoundEffect);
        }
        else
        {
            // After the last wave, the progress bar is hidden on each update.
            UIManager.Instance.uiGameplayManager.ToggleCoinCollectorProgressBar(false);
            return;
        }
    }

    /// <summary>
    /// Collected coins are left alone; the rest start a delayed deactivation.
    /// </summary>
    private void ClearOldCoins()
    {
        for (int i = 0; i < coinsSpawn.Count; i++)
        {
            if(!coinsSpawn[i].IsCollected)
            {
                coinsSpawn[i].TriggerDelayedDeactivate();
            }
        }
    }

    /// <summary>
    /// Ends the game as soon as no spawned coin is tracked any more.
    /// </summary>
    public void CoinCollected()
    {
        if(coinsSpawn.Count == 0)
        {
            EndGame();
        }
    }

    /// <summary>
    /// Takes a coin from the pool, places and activates it, initializes it with position ID -1 and
    /// the given velocity, and starts its flight; whether the velocity is zero is passed on as a
    /// flag to that flight. The coin is tracked in coinsSpawn and gets its own pooled radar dot.
    /// </summary>
    private void SpawnCoin(Vector3 initialPos, Vector3 velocity, bool isFallout)
    {
        var coin = ObjectPool.GetObject(coinPrefab);
        coin.transform.position = initialPos;
        coin.gameObject.SetActive(true);
        CollectCoin collectCoin = coin.GetComponent<CollectCoin>();
        collectCoin.Initialize(this, -1);
        collectCoin.SetVelocity(velocity);
        collectCoin.TriggerFlyToNewPosition(isFallout, velocity == Vector3.zero);
        coinsSpawn.Add(collectCoin);

        var radarDot = ObjectPool.GetObject(radarDotPrefab);
        ObjectRadarDot dot = radarDot.GetComponent<ObjectRadarDot>();
        collectCoin.SetradarDot(dot);
    }

    /// <summary>
    /// Stops tracking the coin and returns its spawn point. ReturnSpawnPoint ignores IDs outside
    /// the point list, such as -1.
    /// </summary>
    public void RemoveSpawnedCoin(CollectCoin cc, int positionID, bool isCollected)
    {
        if (coinsSpawn.Contains(cc))
        {
            coinsSpawn.Remove(cc);
        }

        if (isCollected)
        {
            _airSpawnpoints.ReturnSpawnPoint(positionID);
        }
        else
        {
            _airSpawnpoints.ReturnSpawnPoint(positionID);
        }

    }

    /// <summary>
    /// A character about to fall out releases one coin per point at its position. Its score is then
    /// reset to zero before the base handling runs.
    /// </summary>
    protected override void Character_OnPreCharacterFallout(DamageReceiver dr)
    {
        var controller = (BrawlerCharacterController)dr;

        var score = controller.statistics.playerStats.gameScore;
        for (int i = 0; i < score; i++)
        {
            SpawnCoin(controller.Character.transform.position, Vector3.zero, true);
        }
        if(score > 0)
            Singleton<AudioManager>.Instance.PlaySound( coinFlyBackSoundEffect);

        SetPlayerScore(controller, 0);
        base.Character_OnPreCharacterFallout(dr);
    }

    private void SetPlayerScore(BrawlerCharacterController bcc, int score)
    {
        bcc.statistics.playerStats.gameScore = score;
        UIManager.Instance.uiGameplayManager.SetPartyModeScoreScoreProgress(bcc.Player, score, PartyGameMode.CoinCollect);
    }

    protected override void GameTimeOver()
    {
        _timeIsUp = true;

        CalculateTeamScores();

        var bestScore = _players.Select(x => x.statistics.playerStats.teamScore).Max();

        var winnerTeamNumber = _players.Where(x => x.statistics.playerStats.teamScore == bestScore).Select(x => x.Player.PlayerSetup.TeamIndex).Distinct();

        // If no team has any score, each player's score is set to minus its death count and team
        // scores are recomputed, so fewer deaths give the higher score: 2 and 5 deaths give -2 and
        // -5.
        if (bestScore == 0 )
        {
            for (int i = 0; i < _players.Count; i++)
            {
                _players[i].SetScore( -_players[i].statistics.playerStats.deadCount);
            }
            CalculateTeamScores();
        }

        Singleton<AudioManager>.Instance.PlaySound(GameModeHandler.Instance.victorySound, Singleton<AudioManager>.Instance.soundtrackAudioSource);

        // Cleanup is registered to run when the game ends.
        GameplayController.Instance.OnEndGame = Cleanup;

        EndGame();
    }

    /// <summary>
    /// Relies on _gameModeHolder, so it needs Initialize first. It preloads one coin and one radar
    /// dot for each coin of every wave: 2 waves of 10 coins give 20 of each.
    /// </summary>
    public override void AddCachePrefabs(List<ObjectPool.PrefabAndCount> cache)
    {
        base.AddCachePrefabs(cache);
        cache.Add(new ObjectPool.PrefabAndCount { count = _gameModeHolder.WaveNumberTotal * _gameModeHolder.CoinsPerWave, prefab = coinPrefab });
        cache.Add(new ObjectPool.PrefabAndCount { count = _gameModeHolder.WaveNumberTotal * _gameModeHolder.CoinsPerWave, prefab = radarDotPrefab });
    }

    /// <summary>
    /// Hides the coin progress bar only when the UI still exists, cleans up every tracked coin and
    /// unloads the mode's asset bundle.
    /// </summary>
    public override void Cleanup()
    {
        base.Cleanup();

        if (UIManager.Instance && UIManager.Instance.uiGameplayManager)
        {
            UIManager.Instance.uiGameplayManager.ToggleCoinCollectorProgressBar(false);
        }

        foreach(var coin in coinsSpawn)
        {
            if(coin != null)
            {
                coin.Cleanup();
            }
        }

        AssetBundleManager.UnloadAssetBundle("gamemodes/coincollector", true);
    }

    public float GetCoinActivationTimeoutOnHit()
    {
        return _gameModeHolder.CoinActivationTimeoutOnHit;
    }

    public override string GetPlayerScoreName()
    {
        return "SCORE_COINS";
    }

    public override string GetPlayerScore(PlayerStatistics statistics)
    {
          return statistics.playerStats.gameScore.ToString();
    }

    /// <summary>
    /// Stores each coin point once; its index in _spawnPoints is its ID, and IDs move between the
    /// available and used lists.
    /// </summary>
    public class SpawnPointHolder
    {
        private List<Vector3> _spawnPoints;
        private List<int> _availableSpawnpoints;
        private List<int> _usedSpawnpoints;
        /// <summary>
        /// Index reused when no point is available; it is reset to 0 when it reaches the point
        /// count.
        /// </summary>
        private int _failsafePosition;
        public SpawnPointHolder()
        {
            _spawnPoints = new List<Vector3>();
            _availableSpawnpoints = new List<int>();
            _usedSpawnpoints = new List<int>();
            _failsafePosition = 0;
        }

        public void Addpoint(Vector3 point)
        {
            // The new point's ID is its index, recorded before the point is appended.
            _availableSpawnpoints.Add(_spawnPoints.Count);
            _spawnPoints.Add(point);
        }

        public SpawnPointInfo GetRandomCoinSpawnPosition()
        {
            // When all points are in use, the point at _failsafePosition is reused, shifted 0.75
            // to the right. Its ID equals the point count, so ReturnSpawnPoint ignores it.
            if(_availableSpawnpoints.Count == 0)
            {
                if(_failsafePosition == _spawnPoints.Count)
                {
                    _failsafePosition = 0;
                }
                
                return new SpawnPointInfo { ID = _spawnPoints.Count, position = _spawnPoints[_failsafePosition] + new Vector3(0.75f, 0, 0) };
            }
            var random = GameplayController.Instance.Randoms.GetGenericRandom();
            // Picks from the available list: with 5 available points and a random value of 0.3,
            // ceil(0.3 * 4) = 2 selects the third entry. That entry's value is the point ID, which
            // is removed by value and marked as used.
            var randomPosID = Mathf.CeilToInt(random * (_availableSpawnpoints.Count - 1));
            randomPosID = _availableSpawnpoints[randomPosID];
            _availableSpawnpoints.Remove(randomPosID);
            _usedSpawnpoints.Add(randomPosID);
            return new SpawnPointInfo { ID = randomPosID, position = _spawnPoints[randomPosID] };
        }

        /// <summary>
        /// Ignores IDs outside the point list; otherwise the point becomes available again.
        /// </summary>
        public void ReturnSpawnPoint(int id)
        {
            if (id < 0 || id >= _spawnPoints.Count)
                return;

            _availableSpawnpoints.Add(id);
            _usedSpawnpoints.Remove(id);
            return;
        }

        public int GetPointsCount()
        {
            return _spawnPoints.Count;
        }
    }

    /// <summary>
    /// Spawn point handed to a coin: its ID, used to return the point, and its world position.
    /// </summary>
    public struct SpawnPointInfo
    {
        public int ID;
        public Vector3 position;
    }
}
