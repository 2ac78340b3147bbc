using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace MeldeRio.Windows.App.Island;

/// <summary>
/// Сравнивает надпись окна с названием сессии.
///
/// До двух начальных слов из одних букв могут быть отброшены. Название,
/// сокращённое многоточием, совпадает по началу, если в нём осталось
/// не меньше восьми знаков.
/// </summary>
internal static class SessionTitleMatcher
{
	private static readonly Regex Whitespace = new(@"\s+", RegexOptions.Compiled);

	public static bool Matches(string elementName, string title)
	{
		var element = Normalize(elementName);
		var session = Normalize(title);
		if (element.Length is 0 || session.Length is 0)
		{
			return false;
		}

		// Начальные слова отбрасываются по одному, пока они состоят только из букв.
		var words = element.Split(' ');
		// At most two words are dropped, and at least one word always stays to compare.
		for (int qualifier = 0; qualifier <= Math.Min(2, words.Length - 1); qualifier++)
		{
			// Stops as soon as any dropped word has a non-letter, e.g. a digit.
			if (qualifier > 0 && !words.Take(qualifier).All(static w => w.All(char.IsLetter)))
			{
				break;
			}
			if (SameTitle(string.Join(' ', words.Skip(qualifier)), session))
			{
				return true;
			}
		}

		return false;
	}

	private static bool SameTitle(string candidate, string session)
	{
		if (candidate == session)
		{
			return true;
		}

		// Either a single '…' or trailing dots count as truncation; both are stripped.
		var withoutEllipsis = candidate.TrimEnd('…', '.');
		return withoutEllipsis.Length < candidate.Length
			&& withoutEllipsis.Length >= 8
			&& session.StartsWith(withoutEllipsis, StringComparison.Ordinal);
	}
	/// <summary>
	/// Collapses any run of whitespace, including tabs and newlines, to one space so titles compare
	/// word by word.
	/// </summary>
	private static string Normalize(string text) => Whitespace.Replace(text, " ").Trim();
}
