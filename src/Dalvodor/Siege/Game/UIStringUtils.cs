using System;
using I2.Loc;

namespace Dalvodor.Siege.Game
{
	public static class UIStringUtils
	{
		private static readonly string[] longTerms = { "DaysCount", "HoursCount", "MinutesCount", "SecondsCount" };

		private static readonly string[] shortTerms = { "DaysShort", "HoursShort", "MinutesShort", "SecondsShort" };

		/// <summary>
		/// A countdown as its largest unit ("3 hours"), or its two largest units ("3h 12m") with
		/// abbreviated units. A span below zero reads as zero seconds.
		/// </summary>
		public static string TimeStringForSeconds(TimeSpan span, bool abbreviated = false, bool twoUnits = false)
		{
			if (span < TimeSpan.Zero)
			{
				span = TimeSpan.Zero;
			}
			int[] values = { (int)span.TotalDays, span.Hours, span.Minutes, span.Seconds };
			string[] terms = abbreviated ? shortTerms : longTerms;
			int first = 0;
			while (first < 3 && values[first] == 0)
			{
				first++;
			}
			string text = string.Format(ScriptLocalization.Get(terms[first]), values[first]);
			if (twoUnits && first < 3 && values[first + 1] > 0)
			{
				text += " " + string.Format(ScriptLocalization.Get(terms[first + 1]), values[first + 1]);
			}
			return text;
		}
	}
}
