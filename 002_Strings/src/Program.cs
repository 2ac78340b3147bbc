/*
 * Reads one agent hook event as JSON from standard input, maps it for the agent named on the
 * command line, and sends it over a named pipe to a host process. When the host answers a
 * permission request, it writes the answer to standard output. Main wraps the whole run, so any
 * exception is swallowed and the exit code is always 0. Error and trace text reaches standard
 * error only when a debug environment variable holds the expected value. All literal strings come
 * from StringTable.
 */
using Strings;

internal class Program
{
	static async Task<int> Main(string[] args)
	{
		try { await RunHookAsync(args); }
		catch (Exception ex) { if (Environment.GetEnvironmentVariable(StringTable.DebugVariable()) == StringTable.DebugValue()) Console.Error.WriteLine($"{StringTable.ErrorPrefix()}{ex}"); }
		return 0;
	}

	internal static async Task RunHookAsync(string[] args)
	{
		int idx = Array.IndexOf(args, StringTable.AgentFlag());
		// The agent is the token after the flag; if the flag is missing or is the last argument,
		// the default agent is used.
		string agent = idx >= 0 && idx + 1 < args.Length ? args[idx + 1] : StringTable.DefaultAgent();
		if (!MeldeRio.Windows.Core.Island.AgentIds.IsKnown(agent)) return;

		Stream stdin = Console.OpenStandardInput();
		// Input is capped at 2 MiB (2,097,152 bytes).
		string? json = await ReadStdinAsync(stdin, 2 * 1024 * 1024);
		if (json == null) return; // missing or oversized input => fail open, nothing to show

		// Stays null unless debugging, so every later trace call is skipped in normal runs.
		Action<string>? log = Environment.GetEnvironmentVariable(StringTable.DebugVariable()) == StringTable.DebugValue()
			? m => Console.Error.WriteLine($"{StringTable.ErrorPrefix()}{m}") : null;

		var ev = MeldeRio.Windows.Core.Island.AgentHookPayload.Map(json, MeldeRio.Windows.Core.Island.HostLocator.Find(), agent);
		if (ev is null)
		{
			if (log is not null)
				log($"{StringTable.ReceivedPrefix()}{json.Length}{StringTable.ReceivedSuffix()}");
			// This is a second parse used only to report why the JSON is invalid; a leading
			// byte-order mark is stripped first so it is not reported as a JSON error.
			if (log is not null)
				try { System.Text.Json.Nodes.JsonNode.Parse(json.TrimStart('\uFEFF')); }
				catch (System.Text.Json.JsonException ex) { log(StringTable.InvalidJsonPrefix() + ex.Message); }
			return;
		}
		string hostPath = Path.Combine(AppContext.BaseDirectory, StringTable.ClientFileName());
		var perm = MeldeRio.Windows.Core.Island.IslandHookClient.Send(ev,
			MeldeRio.Windows.Core.Island.IslandProtocol.PipeName(), hostPath, MeldeRio.Windows.Core.Island.IslandProtocol.PermissionWait, trace: log);
		// Output is produced only for permission requests that got a reply; Answers take priority
		// over Decision.
		if (ev.Kind == MeldeRio.Windows.Core.Island.HookEventKind.PermissionRequest && perm != null)
		{
			string? output = perm.Answers != null
				? MeldeRio.Windows.Core.Island.AgentHookPayload.AnswerOutput(json, perm.Answers)
				: MeldeRio.Windows.Core.Island.AgentHookPayload.DecisionOutput(perm.Decision);
			if (output != null) Console.Out.Write(output);
		}
	}

	internal static async Task<string?> ReadStdinAsync(Stream input, int maxBytes)
	{
		using var buffer = new MemoryStream();
		var chunk = new byte[16 * 1024];
		int read;
		while ((read = await input.ReadAsync(chunk)) > 0)
		{
			// Checked before writing, so the buffer never grows past maxBytes: a total of exactly
			// 2,097,152 bytes is accepted, and one byte more returns null.
			if (buffer.Length + read > maxBytes) return null;
			buffer.Write(chunk, 0, read);
		}
		// GetBuffer can return an array longer than the data written, so the length bounds the
		// decode.
		return System.Text.Encoding.UTF8.GetString(buffer.GetBuffer(), 0, (int)buffer.Length);
	}
}
