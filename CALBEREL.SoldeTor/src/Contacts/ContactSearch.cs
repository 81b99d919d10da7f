/*
 * Parses a free-text contact query once, in the constructor, into plain terms, negated terms and
 * phone-number terms, then tests contacts against them. Query and contact text go through the same
 * normalization: accents and control characters are dropped, letters are lowercased, and runs of
 * spaces collapse to one. A contact matches when each plain term starts a name, city, company or
 * department field or a word of one, and no negated term does. Each number term must also be found
 * in a digit-only phone number or a text field. An empty query matches every contact.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SoldeTor.Utility.Server.Models;

namespace CALBEREL.SoldeTor.Contacts
{
	internal class ContactSearch : IContactSearch
	{
		private const string NEGATION = "-";
		private const char SEPARATOR = ' ';
		/// <summary>
		/// Number terms at least this long match anywhere inside a number or field; shorter ones
		/// must end a phone number or start a field.
		/// </summary>
		private const int LONGNUMBERTERM = 4;
		private static readonly char[] SEARCHTERM_SEPARATORS = { SEPARATOR };
		/// <summary>
		/// Contact fields split on hyphens as well as spaces, but the query splits on spaces only,
		/// so a query word can match either half of a hyphenated field.
		/// </summary>
		private static readonly char[] FIELD_SEPARATORS = { SEPARATOR, '-' };
		private readonly ICollection<string> m_SearchTerms = new List<string>();
		private readonly ICollection<string> m_NegativeTerms = new List<string>();
		private readonly ICollection<string> m_SearchNumbers = new List<string>();

		#region ctor

		public ContactSearch(string search)
		{
			foreach (var term in NormalizeAndSplitSearchString(search))
			{
				// Numbers are tried first, so "-12" is not a number because the dash is not a
				// digit, and it becomes the negated term "12"; a token like "0" or "+" strips to
				// empty, counts as a number and is dropped without becoming a plain term.
				if (TryParseSearchNumber(term, out var output))
				{
					if (output!.Length > 0)
					{
						m_SearchNumbers.Add(output);
					}
				}
				else if (TryParseNegativeTerm(term, out output))
				{
					if (output!.Length > 0)
					{
						m_NegativeTerms.Add(output);
					}
				}
				else if (TryParseSearchTerm(term, out output) && output!.Length > 0)
				{
					m_SearchTerms.Add(output);
				}
			}
		}

		#endregion

		#region Implementation of IContactSearch

		/// <inheritdoc/>
		public IEnumerable<ContactLite> Filter(IEnumerable<ContactLite> input)
		{
			// Null input yields an empty sequence and null contacts are skipped; the result is
			// lazy, so Match runs only while it is enumerated.
			return input?.Where(c => c != null && Match(c)) ?? Enumerable.Empty<ContactLite>();
		}

		/// <inheritdoc/>
		public bool Match(ContactLite contact)
		{
			if (contact == null)
			{
				throw new ArgumentNullException(nameof(contact));
			}

			// With no criteria every contact matches, and its fields are never built.
			if (m_SearchTerms.Any() || m_NegativeTerms.Any() || m_SearchNumbers.Any())
			{
				var fields = EnumerateFindableStrings(contact).ToList();

				foreach (var term in m_SearchTerms)
				{
					if (!fields.Any(str => str.StartsWith(term)))
					{
						return false;
					}
				}

				foreach (var term in m_NegativeTerms)
				{
					if (fields.Any(str => str.StartsWith(term)))
					{
						return false;
					}
				}

				if (m_SearchNumbers.Any())
				{
					var numbers = EnumerateFindableNumbers(contact).ToList();

					foreach (var term in m_SearchNumbers)
					{
						// Example: query "01234" strips to "1234" (length 4) and matches the
						// stored number "561234789" by containment; query "034" strips to "34",
						// which must end a number such as "1234" or start a field.
						if (term.Length >= LONGNUMBERTERM)
						{
							if (numbers.Any(number => number.Contains(term)) || fields.Any(field => field.Contains(term)))
							{
								continue;
							}

							return false;
						}

						if (!numbers.Any(number => number.EndsWith(term)) && !fields.Any(field => field.StartsWith(term)))
						{
							return false;
						}
					}
				}
			}

			return true;
		}

		#endregion

		#region Private methods

		/// <summary>
		/// Normalization collapses repeated spaces and Split drops empty entries, so leading,
		/// trailing or doubled spaces leave no empty tokens.
		/// </summary>
		private static IEnumerable<string> NormalizeAndSplitSearchString(string s)
		{
			if (string.IsNullOrEmpty(s))
			{
				return Enumerable.Empty<string>();
			}

			s = NormalizeString(s);

			return s.Split(SEARCHTERM_SEPARATORS, StringSplitOptions.RemoveEmptyEntries);
		}

		private static string NormalizeString(string str)
		{
			if (str == null)
			{
				return null;
			}

			var result = new System.Text.StringBuilder(str.Length);
			// FormD splits an accented letter into its base letter and a combining mark, and the
			// mark is dropped below, so "É" ends as "e".
			str = str.Normalize(System.Text.NormalizationForm.FormD);

			var lastCharWasSeparator = true;

			foreach (var c in str)
			{
				switch (char.GetUnicodeCategory(c))
				{
					case System.Globalization.UnicodeCategory.ModifierLetter:
					case System.Globalization.UnicodeCategory.NonSpacingMark:
					case System.Globalization.UnicodeCategory.SpacingCombiningMark:
					case System.Globalization.UnicodeCategory.EnclosingMark:
					case System.Globalization.UnicodeCategory.LineSeparator:
					case System.Globalization.UnicodeCategory.ParagraphSeparator:
					case System.Globalization.UnicodeCategory.Control:
					case System.Globalization.UnicodeCategory.Format:
					case System.Globalization.UnicodeCategory.Surrogate:
					case System.Globalization.UnicodeCategory.PrivateUse:
					case System.Globalization.UnicodeCategory.ModifierSymbol:
					case System.Globalization.UnicodeCategory.OtherNotAssigned:
						break;
					case System.Globalization.UnicodeCategory.LowercaseLetter:
					case System.Globalization.UnicodeCategory.DecimalDigitNumber:
					case System.Globalization.UnicodeCategory.LetterNumber:
					case System.Globalization.UnicodeCategory.OtherNumber:
					case System.Globalization.UnicodeCategory.ConnectorPunctuation:
					case System.Globalization.UnicodeCategory.DashPunctuation:
					case System.Globalization.UnicodeCategory.OpenPunctuation:
					case System.Globalization.UnicodeCategory.ClosePunctuation:
					case System.Globalization.UnicodeCategory.InitialQuotePunctuation:
					case System.Globalization.UnicodeCategory.FinalQuotePunctuation:
					case System.Globalization.UnicodeCategory.OtherPunctuation:
					case System.Globalization.UnicodeCategory.MathSymbol:
					case System.Globalization.UnicodeCategory.CurrencySymbol:
					case System.Globalization.UnicodeCategory.OtherSymbol:
						result.Append(c);
						lastCharWasSeparator = false;
						break;
					case System.Globalization.UnicodeCategory.SpaceSeparator:
						{
							if (!lastCharWasSeparator)
							{
								result.Append(SEPARATOR);
								lastCharWasSeparator = true;
							}
						}
						break;
					// Uppercase, titlecase and other letters land here and are lowercased; tabs
					// fall under Control and are dropped rather than turned into separators.
					default:
						result.Append(char.ToLowerInvariant(c));
						lastCharWasSeparator = false;
						break;
				}
			}

			return result.ToString();
		}

		/// <summary>
		/// Strips one prefix ("00", else "0", else "+") and reports whether the rest is all digits;
		/// an empty rest counts as digits because All is true on an empty sequence.
		/// </summary>
		private static bool TryParseSearchNumber(string input, out string output)
		{
			if (string.IsNullOrEmpty(input))
			{
				output = null;
				return false;
			}

			if (input!.StartsWith("00"))
			{
				output = input.Substring(2);
			}
			else if (input.StartsWith("0"))
			{
				output = input.Substring(1);
			}
			else if (input.StartsWith("+"))
			{
				output = input.Substring(1);
			}
			else
			{
				output = input;
			}

			return output!.All(char.IsDigit);
		}

		private static bool TryParseNegativeTerm(string input, out string output)
		{
			if (input?.StartsWith(NEGATION) == true)
			{
				output = input.Substring(1);
				return true;
			}

			output = null;
			return false;
		}

		private static bool TryParseSearchTerm(string input, out string output)
		{
			if (string.IsNullOrEmpty(input))
			{
				output = null;
				return false;
			}

			output = input;
			return true;
		}

		/// <summary>
		/// Yields each non-blank field normalized, then its parts when it splits into more than
		/// one, e.g. "abc-def ghi" gives "abc-def ghi", "abc", "def" and "ghi".
		/// </summary>
		private static IEnumerable<string> EnumerateFindableStrings(ContactLite contact)
		{
			if (contact != null)
			{
				foreach (var field in EnumerateFindableTextFields(contact))
				{
					if (!string.IsNullOrWhiteSpace(field))
					{
						var normalized = NormalizeString(field);
						yield return normalized;

						var split = normalized.Split(FIELD_SEPARATORS, StringSplitOptions.RemoveEmptyEntries);
						if (split.Length > 1)
						{
							foreach (var spl in split)
							{
								yield return spl;
							}
						}
					}
				}
			}
		}

		private static IEnumerable<string> EnumerateFindableTextFields(ContactLite contact)
		{
			if (contact != null)
			{
				yield return contact.DisplayName;
				yield return contact.FirstName;
				yield return contact.LastName;
				yield return contact.City;
				yield return contact.Company;
				yield return contact.Department;
			}
		}

		private static IEnumerable<string> EnumerateFindableNumbers(ContactLite contact)
		{
			if (!string.IsNullOrEmpty(contact?.CompanyNumber))
			{
				yield return StripPhoneNumber(contact.CompanyNumber);
			}

			if (!string.IsNullOrEmpty(contact?.MobileNumber))
			{
				yield return StripPhoneNumber(contact.MobileNumber);
			}

			if (!string.IsNullOrEmpty(contact?.PrivateNumber))
			{
				yield return StripPhoneNumber(contact.PrivateNumber);
			}

			if (!string.IsNullOrEmpty(contact?.OtherNumber))
			{
				yield return StripPhoneNumber(contact.OtherNumber);
			}

			if (!string.IsNullOrEmpty(contact?.OtherNumber2))
			{
				yield return StripPhoneNumber(contact.OtherNumber2);
			}
		}

		/// <summary>
		/// Keeps only digit characters, so spaces, brackets and a leading plus vanish; a blank
		/// input gives an empty string.
		/// </summary>
		private static string StripPhoneNumber(string number)
		{
			if (string.IsNullOrWhiteSpace(number))
			{
				return string.Empty;
			}

			var result = new System.Text.StringBuilder(number.Length);

			foreach (var c in number)
			{
				if (char.IsDigit(c))
				{
					result.Append(c);
				}
			}

			return result.ToString();
		}
		#endregion
	}
}
