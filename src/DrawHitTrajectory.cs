/*
 * Draws the knockback trajectory of a character's last hit and stores it in a TutorialHelper under
 * saveUnderKey, where HideHitTrajectory can later find it by the same key. With waitToGetHit, it
 * subscribes to the character's OnDamageChanged event and draws on the next damage change.
 * Otherwise it draws right away from the hit data already stored. Either path finishes once a
 * trajectory is stored.
 */
using HutongGames.PlayMaker;

public class DrawHitTrajectory : InputFrameFSMAction
{
	[UIHint(UIHint.Variable)]
	[RequiredField]
	[ObjectType(typeof(BrawlerCharacterController))]
	public FsmObject target;
	[UIHint(UIHint.Variable)]
	[Tooltip("TutorialHelper")]
	[RequiredField]
	public FsmGameObject tutorialHelper;
	[RequiredField]
	public FsmString saveUnderKey;
	public FsmMaterial lineRendererMaterial;
	public FsmFloat lineWidth;
	[RequiredField]
	public FsmBool waitToGetHit;

	/// <summary>
	/// Kept in fields because the damage handler runs later, outside InputOnEnter.
	/// </summary>
	BrawlerCharacterController _bcc;
	TutorialHelper tHelper;

	public override void InputOnEnter()
	{
		_bcc = target.Value as BrawlerCharacterController;
		tHelper = tutorialHelper.Value.GetComponent<TutorialHelper>();
		if(waitToGetHit.Value)
		{
			_bcc.OnDamageChanged += Bcc_OnDamageChanged;
		}
		else
		{
			HitTrajectoryDrawer.HitTrajectoryData l = HitTrajectoryDrawer.Instance.ShowTrajectoryLineOverTime(_bcc.LastHitData.knockback, _bcc.Character.CharacterInfo.physics.weight, _bcc.Character.Movement.CurrentPosition,lineRendererMaterial.Value, 1, 0.2f);
			l.lineRenderer.widthMultiplier = lineWidth.Value;
			tHelper.AddTrajectory(saveUnderKey.Value, l);
			_bcc.OnDamageChanged -= Bcc_OnDamageChanged;
			Finish();
		}
	}

	/// <summary>
	/// Runs on any damage change, not only a new hit, and reads LastHitData as it is at that
	/// moment. It then unsubscribes so only one trajectory is drawn.
	/// </summary>
	void Bcc_OnDamageChanged(DamageReceiver arg1, int arg2)
	{
		HitTrajectoryDrawer.HitTrajectoryData trajectory = HitTrajectoryDrawer.Instance.ShowTrajectoryLineOverTime(_bcc.LastHitData.knockback, _bcc.Character.CharacterInfo.physics.weight, _bcc.Character.Movement.CurrentPosition, lineRendererMaterial.Value, 1, 0.2f);
		trajectory.lineRenderer.widthMultiplier = lineWidth.Value;
		tHelper.AddTrajectory(saveUnderKey.Value, trajectory);
		_bcc.OnDamageChanged -= Bcc_OnDamageChanged;
		Finish();
	}

	/// <summary>
	/// Unsubscribes in case the state is left before a damage change arrived.
	/// </summary>
	public override void OnExit()
	{
		if(waitToGetHit.Value)
		{
			_bcc.OnDamageChanged -= Bcc_OnDamageChanged;
		}
	}
}
