# The island hook. Claude Code and Codex run this for each hook event with the arguments the
# App's hook installer wrote (the island marker; for Codex also the agent flag and name). It runs
# the hook program, which sits beside the App's exe one folder up, with the same arguments, hands
# it the event JSON from standard input and passes its answer (a permission decision, or nothing)
# on to standard output. Bytes are copied as they are, so the JSON's UTF-8 is not re-encoded.
# Standard error and the console are the agent's, as the hook program's own would be.

$hook = Join-Path (Split-Path -Parent $PSScriptRoot) 'MeldeRio.Windows.Hook.exe'

# Each argument quoted for the Windows command line: backslashes before a quote or the end
# are doubled, quotes escaped.
$line = ($args | ForEach-Object {
	'"' + (("$_" -replace '(\\*)"', '$1$1\"') -replace '(\\+)$', '$1$1') + '"'
}) -join ' '

$start = New-Object System.Diagnostics.ProcessStartInfo $hook, $line
$start.UseShellExecute = $false
$start.RedirectStandardInput = $true
$start.RedirectStandardOutput = $true

try { $process = [System.Diagnostics.Process]::Start($start) }
catch { exit 0 } # no hook program: the agent carries on as if no hook were set, as the program itself does on an error

# The hook program reads all of its input before it writes anything, so one copy after the
# other cannot stall.
$stdin = [Console]::OpenStandardInput()
$stdin.CopyTo($process.StandardInput.BaseStream)
$process.StandardInput.Close()

$stdout = [Console]::OpenStandardOutput()
$process.StandardOutput.BaseStream.CopyTo($stdout)
$stdout.Flush()

$process.WaitForExit()
exit $process.ExitCode
