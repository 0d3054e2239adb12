/*
 * Evaluates FTarget properties: FTargetConditional checks one property of a target against a
 * stored value, and FTargetSorter orders two targets by one property type. Both use FindProperty,
 * which returns the first property of the requested type.
 */
using UnityEngine;

[System.Serializable]
public class FTargetConditional
{
	public enum Op
	{
		Equal,
		NotEqual,
		Less,
		LessEqual,
		Greater,
		GraterEqual
	}
	public Op condition;
	public FTargetProp property;

	public bool IsValidForTarget(FTarget t)
	{
		if (t == null || t.properties == null)
		{
			return false;
		}

		FTargetProp theirProperty = t.FindProperty(property.type);
		if (theirProperty == null)
		{
			// A target lacking the property fails every operator, NotEqual included.
			return false;
		}

		switch (condition)
		{
			case Op.Equal:
				return theirProperty.value == property.value;
			case Op.NotEqual:
				return theirProperty.value != property.value;
			case Op.Less:
				return theirProperty.value < property.value;
			case Op.LessEqual:
				return theirProperty.value <= property.value;
			case Op.Greater:
				return theirProperty.value > property.value;
			case Op.GraterEqual:
				return theirProperty.value >= property.value;
		}
		return false;
	}
}

[System.Serializable]
public class FTargetSorter
{
	public enum Order
	{
		Ascendent,
		Descendent
	}
	public FTargetProp.Type sortBy;
	public Order sortOrder;

	public int CompareTargets(FTarget a, FTarget b)
	{
		if (a == null && b == null)
		{
			return 0;
		}
		if (a == null)
		{
			// Null targets, and below, targets missing the property, go last in both sort orders.
			return 1; // move null FTargets to the end
		}
		if (b == null)
		{
			return -1; // move null FTargets to the end
		}

		FTargetProp pa = a.FindProperty(sortBy);
		FTargetProp pb = b.FindProperty(sortBy);
		if (pa == null && pb == null)
		{
			return 0;
		}
		if (pa == null)
		{
			return 1; // move null properties to the end
		}
		if (pb == null)
		{
			return -1; // move null properties to the end
		}

		switch (sortOrder)
		{
			case Order.Ascendent:
				// Ascendent puts the smaller value first: 1 against 3 is negative. Descendent
				// swaps the operands.
				return pa.value.CompareTo(pb.value);
			case Order.Descendent:
				return pb.value.CompareTo(pa.value);
		}
		return 0;
	}
}
