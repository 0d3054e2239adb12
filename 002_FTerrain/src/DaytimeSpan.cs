using System;
using System.Linq;
using UnityEngine;
using System.Xml.Serialization;
using System.IO;

/// <summary>
/// A daily span in seconds since midnight, optionally limited by a day-of-year range and weekdays.
/// When Begin is greater than End, the span wraps past midnight.
/// </summary>
[Serializable]
public class DaytimeSpan : IComparable<DaytimeSpan> {

	/// <summary>
	/// XML goes through the Begin/End properties, so loaded values pass through the modulo.
	/// </summary>
	[XmlIgnoreAttribute] public float m_Begin;
	[XmlIgnoreAttribute] public float m_End;

	public string name = String.Empty;

	public bool checkDate = false;

	public int dayOfYear_begin;
	public int dayOfYear_end;

	public enum WeekDay{
		Sunday,
		Monday,
		Tuesday,
		Wednesday,
		Thursday,
		Friday,
		Saturday,
	}

	[SerializeField]
	public WeekDay[] weekDays = null;


	public enum DaytimeRelativeOffsetType{
		None,
		Sunset,
		Sunrise
	}

	public DaytimeRelativeOffsetType beginTimeOffsetMode;
	public float beginTime_offset;

	public DaytimeRelativeOffsetType endTimeOffsetMode;
	public float endTime_offset;


	/// <summary>
	/// Initializes a new instance of the <see cref="DaytimeSpan"/> class.
	/// The construtor of the class that initializes the object to cover entire day and will always evaluate to true.
	/// </summary>
	public DaytimeSpan() {
		Begin = 0;
		// 86399 is the last whole second of the day.
		End = (1 * 24 * 60 * 60) - 1;
		name = String.Empty;
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="DaytimeSpan"/> class from start to end in seconds.
	/// </summary>
	/// <param name="begin">The begin time in seconds.</param>
	/// <param name="end">The end time in seconds.</param>
	public DaytimeSpan(float begin, float end) : this() {
		Begin = begin;
		End = end;
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="DaytimeSpan"/> class from start to end <see cref="TimeSpan"/>.
	/// </summary>
	/// <param name='begin'>
	/// The begin <see cref="TimeSpan"/> value.
	/// </param>
	/// <param name='end'>
	/// The end <see cref="TimeSpan"/> value.
	/// </param>
	public DaytimeSpan(TimeSpan begin, TimeSpan end) : this((float)begin.TotalSeconds, (float)end.TotalSeconds) { }

	public float Begin{
		get{
			return m_Begin;
		}
		set{
			// Values wrap at 86400, so 90000 becomes 3600. The C# % keeps the sign, so negative
			// input stays negative.
			m_Begin = value % (1 * 24 * 60 * 60);
		}
	}

	public float End{
		get{
			return m_End;
		}
		set{
			m_End = value % (1 * 24 * 60 * 60);
		}
	}

	/// <summary>
	/// Gets or sets the beginning <see cref="TimeSpan"/>.
	/// </summary>
	/// <value>The beginning.</value>
	[XmlIgnoreAttribute]
	public TimeSpan BeginTime {
		get{
			// Truncates to whole seconds before converting to ticks, so fractions are dropped.
			return new TimeSpan((long)Begin*10000000);
		}
		set {
			Begin = (float)value.TotalSeconds;
		}
	}

	/// <summary>
	/// Gets or sets the ending <see cref="TimeSpan"/>.
	/// </summary>
	/// <value>The ending.</value>
	[XmlIgnoreAttribute]
	public TimeSpan EndTime {
		get{
			return new TimeSpan((long)End*10000000);
		}
		set {
			End = (float)value.TotalSeconds;
		}
	}

	public float TotalSeconds{
		get{
			// Negative for spans that wrap past midnight.
			return End - Begin;
		}
	}

	public static DaytimeSpan WholeDay{
		get {
			return new DaytimeSpan();
		}
	}

	/// <summary>
	/// Check whether given <see cref="TimeSpan"/> is within this <see cref="DaytimeSpan"/>.
	/// </summary>
	/// <returns>Returns <c>true</c> if found <c>false</c> if not.</returns>
	/// <param name="time">The <see cref="TimeSpan"/> to qualify.</param>
	public bool TimeInRange(TimeSpan time) {
		return TimeInRange((float)time.TotalSeconds);
	}

	/// <summary>
	/// Function that determines whether the time specified is in the range
	/// of this instance of <see cref="DaytimeSpan"/> object.
	/// </summary>
	/// <param name="time">Takes in the time of day in seconds to check.</param>
	/// <returns>Returns <c>true</c> if the given time is inside the range of this object; otherwise <c>false</c>.</returns>
	public bool TimeInRange(float time) {

		// When begin is greater than end, the date range wraps over the new year. Only days
		// strictly between the two bounds are rejected.
		if (checkDate) {
			// verifico che il giorno di rif sia giusto...
			if (dayOfYear_begin > dayOfYear_end) {
				//es: 10/11 - 02/02
				if (FDaytime.dayOfYear < dayOfYear_begin && FDaytime.dayOfYear > dayOfYear_end) {
					return false;
				}
			}
			else {
				//es: 10/07 - 02/09 == 06/09
				if (FDaytime.dayOfYear < dayOfYear_begin || FDaytime.dayOfYear > dayOfYear_end) {
					return false;
				}
			}
		}

		// A null or empty weekDays array allows any day. WeekDay starts at Sunday like DayOfWeek,
		// so the integer compare lines up.
		if (weekDays != null && weekDays.Length > 0) {
			bool find = false;
			for (int i = 0; i < weekDays.Length; i++) {
				if ((int)FDaytime.weekDay == (int)weekDays[i]) {
					find = true;
					break;
				}
			}

			if (!find)
				return false;
		}
			
		// calcolo il begin time
		switch (beginTimeOffsetMode) {
			case DaytimeRelativeOffsetType.None:
				break;
			case DaytimeRelativeOffsetType.Sunrise:
				Begin = (FDaytime.sunriseTime + beginTime_offset)*60f;
				break;

			case DaytimeRelativeOffsetType.Sunset:
				Begin = (FDaytime.sunsetTime + beginTime_offset)*60f;
				break;
		}

		// calcolo il end time
		switch (endTimeOffsetMode) {
			case DaytimeRelativeOffsetType.None:
				break;
			case DaytimeRelativeOffsetType.Sunrise:
				End = (FDaytime.sunriseTime + endTime_offset) * 60f;
				break;

			case DaytimeRelativeOffsetType.Sunset:
				End = (FDaytime.sunsetTime + endTime_offset) * 60f;
				break;
		}

		// Example of a wrapping span: Begin 79200 and End 21600 accept 3000 (0:50) and reject
		// 40000.
		time = time % (1 * 24 * 60 * 60);
		if (Begin < End) {
			return Begin <= time && time <= End;
		}
		else {
			return Begin <= time || time <= End;
		}
	}

	/// <summary>
	/// Determines whether this <see cref="DaytimeSpan"/> contains the provided <see cref="DaytimeSpan"/> object inside itself.
	/// </summary>
	/// <returns><c>true</c> if this instance contains specified daytimeSpan; otherwise, <c>false</c>.</returns>
	/// <param name="daytimeSpan">Daytime span.</param>
	public bool Contains(DaytimeSpan daytimeSpan) {
		if (daytimeSpan == null) return false;

		// Wrapping spans are tested through TimeInRange, which also applies the date, weekday and
		// offset rules.
		if (Begin < End) {
			return Begin <= daytimeSpan.Begin && End >= daytimeSpan.End;
		} else {
			return TimeInRange(daytimeSpan.Begin) && TimeInRange(daytimeSpan.End);
		}
	}

	/// <summary>
	/// Implementation of <see cref="IComparable{T}"/> for <see cref="DaytimeSpan"/> object.
	/// Allows comparison of this object with the other <see cref="DaytimeSpan"/> using starting
	/// and ending times of each <see cref="DaytimeSpan"/>.
	/// </summary>
	/// <param name="other">Other <see cref="DaytimeSpan"/> object to compare this one to.</param>
	/// <returns><c>0</c> if the object are equal, positive number if the other is smaller, negative if the other is larger.
	/// Null object will be simply treated as larger.</returns>
	public int CompareTo(DaytimeSpan other) {
		// A null other sorts after this instance.
		if (other == null) return -1;

		int comp = Begin.CompareTo(other.Begin);
		if (comp == 0) {
			comp = End.CompareTo(other.End);
		}

		return comp;
	}

	/// <summary>
	/// Creates a copy of this <see cref="DaytimeSpan"/>.
	/// </summary>
	public DaytimeSpan Copy() {
		// A shallow copy, so the weekDays array is shared with the original.
		return (DaytimeSpan)MemberwiseClone();
	}

	public override string ToString() {
		return String.Format("{0} - {1}", BeginTime, EndTime);
	}

	public string ToShortString() {
		// Rounds to the nearest hour, so 17:45 prints as 18.
		return String.Format("{0} - {1}", BeginTime.Hours + Mathf.RoundToInt(BeginTime.Minutes / 60f), EndTime.Hours + Mathf.RoundToInt(EndTime.Minutes / 60f));
	}

	/// <summary>
	/// Converts this <see cref="DaytimeSpan"/> into valid file name by getting rid of any invalid characters.
	/// Mainly getting rid of the colons (':'), replacing them with underscores ('_').
	/// </summary>
	/// <returns>Returns valid file path version of this <see cref="DaytimeSpan"/>.</returns>
	public string ToValidFileName() {
		char[] invalidFilenameChars = Path.GetInvalidFileNameChars();
		string result = this.ToString();
		result = result.Replace(':', '_');
		foreach (var invalidFilenameChar in invalidFilenameChars) {
			result = result.Replace(invalidFilenameChar, '_');
		}

		return result;
	}
}
