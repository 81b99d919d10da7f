/*
 * Shortens a display name to the first word's initial plus the second word cut at its first
 * hyphen, e.g. "abc def-ghi jkl" becomes "a def"; a one-word name comes back trimmed, a blank name
 * as empty and a null contact as null. Splitting is on single spaces, and empty pieces from
 * repeated spaces are skipped.
 */
using System;
using System.Collections.Generic;
using CALBEREL.SoldeTor.Mvc.Dto.Contacts;

namespace CALBEREL.SoldeTor.Contacts
{
	public static class ExtensionMethods
	{
		public static string DisplayNameShort(this Contact contact)
		{
			if (contact == null)
			{
				return null;
			}

			return DisplayNameShort(contact.DisplayName);
		}

		public static string DisplayNameShort(this string displayName)
		{
			if (!string.IsNullOrWhiteSpace(displayName))
			{
				var displayNameArray = displayName.Split(new[] { " " }, StringSplitOptions.None);

				if (displayNameArray.Length > 1)
				{
					var result = new List<string>();
					var wordCount = 0;

					foreach (var word in displayNameArray)
					{
						if (!string.IsNullOrEmpty(word))
						{
							if ((wordCount += 1).Equals(1))
							{
								result.Add(word.Substring(0, 1));
							}
							else
							{
								result.Add(word.Split(new[] { "-" }, StringSplitOptions.None)[0]);
							}
						}

						if (wordCount > 1)
						{
							break;
						}
					}

					return string.Join(" ", result).Trim();
				}
				else
				{
					return displayName.Trim();
				}
			}

			return string.Empty;
		}
	}
}
