using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Keeps instances of effect, projectile and sound prefabs for reuse, one pool per prefab. Objects
/// come out of GetObject active and at the root of the scene in play, and go back inactive where they are with
/// ReturnObject. The menu and gameplay fill the pools ahead (CacheMainMenu, CacheGameplay) a few
/// objects per frame, then raise OnCachingComplete.
/// </summary>
public class ObjectPool : Singleton<ObjectPool>
{
	[Serializable]
	public class PrefabAndCount
	{
		public GameObject prefab;
		public int count;
	}

	/// <summary>
	/// The instances of one prefab: all that it made, and which of them are free.
	/// </summary>
	public class AdvancedObjectPool
	{
		readonly GameObject _prefab;
		readonly Transform _root;
		readonly List<GameObject> _elements = new List<GameObject>();
		readonly Stack<GameObject> _free = new Stack<GameObject>();

		public AdvancedObjectPool(GameObject prefab, Transform root)
		{
			_prefab = prefab;
			_root = root;
		}

		/// <summary>
		/// The free elements that are still there: one put away in a scene went with it when it unloaded.
		/// </summary>
		public int FreeCount
		{
			get { return _free.Count(element => element != null); }
		}

		/// <summary>
		/// Takes a free element (inactive, under the pool), making a new one when none is left.
		/// </summary>
		public GameObject GetNextElement()
		{
			while (_free.Count > 0)
			{
				GameObject element = _free.Pop();
				// Elements taken out of the pool may have been destroyed with their scene.
				if (element != null)
				{
					return element;
				}
				_elements.Remove(element);
			}

			return CreateElement();
		}

		/// <summary>
		/// Makes one more free element.
		/// </summary>
		public void AddElement()
		{
			_free.Push(CreateElement());
		}

		/// <summary>
		/// Puts the element away inactive where it is: one that a match's scene holds (a radar dot on the HUD, say) goes
		/// with that scene, and the next match makes its own.
		/// </summary>
		public void ReturnElement(GameObject element)
		{
			element.SetActive(false);
			if (!_free.Contains(element))
			{
				_free.Push(element);
			}
		}

		/// <summary>
		/// Forgets the element, so that it can be destroyed without the pool handing it out again.
		/// </summary>
		public void RemoveElementFromPool(GameObject element)
		{
			_elements.Remove(element);
			if (_free.Contains(element))
			{
				List<GameObject> rest = new List<GameObject>(_free);
				rest.Remove(element);
				_free.Clear();
				for (int i = rest.Count - 1; i >= 0; i--)
				{
					_free.Push(rest[i]);
				}
			}
			_owners.Remove(element);
		}

		GameObject CreateElement()
		{
			GameObject element = Instantiate(_prefab);
			element.transform.parent = _root;
			element.name = _prefab.name;
			element.SetActive(false);
			_elements.Add(element);
			_owners[element] = this;
			return element;
		}
	}

	/// <summary>
	/// Objects made per frame while caching.
	/// </summary>
	const int INSTANTIATIONS_PER_FRAME = 20;
	const int MENU_AUDIO_SOURCES = 8;
	const int GAMEPLAY_AUDIO_SOURCES = 16;
	const int PER_PLAYER_EFFECTS = 4;
	const int PROJECTILES_PER_MOVE = 3;
	const int PARTICLES_PER_EFFECT = 2;

	/// <summary>
	/// The pool that made each pooled object.
	/// </summary>
	static readonly Dictionary<GameObject, AdvancedObjectPool> _owners = new Dictionary<GameObject, AdvancedObjectPool>();

	readonly Dictionary<GameObject, AdvancedObjectPool> _pools = new Dictionary<GameObject, AdvancedObjectPool>();
	Coroutine _cachingCoroutine;

	public event Action OnCachingComplete;

	public Dictionary<GameObject, AdvancedObjectPool> Pools
	{
		get { return _pools; }
	}

	#region Get and return

	public static GameObject GetObject(GameObject prefab)
	{
		if (prefab == null)
		{
			Debug.LogError("ObjectPool: trying to get an object of a null prefab!");
			return null;
		}

		GameObject obj = Instance.GetPool(prefab).GetNextElement();
		obj.transform.parent = null;
		// Out of the pool, it belongs to the scene in play and is unloaded with it, so that what a match leaves out does
		// not outlive it.
		SceneManager.MoveGameObjectToScene(obj, SceneManager.GetActiveScene());
		obj.SetActive(true);
		return obj;
	}

	public static T GetObject<T>(T prefab) where T : Component
	{
		if (prefab == null)
		{
			Debug.LogError("ObjectPool: trying to get an object of a null " + typeof(T).Name + " prefab!");
			return null;
		}

		return GetObject(prefab.gameObject).GetComponent<T>();
	}

	public static T GetObject<T>(GameObject prefab) where T : Component
	{
		GameObject obj = GetObject(prefab);
		return obj != null ? obj.GetComponent<T>() : null;
	}

	/// <summary>
	/// Puts a pooled object back for reuse; an object that no pool made is only deactivated, as its owner may show it
	/// again (the store showcase's loading effect).
	/// </summary>
	public static void ReturnObject(GameObject obj)
	{
		if (obj == null)
		{
			return;
		}

		AdvancedObjectPool pool;
		if (_owners.TryGetValue(obj, out pool))
		{
			pool.ReturnElement(obj);
		}
		else
		{
			obj.SetActive(false);
		}
	}

	public AdvancedObjectPool GetPool(GameObject prefab)
	{
		AdvancedObjectPool pool;
		if (!_pools.TryGetValue(prefab, out pool))
		{
			pool = new AdvancedObjectPool(prefab, transform);
			_pools.Add(prefab, pool);
		}
		return pool;
	}

	#endregion

	#region Caching

	/// <summary>
	/// Fills the pools of the menus: the character select effects and the menu sound sources.
	/// </summary>
	public void CacheMainMenu()
	{
		List<PrefabAndCount> cache = new List<PrefabAndCount>();

		if (EntryPoint.GLOBAL_CONFIG != null)
		{
			UIOptions uiOptions = EntryPoint.GLOBAL_CONFIG.uiOptions;
			if (uiOptions != null)
			{
				AddToCache(cache, uiOptions.characterSelect_CharacterSpawnEffect, PER_PLAYER_EFFECTS);
				AddToCache(cache, uiOptions.characterSelect_PlayerReadyEffect, PER_PLAYER_EFFECTS);
			}

			AudioOptions audioOptions = EntryPoint.GLOBAL_CONFIG.audioOptions;
			if (audioOptions != null)
			{
				AddToCache(cache, audioOptions.menuFXAudioSourcePrefab, MENU_AUDIO_SOURCES);
			}
		}

		StartCaching(cache, false);
	}

	/// <summary>
	/// Fills the pools of a match: what the game mode asks for, the sound sources, radar dots, and
	/// each fighter's move effects, projectiles and custom move prefabs. The scene's TexturePreloader,
	/// when there is one, then renders one of each behind its cover before caching completes.
	/// </summary>
	public void CacheGameplay(GameplayController gameplay)
	{
		List<PrefabAndCount> cache = new List<PrefabAndCount>();

		if (GameModeHandler.Instance != null && GameModeHandler.Instance.CurrentGameMode != null)
		{
			GameModeHandler.Instance.CurrentGameMode.AddCachePrefabs(cache);
		}

		if (EntryPoint.GLOBAL_CONFIG != null && EntryPoint.GLOBAL_CONFIG.audioOptions != null)
		{
			AddToCache(cache, EntryPoint.GLOBAL_CONFIG.audioOptions.characterAudioSourcePrefab, GAMEPLAY_AUDIO_SOURCES);
			AddToCache(cache, EntryPoint.GLOBAL_CONFIG.audioOptions.falloutAudioSourcePrefab, PER_PLAYER_EFFECTS);
		}

		List<BrawlerCharacterController> controllers = gameplay != null ? gameplay.CharacterControllers : null;
		int players = controllers != null ? controllers.Count : 0;

		if (GameplayController.GAMEPLAY_CONFIG != null)
		{
			AddToCache(cache, GameplayController.GAMEPLAY_CONFIG.radarPrefab, players);
		}

		for (int i = 0; i < players; i++)
		{
			BrawlerCharacterController controller = controllers[i];
			if (controller == null || controller.Character == null || controller.Character.MovesHelper == null)
			{
				continue;
			}

			MovesHelper movesHelper = controller.Character.MovesHelper;
			MoveInfo[] moves = movesHelper.Moves;
			if (moves == null)
			{
				continue;
			}

			for (int m = 0; m < moves.Length; m++)
			{
				AddMoveToCache(cache, movesHelper, moves[m]);
			}
		}

		StartCaching(cache, true);
	}

	void AddMoveToCache(List<PrefabAndCount> cache, MovesHelper movesHelper, MoveInfo move)
	{
		if (move == null)
		{
			return;
		}

		if (move.particleEffects != null)
		{
			for (int i = 0; i < move.particleEffects.Length; i++)
			{
				MoveParticleEffect effect = move.particleEffects[i];
				if (effect != null && effect.particleEffect != null)
				{
					AddToCache(cache, effect.particleEffect.prefab, PARTICLES_PER_EFFECT);
				}
			}
		}

		if (move.projectiles != null)
		{
			for (int i = 0; i < move.projectiles.Length; i++)
			{
				Projectile projectile = move.projectiles[i];
				if (projectile == null || projectile.projectilePrefab == null)
				{
					continue;
				}

				AddToCache(cache, projectile.projectilePrefab, PROJECTILES_PER_MOVE);
				ProjectileController projectileController = projectile.projectilePrefab.GetComponent<ProjectileController>();
				if (projectileController != null)
				{
					projectileController.AddPrefabsToObjectPool(cache);
				}
			}
		}

		ICustomMoveLogic customLogic = movesHelper.GetCustomMoveLogic(move);
		if (customLogic != null)
		{
			customLogic.AddPrefabsToObjectPool(move, cache);
		}
	}

	static void AddToCache(List<PrefabAndCount> cache, Component prefab, int count)
	{
		if (prefab != null)
		{
			AddToCache(cache, prefab.gameObject, count);
		}
	}

	static void AddToCache(List<PrefabAndCount> cache, GameObject prefab, int count)
	{
		if (prefab != null && count > 0)
		{
			cache.Add(new PrefabAndCount { prefab = prefab, count = count });
		}
	}

	void StartCaching(List<PrefabAndCount> cache, bool preloadTextures)
	{
		if (_cachingCoroutine != null)
		{
			StopCoroutine(_cachingCoroutine);
		}
		_cachingCoroutine = StartCoroutine(CacheCoroutine(cache, preloadTextures));
	}

	IEnumerator CacheCoroutine(List<PrefabAndCount> cache, bool preloadTextures)
	{
		// The caller subscribes to OnCachingComplete right after starting, so nothing completes
		// before the next frame.
		yield return null;

		// The same prefab may be asked for several times: each pool is filled to the largest count.
		Dictionary<GameObject, int> counts = new Dictionary<GameObject, int>();
		for (int i = 0; i < cache.Count; i++)
		{
			PrefabAndCount item = cache[i];
			if (item == null || item.prefab == null)
			{
				continue;
			}

			int count;
			counts.TryGetValue(item.prefab, out count);
			counts[item.prefab] = Mathf.Max(count, item.count);
		}

		int madeThisFrame = 0;
		foreach (KeyValuePair<GameObject, int> pair in counts)
		{
			AdvancedObjectPool pool = GetPool(pair.Key);
			while (pool.FreeCount < pair.Value)
			{
				pool.AddElement();
				if (++madeThisFrame >= INSTANTIATIONS_PER_FRAME)
				{
					madeThisFrame = 0;
					yield return null;
				}
			}
		}

		TexturePreloader preloader = preloadTextures ? FindObjectOfType<TexturePreloader>() : null;
		if (preloader != null)
		{
			bool preloaded = false;
			preloader.CacheTextures(this, () => preloaded = true);
			while (!preloaded)
			{
				yield return null;
			}
		}

		_cachingCoroutine = null;
		OnCachingComplete.InvokeSafe();
	}

	#endregion
}
