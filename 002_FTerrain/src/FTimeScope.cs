/*
 * Turns a named period into a UTC start and end pair. Both stay null for All, or for any value no
 * case matches, which means no bound. Each case starts from DateTime.UtcNow and truncates by
 * subtracting the current value of a component. Finer components that are not zeroed, such as
 * seconds or the time of day, carry over from the current time.
 */
using System;

[Serializable]
public class FTimeScope {
	public	DateTime? 	startDate;
	public	DateTime? 	endDate;

	public	FTimeScope () {
		startDate 		= null;
		endDate 		= null;
	}

	public	FTimeScope (FDTTimeScope ts) {
		startDate 		= null;
		endDate 		= null;

		switch (ts) {
		case FDTTimeScope.All:
			break;
		// DayOfWeek counts from Sunday as 0. On a Wednesday (3), the start moves back 3 days and
		// the end moves forward 4, so both land on Sundays a week apart.
		case FDTTimeScope.ThisWeek:
			startDate 		= DateTime.UtcNow;
			startDate 		= startDate.Value.AddDays(-((int)startDate.Value.DayOfWeek));

			endDate 		= DateTime.UtcNow;
			endDate 		= endDate.Value.AddDays(7-(int)endDate.Value.DayOfWeek);
			break;
		case FDTTimeScope.PastHour:
			startDate 		= DateTime.UtcNow;
			startDate 		= startDate.Value.AddHours(-1);
			startDate 		= startDate.Value.AddMinutes(-startDate.Value.Minute);

			endDate 		= DateTime.UtcNow;
			endDate 		= endDate.Value.AddMinutes(-endDate.Value.Minute);
			break;
		case FDTTimeScope.ThisHour:
			startDate 		= DateTime.UtcNow;
			startDate 		= startDate.Value.AddMinutes(-startDate.Value.Minute);

			endDate 		= DateTime.UtcNow;
			endDate 		= endDate.Value.AddMinutes(59-endDate.Value.Minute);
			break;
		// The end steps a month ahead and then back to day 1, which gives the first day of the
		// next month.
		case FDTTimeScope.ThisMonth:
			startDate 		= DateTime.UtcNow;
			startDate 		= startDate.Value.AddDays(-startDate.Value.Day+1);

			endDate 		= DateTime.UtcNow;
			endDate 		= endDate.Value.AddMonths(1);
			endDate 		= endDate.Value.AddDays(-endDate.Value.Day+1);
			break;
		case FDTTimeScope.PastMonth:
			startDate 		= DateTime.UtcNow;
			startDate 		= startDate.Value.AddDays(-startDate.Value.Day+1);
			startDate 		= startDate.Value.AddMonths(-1);

			endDate 		= DateTime.UtcNow;
			endDate 		= endDate.Value.AddDays(-endDate.Value.Day+1);
			break;
		case FDTTimeScope.ThisDay:
			startDate 		= DateTime.UtcNow;
			startDate 		= startDate.Value.AddHours(-startDate.Value.Hour);
			startDate 		= startDate.Value.AddMinutes(-startDate.Value.Minute);

			endDate 		= DateTime.UtcNow;
			endDate 		= endDate.Value.AddDays(1);
			endDate 		= endDate.Value.AddHours(-endDate.Value.Hour);
			endDate 		= endDate.Value.AddMinutes(-endDate.Value.Minute);
			break;
		}
	}
}
