using System;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace MeldeRio.Windows.App.Island;

/// <summary>The session's own title, unscanned.
///
/// Claude Code writes the real conversation title into its session JSONL the
/// moment it is minted, and Codex writes it into session_index.jsonl. Both are
/// per machine, so this is not the full Feed story (PRD 31.4): the phone cannot
/// run a git log or read a ~/.codex path. What it does guarantee is that the
/// card shows the title the user recognises instead of the permissionLabel
/// scrape, which on a narrow notch stub is where those phantom sections came
/// from.
///
/// Best effort by contract: no directory, a locked transcript, a half-written
/// line, or no match at all all return null, and the caller keeps the scrape.
/// This must never take the sticker scan down with it.</summary>
internal static class SessionTitles
{
	public static string Claude(string sessionId, string configDir = null)
	{
		// Walk every project and take the first file that names this session and
		// carries an aiTitle. aiTitle lands after the first prompt, so the
		// Island's real positive is simply a still-missing title, which the
		// next scan retries; the create-session app-server path (PRD 31.4.4) is
		// what closes the early window.
		// The transcripts live beside the settings the hook installer writes: CLAUDE_CONFIG_DIR, or
		// .claude under the user profile when it is unset or blank.
		var config = configDir ?? Environment.GetEnvironmentVariable("CLAUDE_CONFIG_DIR");
		if (string.IsNullOrWhiteSpace(config))
		{
			config = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".claude");
		}

		var root = Path.Combine(config, "projects");

		try
		{
			if (!Directory.Exists(root))
			{
				return null;
			}

			// Newest files come first, so when several files carry the session the most recently
			// written one is the first to be checked.
			foreach (var file in new DirectoryInfo(root).EnumerateFiles("*.jsonl", SearchOption.AllDirectories)
				.OrderByDescending(f => f.LastWriteTimeUtc))
			{
				// A transcript is JSONL: one JSON value per line. Claude puts the title on
				// whichever line it fits, so the cheap positive is a substring of the exact
				// compact bytes before any parse, and the parse is the confirmation, not the
				// discovery. The last matching line wins, as the title can be rewritten.
				string title = null;
				foreach (var line in File.ReadLines(file.FullName, System.Text.Encoding.UTF8))
				{
					if (!line.Contains(sessionId, StringComparison.Ordinal) || !line.Contains("aiTitle", StringComparison.Ordinal))
					{
						continue;
					}

					using var document = JsonDocument.Parse(line);
					var entry = document.RootElement;
					if (entry.TryGetProperty("sessionId", out var id) && id.GetString() == sessionId
						&& entry.TryGetProperty("aiTitle", out var found)
						&& found.ValueKind == JsonValueKind.String)
					{
						title = found.GetString();
					}
				}

				if (title is not null)
				{
					return title;
				}
			}
		}
		catch (Exception exception) when (exception is IOException or UnauthorizedAccessException or JsonException)
		{
			// Leave the scrape in place.
		}

		return null;
	}

	public static string Codex(string sessionId, string codexHome = null)
	{
		// Codex keeps its own id apart from Claude's (019e39d1 under c1d28268),
		// so the bundle id cannot be the key here. The index is append-only and
		// small, so take the last line that names both, which is the most
		// recent title rather than the one from when the session was minted.
		var home = codexHome ?? Environment.GetEnvironmentVariable("CODEX_HOME");
		// An unset or blank CODEX_HOME falls back to .codex under the user profile, so an explicit
		// empty setting never points at the working directory.
		if (string.IsNullOrWhiteSpace(home))
		{
			home = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".codex");
		}

		try
		{
			var index = Path.Combine(home, "session_index.jsonl");
			if (!File.Exists(index))
			{
				return null;
			}

			string title = null;
			foreach (var line in File.ReadLines(index, System.Text.Encoding.UTF8))
			{
				// Only lines that contain the id are parsed, so a malformed line that names
				// another session is never read as JSON.
				if (!line.Contains(sessionId, StringComparison.Ordinal))
				{
					continue;
				}

				using var document = JsonDocument.Parse(line);
				if (document.RootElement.TryGetProperty("id", out var id) && id.GetString() == sessionId
					&& document.RootElement.TryGetProperty("thread_name", out var name)
					&& name.ValueKind == JsonValueKind.String)
				{
					// No break here: a later matching line overwrites an earlier one, so the last
					// matching line in the file wins.
					title = name.GetString();
				}
			}

			return title;
		}
		catch (Exception exception) when (exception is IOException or UnauthorizedAccessException or JsonException)
		{
			// One malformed matching line discards any title already found on earlier lines.
			return null;
		}
	}
}
