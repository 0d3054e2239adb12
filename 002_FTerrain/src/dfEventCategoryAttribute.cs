using System;

/// <summary>
/// Attribute class which defines the category for all events in DAForge GUI
/// </summary>
public class dfEventCategoryAttribute : Attribute
{
	public string Category;

	/// <summary>
	/// Category is stored as given; null or empty is not rejected.
	/// </summary>
	public dfEventCategoryAttribute( string category )
	{
		this.Category = category;
	}
}
