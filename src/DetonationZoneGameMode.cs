/*
 * Runs a timed stock party mode in which bombs spawn on characters. Initialize loads the bomb
 * prefab and its sounds from an asset bundle. Each added controller gets a countdown in
 * _characterLastBomb, which is read by the same index as _characters, so the two lists must stay
 * in step. StartGame randomizes the countdowns and enables spawning. After that, DoInputUpdate
 * ticks the countdowns and updates each live bomb, and bombs leave the list through RemoveBomb.
 */
using System.Collections;
using System.Collections.Generic;
using AssetBundles;
using UnityEngine;

public class DetonationZoneGameMode : TimedStockPartyGameMode
{
    private DetonationGameModeHolder _gameModeHolder;

    private GameObject _bombPrefab;

    private List<DetonationBomb> _bombs;
    /// <summary>
    /// Seconds until each character's next bomb, one entry per controller in the order the
    /// controllers were added.
    /// </summary>
    private List<float> _characterLastBomb;

    SoundEffect bombSpawnSoundEffect;
    SoundEffect explodeSoundEffect;

    /// <summary>
    /// Stays false until StartGame, so no bomb spawns during setup.
    /// </summary>
    private bool _enableBombs;

    public DetonationZoneGameMode()
    {

    }

    public override IEnumerator Initialize()
    {
        yield return GameModeHandler.Instance.StartCoroutine(base.Initialize());
        var loadOperation = AssetBundleManager.LoadAssetAsync("gamemodes/detonationgamemode", "DetonationGameModeHolder", typeof(DetonationGameModeHolder));

        yield return GameModeHandler.Instance.StartCoroutine(loadOperation);

        _gameModeHolder = loadOperation.GetAsset<DetonationGameModeHolder>();

        _bombPrefab = (GameObject)_gameModeHolder.assets[0];

        _characterLastBomb = new List<float>(4);
        _bombs = new List<DetonationBomb>(4);

        _enableBombs = false;

        bombSpawnSoundEffect = _gameModeHolder.customSoundEffects1;
        explodeSoundEffect = _gameModeHolder.customSoundEffects2;
    }

    /// <summary>
    /// Lives per character come from the loaded holder, so this needs Initialize to have run.
    /// </summary>
    protected override void SetLivesCount()
    {
        characterLivesCount = _gameModeHolder.characterLives;
    }

    public void TargetHit(SmashTarget target, BrawlerCharacter bc, int positionID)
    {
    }

    public override void StartGame()
    {
        base.StartGame();
        // Each countdown starts at a random fraction of BombRespwnMaxTimeSec, which spreads the
        // first bombs out.
        for (int i = 0; i < _characterLastBomb.Count; i++)
        {
            _characterLastBomb[i] = GameplayController.Instance.Randoms.GetGenericRandom() * _gameModeHolder.BombRespwnMaxTimeSec;
        }
        _enableBombs = true;       
    }

    IEnumerator DealyedEnableBombSpawn()
    {
        float flyTimer = 0;
        while (flyTimer < 3)
        {
            flyTimer += GameplayController.InputDeltaTime;
            yield return new WaitForGameplayFrames(1);
        }
        _enableBombs = true;
    }

    public override void AddController(BrawlerCharacterController bcc)
    {
        base.AddController(bcc);
        _characterLastBomb.Add(0);
    }

    internal void RemoveBomb(DetonationBomb detonationBomb)
    {
        if (_bombs.Contains(detonationBomb))
        {
            _bombs.Remove(detonationBomb);
        }
    }

    public override void DoInputUpdate()
    {
        base.DoInputUpdate();

        // The base update runs even when bombs are off; the bomb logic below does not.
        if (GameModeHandler.Instance.GameplayEnded || !_enableBombs)
            return;

        for (int i = 0; i < _characters.Count; i++)
        {
            // Countdowns run only for enabled characters that are neither in a meteor nor stunned.
            if (_characters[i].Character.enabled && !_characters[i].Character.BehaviourState.InMeteor && !_characters[i].Character.BehaviourState.IsStunned)
            {
                _characterLastBomb[i] -= GameplayController.InputDeltaTime;
                if (_characterLastBomb[i] < 0)
                {
                    SpawnBomb(_characters[i].Character, _characters[i].Character.charPelvis.position);
                    // The next countdown adds the bomb's own timer to a random delay. With a 4
                    // second maximum, a 3 second timer and a random value of 0.5, the next bomb
                    // comes 5 seconds later.
                    _characterLastBomb[i] = (GameplayController.Instance.Randoms.GetGenericRandom() * _gameModeHolder.BombRespwnMaxTimeSec) + _gameModeHolder.BombTimer;
                }
            }
        }

        foreach(DetonationBomb bomb in _bombs)
        {
            bomb.DoInputUpdate();
        }
    }

    private void SpawnBomb(BrawlerCharacter character, Vector3 position)
    {
        var bomb = ObjectPool.GetObject(_bombPrefab);
        bomb.transform.position = position;
        bomb.gameObject.SetActive(true);
        DetonationBomb dbomb = bomb.GetComponent<DetonationBomb>();
        _bombs.Add(dbomb);
        dbomb.Initialize(this, _gameModeHolder.BombTimer, character, _gameModeHolder.CustomHitAngleThreshold);
        Singleton<AudioManager>.Instance.PlayCharacterSound(bomb.transform, bombSpawnSoundEffect);
    }

    internal void PlayExplodeSoundEffect(Transform xForm)
    {
         Singleton<AudioManager>.Instance.PlayCharacterSound(xForm, explodeSoundEffect);
    }

    /// <summary>
    /// A character that falls out gets a fresh random countdown without the bomb timer added.
    /// </summary>
    protected override void Character_OnCharacterFallout(DamageReceiver dr)
    {
        if (GameModeHandler.Instance.GameplayEnded)
            return;
        
        for (int i = 0; i < _characters.Count; i++)
        {
            if (_characters[i] == dr)
            {
                _characterLastBomb[i] = GameplayController.Instance.Randoms.GetGenericRandom() * _gameModeHolder.BombRespwnMaxTimeSec;
            }
        }
        base.Character_OnCharacterFallout(dr);
    }

    public override void AddCachePrefabs(List<ObjectPool.PrefabAndCount> cache)
    {
        base.AddCachePrefabs(cache);
        // Four bombs are preloaded in the pool.
        cache.Add(new ObjectPool.PrefabAndCount { count = 4, prefab = _bombPrefab });
    }

    public override void Cleanup()
    {
        AssetBundleManager.UnloadAssetBundle("gamemodes/detonationgamemode", true);
        base.Cleanup();
    }
}
