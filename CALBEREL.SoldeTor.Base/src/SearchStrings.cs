/*
 * Parses a user's search text into positive and negative terms and tests candidate strings against
 * them. The constructor removes asterisks, splits on spaces and puts tokens that start with "-"
 * into the negative list. Check rejects a candidate if any value matches any negative term.
 * Otherwise it needs every positive term (All) or at least one (Any) to match some value. Matching
 * ignores case under the current culture and tests either the start of the whole value or a
 * substring. The static methodCheck does each comparison pass and records the indexes of matched
 * terms in one list per instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace CALBEREL.SoldeTor.Base
{
	/// <summary>
	/// Contains accepts a term found anywhere in the value; StartsWith accepts only a term the
	/// whole value begins with.
	/// </summary>
	public enum SearchStringMatchTypes
	{
		Contains,
		StartsWith
	}

	/// <summary>
	/// All needs every positive term to match at least one value; Any is satisfied by a single
	/// match.
	/// </summary>
	public enum SearchStringPositivesQueryTypes
	{
		All,
		Any
	}

	public class SearchString
	{
		/// <summary>
		/// Pairs one value with the search terms, with all of them passed through the same optional
		/// format so both sides are compared in one form. With no format it keeps the original term
		/// lists as they are.
		/// </summary>
		private class SearchStringFormatted
		{
			public List<string> SearchNegatives { get; private set; }
			public List<string> SearchPositives { get; private set; }
			public	string Value { get; private set; }

			public SearchStringFormatted(string value, Func<string, string> format, List<string> searchNegatives, List<string> searchPositives)
			{
				if (format == null)
				{
					Value = value;
					SearchNegatives = searchNegatives;
					SearchPositives = searchPositives;

					return;
				}

				Value = format(value);
				SearchNegatives = searchNegatives.Select(s => format(s)).ToList();
				SearchPositives = searchPositives.Select(s => format(s)).ToList();
			}
		}

		/// <summary>
		/// methodCheck clears and refills this one list on each call, so a returned list holds only
		/// until the next call. Check must not run at the same time on one instance from more than
		/// one thread.
		/// </summary>
		private readonly List<int> searchMatchIndexes = new List<int>();
		private readonly SearchStringMatchTypes searchMatchType = SearchStringMatchTypes.StartsWith;
		private readonly List<string> searchNegatives = null;
		private readonly List<string> searchPositives = null;
		private readonly SearchStringPositivesQueryTypes searchPositivesQueryType = SearchStringPositivesQueryTypes.All;
		/// <summary>
		/// Walks seeks in order through Any, adds the index of each term that matches value, and
		/// returns the list; a null value gives an empty list. Contains goes past a hit only when
		/// queryType is All. StartsWith stops at the first hit whatever queryType is, so it reports
		/// at most one term per value.
		/// </summary>
		private static readonly Func<string, IEnumerable<string>, SearchStringMatchTypes, SearchStringPositivesQueryTypes, List<int>, List<int>> methodCheck =
			(value, seeks, matchType, queryType, matchIndexes) =>
			{
				matchIndexes.Clear();
				var idx = -1;

				if (value != null)
				{
					seeks.Any(s =>
					{
						idx++;

						switch (matchType)
						{
							case SearchStringMatchTypes.Contains:
								if (value.IndexOf(s, StringComparison.CurrentCultureIgnoreCase) > -1)
								{
									matchIndexes.Add(idx);

									return queryType == SearchStringPositivesQueryTypes.Any;
								}
								break;

							case SearchStringMatchTypes.StartsWith:
								if (value.StartsWith(s, StringComparison.CurrentCultureIgnoreCase))
								{
									matchIndexes.Add(idx);

									return true;
								}
								break;
						}

						return false;
					});
				}

				return matchIndexes;
			};
		/// <summary>
		/// Matches runs of spaces only, so tabs and other whitespace stay inside a term.
		/// </summary>
		private static readonly Regex regexSplit = new Regex("[ ]+");

		/// <summary>
		/// Both term collections are null when the search text was blank.
		/// </summary>
		public IReadOnlyCollection<string> PositiveTerms => searchPositives;
		public IReadOnlyCollection<string> NegativeTerms => searchNegatives;
		public SearchStringMatchTypes MatchType => searchMatchType;
		public SearchStringPositivesQueryTypes PositivesQueryType => searchPositivesQueryType;

		/// <summary>
		/// For example, " foo -bar - baz*" splits into "", "foo", "-bar", "-" and "baz", which
		/// gives the positives foo and baz and the negative bar.
		/// </summary>
		public SearchString(string search, SearchStringMatchTypes searchMatchType = SearchStringMatchTypes.StartsWith, SearchStringPositivesQueryTypes searchPositivesQueryType = SearchStringPositivesQueryTypes.All)
			: this()
		{
			// A blank search ignores the match and query arguments, keeps the defaults StartsWith
			// and All, and leaves both lists null.
			if (!String.IsNullOrWhiteSpace(search))
			{
				searchNegatives = new List<string>();
				searchPositives = new List<string>();

				this.searchMatchType = searchMatchType;
				this.searchPositivesQueryType = searchPositivesQueryType;

				var strings = regexSplit.Split(search.Replace("*", String.Empty));
				foreach (var s in strings)
				{
					// Only the first dash is removed, so "--x" excludes "-x" and a lone "-" is
					// dropped.
					if (s.StartsWith("-"))
					{
						if (s.Length > 1)
						{
							searchNegatives.Add(s.Substring(1));
						}
					}
					else if (s.Length > 0)
					{
						searchPositives.Add(s);
					}
				}
			}
		}
		/// <summary>
		/// Reached only through : this(), and leaves every field at its initializer.
		/// </summary>
		private SearchString()
		{
		}

		public bool Check(string[] values, Func<string, string>[] formats = null)
		{
			// The lists are null only after a blank search, and then every candidate passes.
			if (searchNegatives == null)
			{
				return true;
			}

			// With nothing to search in, only a search made up solely of negatives passes. For
			// example, "-x" against [null, " "] gives true, while "x" gives false.
			if ((values == null) || !values.Any(v => !String.IsNullOrWhiteSpace(v)))
			{
				return searchPositives.Count.Equals(0);
			}

			var numberOfNegatives = searchNegatives.Count;
			var numberOfPositives = searchPositives.Count;

			// When formats is given, formats[i] is applied to values[i] and to that value's copy
			// of the terms. A null entry leaves that value unformatted.
			var formattedValues = values.Select((s, i) => new SearchStringFormatted(s, formats?[i], searchNegatives, searchPositives)).ToList();

			if (searchPositivesQueryType == SearchStringPositivesQueryTypes.All)
			{
				// If any value hits any negative term, the candidate is rejected before the
				// positive terms are checked.
				if (numberOfNegatives.Equals(0) || !formattedValues.Any(v => methodCheck(v.Value, v.SearchNegatives, searchMatchType, SearchStringPositivesQueryTypes.Any, searchMatchIndexes).Count > 0))
				{
					if (numberOfPositives.Equals(0))
					{
						return true;
					}

					// Counts distinct matched term indexes across all values; SelectMany reads
					// each returned list before the next call refills it. With StartsWith, the
					// terms "jo" and "sm" against the values "John" and "Smith" give indexes 0 and
					// 1, a count of 2, so true. Against the single value "John Smith" only index 0
					// is found, so false.
					return formattedValues.SelectMany(v => methodCheck(v.Value, v.SearchPositives, searchMatchType, SearchStringPositivesQueryTypes.All, searchMatchIndexes)).Distinct().Count().Equals(numberOfPositives);
				}

				return false;
			}

			// Any mode passes when no value hits a negative term and there are either no positive
			// terms or one value matching one of them.
			return
				(numberOfNegatives.Equals(0) || !formattedValues.Any(v => methodCheck(v.Value, v.SearchNegatives, searchMatchType, SearchStringPositivesQueryTypes.Any, searchMatchIndexes).Count > 0)) &&
				(numberOfPositives.Equals(0) || formattedValues.Any(v => methodCheck(v.Value, v.SearchPositives, searchMatchType, SearchStringPositivesQueryTypes.Any, searchMatchIndexes).Count > 0));
		}
	}
}
