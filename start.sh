#!/usr/bin/env bash
# Builds everything, starts the stand-ins of the loyalty service and the POS integration API,
# points the plugin at them through the registry, and runs the terminal's part in the foreground.
# Cashier actions are typed on standard input; channel commands are written to the printed FIFO.
set -eu
cd "$(dirname "$0")"
command -v mono >/dev/null || { apt-get update && apt-get install -y mono-complete; }
dotnet build VeltaTra.sln -nologo -v q
run=$(mktemp -d)
export MONO_REGISTRY_PATH="$run/registry"
csharp -e 'var key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@"SOFTWARE\IikoPluginUpdater");
  key.SetValue("server", "http://127.0.0.1:5080/"); key.SetValue("token", "plugin-token"); key.Close();' >/dev/null
mkfifo "$run/channel"
mono stubs/Servers/bin/Debug/net48/Servers.exe 5080 5081 plugin-token <>"$run/channel" &
servers=$!
trap 'kill $servers 2>/dev/null' EXIT
sleep 1
echo "Channel commands: echo 'restart_web' > $run/channel"
mono stubs/Terminal/bin/Debug/net48/Terminal.exe "$run/terminal"
