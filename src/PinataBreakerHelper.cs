/*
 * Places reward pinatas in the scene, one prefab per reward type, and records each spawned pinata
 * so other code can look it up by its GameObject. Awake buys two pinatas of each type through the
 * store and reads back the per-type counts. SpawnPinatas then uses up those counts over each
 * type's spawn points. Each placement goes through SpawnPinata, which registers a ScenePinata
 * entry in ScenePinatas.
 */
using System;
using System.Collections.Generic;

using UnityEngine;





public class PinataBreakerHelper : MonoBehaviour
{
	public class ScenePinata
	{
		public Pinata.PinataType2 pinataType;

		public bool activeInScene;

		public bool shownReward;

		public GameObject pinataGO;
	}

	public bool PinatasCanBeBrokenNow { get; set; }

	public List<ScenePinata> ScenePinatas
	{
		get
		{
			return this.scenePinatas;
		}
	}

	private void Awake()
	{
		// Two local purchases per type are made before the counts are read, so the counts read
		// below include them.
		Singleton<StoreManager>.Instance.PurchasePinataLocal(Pinata.PinataType2.Effects);
		Singleton<StoreManager>.Instance.PurchasePinataLocal(Pinata.PinataType2.Effects);
		Singleton<StoreManager>.Instance.PurchasePinataLocal(Pinata.PinataType2.Visuals);
		Singleton<StoreManager>.Instance.PurchasePinataLocal(Pinata.PinataType2.Visuals);
		Singleton<StoreManager>.Instance.PurchasePinataLocal(Pinata.PinataType2.Taunts);
		Singleton<StoreManager>.Instance.PurchasePinataLocal(Pinata.PinataType2.Taunts);
		this.pinatasBrawlers = Singleton<StoreManager>.Instance.GetPinataCount(Pinata.PinataType2.Effects);
		this.pinatasVisual = Singleton<StoreManager>.Instance.GetPinataCount(Pinata.PinataType2.Visuals);
		this.pinatasTaunts = Singleton<StoreManager>.Instance.GetPinataCount(Pinata.PinataType2.Taunts);
	}

	/// <summary>
	/// Returns false when all three counts are 0. Otherwise it returns true, even if some type has
	/// no spawn points. Each type stops at whichever runs out first, its count or its spawn points,
	/// and any count left over stays for a later call.
	/// </summary>
	public bool SpawnPinatas()
	{
		if (this.pinatasBrawlers == 0 && this.pinatasVisual == 0 && this.pinatasTaunts == 0)
		{
			return false;
		}
		for (int i = 0; i < this.spawnPointsPinataHeroes.Count; i++)
		{
			if (this.pinatasBrawlers > 0)
			{
				this.SpawnPinata(Pinata.PinataType2.Effects, this.spawnPointsPinataHeroes[i], ref this.pinatasBrawlers);
			}
			else
			{
				break;
			}
		}
		for (int j = 0; j < this.spawnPointsPinataVisuals.Count; j++)
		{
			if (this.pinatasVisual > 0)
			{
				this.SpawnPinata(Pinata.PinataType2.Visuals, this.spawnPointsPinataVisuals[j], ref this.pinatasVisual);
			}
			else
			{
				break;
			}
		}
		for (int k = 0; k < this.spawnPointsPinataTaunts.Count; k++)
		{
			if (this.pinatasTaunts > 0)
			{
				this.SpawnPinata(Pinata.PinataType2.Taunts, this.spawnPointsPinataTaunts[k], ref this.pinatasTaunts);
			}
			else
			{
				break;
			}
		}
		return true;
	}

	/// <summary>
	/// The count is passed by reference so that each loop in SpawnPinatas sees it go down. It drops
	/// by one only when instantiation produces an object, and only then is the pinata recorded.
	/// </summary>
	private void SpawnPinata(Pinata.PinataType2 pinataType, Transform spawnPoint, ref int totalPinatasOfType)
	{
		GameObject pinataGO = UnityEngine.Object.Instantiate<GameObject>(this.PinataPrefab(pinataType), spawnPoint.position, spawnPoint.rotation);
		if (pinataGO)
		{
			totalPinatasOfType--;
			PinataBreakerHelper.ScenePinata scenePinata = new PinataBreakerHelper.ScenePinata();
			scenePinata.pinataType = pinataType;
			scenePinata.activeInScene = true;
			scenePinata.shownReward = false;
			scenePinata.pinataGO = pinataGO;
			EnvironmentDamageReceiver dmgReceiver = pinataGO.GetComponent<EnvironmentDamageReceiver>();
			if (dmgReceiver)
			{
				// The damage receiver is initialised with null here.
				dmgReceiver.Initialize(null);
			}
			this.scenePinatas.Add(scenePinata);
		}
	}

	/// <summary>
	/// A linear search by reference. Returns null when the object was not spawned by this helper.
	/// </summary>
	public PinataBreakerHelper.ScenePinata ScenePinataWithGO(GameObject GO)
	{
		foreach (PinataBreakerHelper.ScenePinata sp in this.ScenePinatas)
		{
			if (GO == sp.pinataGO)
			{
				return sp;
			}
		}
		return null;
	}

	/// <summary>
	/// Effects maps to the heroes prefab and Visuals to the visuals prefab. Every other value falls
	/// through to the taunts prefab.
	/// </summary>
	public GameObject PinataPrefab(Pinata.PinataType2 pinataType)
	{
		if (pinataType == Pinata.PinataType2.Effects)
		{
			return this.pinataHeroesPrefab;
		}
		if (pinataType != Pinata.PinataType2.Visuals)
		{
			return this.pinataTauntsPrefab;
		}
		return this.pinataVisualsPrefab;
	}

	public GameObject pinataHeroesPrefab;

	public GameObject pinataTauntsPrefab;

	public GameObject pinataVisualsPrefab;

	public List<Transform> spawnPointsPinataHeroes;

	public List<Transform> spawnPointsPinataVisuals;

	public List<Transform> spawnPointsPinataTaunts;

	public SoundEffect objectiveComplete;

	private int pinatasVisual;

	private int pinatasBrawlers;

	private int pinatasTaunts;

	/// <summary>
	/// One entry per spawned pinata, in spawn order. It is exposed read-only through ScenePinatas.
	/// </summary>
	private List<PinataBreakerHelper.ScenePinata> scenePinatas = new List<PinataBreakerHelper.ScenePinata>();
}
