/*
 * Holds one player's score for one leaderboard category, plus how it is set and flags for rank,
 * loading and friendship. The value is stored as a double and read back as a long, and the
 * category getter passes the stored identifier through FScoreboardManager.MakeScoreId.
 */
using System;
using System.Xml.Serialization;
using UnityEngine.Serialization;
using UnityEngine;

/// <summary>
/// F net player score.
/// </summary>

[Serializable]
[XmlRoot("FNetPlayerScore")]
public class FNetPlayerScore
{
	public bool 				manualSetup;
	[FormerlySerializedAs("category")]
	public string 				m_category;
	public long					Value
	{
		// The cast drops any fractional part, so a stored 12.9 reads back as 12.
		get { return (long)m_Value; }
		set	{ m_Value = value; }
	}
	public FNetPlayerScoreSetMode setMode;
	public bool					loadBeforeUse;

	public int					rank;

	[SerializeField]
	protected double 			m_Value;

	public DateTime				date;

	public bool					isFriend;
	public bool					wasLoaded;

	#region Constructors
	public FNetPlayerScore()
	{
		manualSetup		= false;
		m_category		= string.Empty;
		setMode			= FNetPlayerScoreSetMode.Overwrite;
		rank			= 0;
		m_Value			= 0d;
		date			= DateTime.Now;
		isFriend		= false;
		loadBeforeUse	= false;
		wasLoaded		= false;
	}

	public FNetPlayerScore(FNetPlayerScore or)
	{
		manualSetup		= or.manualSetup;
		m_category		= or.m_category;
		setMode			= or.setMode;
		loadBeforeUse	= or.loadBeforeUse;
		rank			= or.rank;
	}
	#endregion

	#region Interface
	public string category
	{
		get
		{
			// The suffix is applied at read time, so switching arcade mode changes the reported id
			// without rewriting m_category.
			return FScoreboardManager.MakeScoreId(m_category);
		}
		set
		{
			m_category = value;
		}
	}
	#endregion
}
