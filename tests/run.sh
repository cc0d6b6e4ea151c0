#!/usr/bin/env bash
# Builds, then runs each job of the program under Mono as a user would, in a fresh data folder.
[ -n "${DISPLAY:-}" ] || exec xvfb-run -a "$0" "$@"
cd "$(dirname "$0")/.." || exit 1
tmp=$(mktemp -d)
dotnet build src/UnforgeLauncherStub.csproj > "$tmp/build.log" || { cat "$tmp/build.log"; exit 1; }
exe=src/bin/Debug/net48/UnforgeLauncherStub.exe
rt=$tmp/Unforge/launcher-runtime/3.0.2
out="$rt/Unforge Launcher/launched-args.txt"
pass=0 fail=0
check() { if "${@:2}" > /dev/null; then pass=$((pass + 1)); else fail=$((fail + 1)); echo "FAIL: $1"; fi; }

# launch ARGS...: starts the program, then waits for the launcher, which runs after it has exited
launch() {
  rm -f "$out"
  XDG_DATA_HOME=$tmp timeout 60 mono "$exe" "$@"
  check "exit 0 with: $*" [ $? = 0 ]
  printf '%s\n' "$@" > "$tmp/want"
  for _ in $(seq 50); do cmp -s "$tmp/want" "$out" && break; sleep 0.2; done
  check "launcher got, in its folder: $*" cmp -s "$tmp/want" "$out"
  check ".ready holds 3.0.2" grep -q 3.0.2 "$rt/.ready"
}

launch 'say "hi"' plain 'two words'
touch "$rt/kept"
launch again
check "a later start unpacks nothing again" [ -e "$rt/kept" ]
rm "$rt/.ready"
launch after-interrupt
check "a folder without .ready is cleared" [ ! -e "$rt/kept" ]
touch "$rt/kept"
rm "$rt/Unforge Launcher/Unforge Launcher.exe"
launch exe-gone
check "a folder without the exe is cleared" [ ! -e "$rt/kept" ]

# A plain file as the data folder: creating the runtime folder fails.
XDG_DATA_HOME=$tmp/want timeout 60 mono "$exe" & pid=$!
check "error box shown" timeout 30 xdotool search --sync --name 'Unforge Launcher'
xdotool key Return
wait $pid
check "a failure exits 1" [ $? = 1 ]

rm -rf "$tmp"
echo "$pass passed, $fail failed"
[ $fail = 0 ]
