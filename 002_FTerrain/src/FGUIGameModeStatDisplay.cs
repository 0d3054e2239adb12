using UnityEngine;

/// <summary>
/// One stat row of the game-end and game-mode info panels: either a score (name and value) or a
/// player's rank, name and score, highlighted for the local player.
/// </summary>
public class FGUIGameModeStatDisplay : MonoBehaviour
{
	public dfControl control;

	public dfLabel nameLabel;
	public dfLabel valueLabel;
	public dfLabel rankLabel;

	public Color32 normalColor = new Color32(255, 255, 255, 255);
	public Color32 selfColor = new Color32(255, 255, 0, 255);

	public void Awake()
	{
		if(control == null)
		{
			control = GetComponent<dfControl>();
		}
	}

	public void Show(FGameModeStat stat, int zOrder)
	{
		nameLabel.Text = stat.name;
		valueLabel.Text = stat.GetFormatted();
		if(rankLabel != null) rankLabel.IsVisible = false;

		SetColor(normalColor);
		Show(zOrder);
	}

	/// <summary>
	/// self is 1 for the local player. Rows are ordered by rank.
	/// </summary>
	public void Show(string playerName, string value, int rank, int self)
	{
		nameLabel.Text = playerName;
		valueLabel.Text = value;
		if(rankLabel != null)
		{
			rankLabel.IsVisible = true;
			rankLabel.Text = string.Empty + rank;
		}

		SetColor(self == 1 ? selfColor : normalColor);
		Show(rank);
	}

	void Show(int zOrder)
	{
		if(!gameObject.activeSelf)
		{
			gameObject.SetActive(true);
		}
		if(control != null)
		{
			control.ZOrder = zOrder;
			control.IsVisible = true;
		}
	}

	void SetColor(Color32 c)
	{
		nameLabel.Color = c;
		valueLabel.Color = c;
		if(rankLabel != null) rankLabel.Color = c;
	}

	public void Hide()
	{
		if(control != null)
		{
			control.IsVisible = false;
		}
	}
}
