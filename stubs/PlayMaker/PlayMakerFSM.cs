// Stand-in for PlayMaker's PlayMakerFSM: the component that starts its FSM and runs it each frame.
using HutongGames.PlayMaker;
using UnityEngine;

public class PlayMakerFSM : MonoBehaviour
{
	[SerializeField]
	private Fsm fsm = new Fsm();

	public Fsm Fsm
	{
		get { return fsm; }
	}

	/// <summary>
	/// Each component runs its own copy: an instantiated one shares the original's Fsm until now.
	/// </summary>
	private void Awake()
	{
		fsm = fsm.Copy();
		fsm.Init(this);
	}

	/// <summary>
	/// Binds states added since Awake, then enters the start state.
	/// </summary>
	private void Start()
	{
		fsm.Init(this);
		fsm.Start();
	}

	private void Update()
	{
		fsm.Update();
	}
}
