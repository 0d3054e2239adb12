using UnityEngine;

/// <summary>
/// One line of the scoreboard panel: rank, player and score, highlighted for the local player.
/// </summary>
public class FGUIScoreLine : MonoBehaviour
{
	public dfControl control;

	public dfLabel rankLabel;
	public dfLabel nameLabel;
	public dfLabel scoreLabel;

	public dfControl localPlayerMark;
	public dfControl lastScoreMark;

	public Color32 normalColor = new Color32(255, 255, 255, 255);
	public Color32 localPlayerColor = new Color32(255, 255, 0, 255);

	public FGUIUserScore userScore;

	public void Awake()
	{
		if(control == null)
		{
			control = GetComponent<dfControl>();
		}
	}

	public void Setup(FGUIUserScore sc)
	{
		userScore = sc;

		rankLabel.Text = string.Empty + sc.rank;
		nameLabel.Text = sc.userAlias;
		scoreLabel.Text = sc.score;

		Color32 c = sc.isLocalPlayer ? localPlayerColor : normalColor;
		rankLabel.Color = c;
		nameLabel.Color = c;
		scoreLabel.Color = c;

		if(localPlayerMark != null) localPlayerMark.IsVisible = sc.isLocalPlayer;
		if(lastScoreMark != null) lastScoreMark.IsVisible = sc.isLocalLastScore;

		UpdateOrder();
	}

	/// <summary>
	/// The line's z-order follows its place in the list, so the panel's layout keeps the ranking
	/// order.
	/// </summary>
	public void UpdateOrder()
	{
		if(control != null && userScore != null)
		{
			control.ZOrder = userScore.order;
		}
	}
}
