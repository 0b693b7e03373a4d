/// <summary>
/// Represents the ranked menu view.
/// </summary>
public class RankedMenuView : BaseMenuView
{
	public RankedMenuView() {}

	protected override void Initialize()
	{
		base.Initialize();
	}
	
	/// <summary>
	/// Visibility follows the GameObject's active flag: Show activates it before base.Show, Hide
	/// deactivates it after base.Hide, and IsVisible reads activeSelf.
	/// </summary>
	public override void Show(bool fromHistory)
	{
		gameObject.SetActive(true);
		base.Show(fromHistory);


	}

	public override void Hide(bool isInHistory)
	{
		base.Hide(isInHistory);
		gameObject.SetActive(false);
	}

	public override bool IsVisible() 
	{
		return gameObject.activeSelf;
	}
}	
