#!/usr/bin/env bash
# Builds the stand-in, the four libraries, the example and the tests into out/.
#   ./build.sh        build everything
#   ./build.sh test   build, then run the tests under mono on Xvfb
#   ./build.sh run    build, then start the example (on Xvfb when there is no display)
#   ./build.sh run-tools JOB ARGS...   build, then run one job of the shell components' example
set -euo pipefail
cd "$(dirname "$0")"
mkdir -p out
gcc -shared -fPIC -O1 -Wall -o out/libwin32stub.so stubs/win32/*.c -ldl -lpthread
# Mono's own core library creates [ComImport] classes through ole32 outside any dllmap: it finds
# the stand-in under that name on the library path.
ln -sf libwin32stub.so out/libole32.so
# The stand-in's managed part: what it draws or takes as input through Mono's own windows.
mcs -nologo -target:library -r:System.Windows.Forms.dll -r:System.Drawing.dll -out:out/Win32Standin.dll stubs/win32/managed/*.cs
dotnet build Shell.slnx -nologo -v:q -clp:NoSummary
for a in FolderView FileView ShComboBox ShellObjects Explorer ShellTools Tests; do
  for f in out/$a.dll out/$a.exe; do [ -f "$f" ] && cp stubs/win32/dllmap.config "$f.config"; done
done
# Mono draws with visual styles (which the controls' themed paths need) only with its GTK+ engine.
export MONO_IOMAP=all MONO_VISUAL_STYLES=gtkplus LD_LIBRARY_PATH="$PWD/out${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}"
if [ "${1:-}" = test ]; then
  runner=$(ls -d ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48)/xunit.console.exe
  xvfb-run -a mono "$runner" out/Tests.dll -noshadow -parallel none
fi
if [ "${1:-}" = run ]; then
  if [ -n "${DISPLAY:-}" ]; then exec mono out/Explorer.exe; fi
  exec xvfb-run -a mono out/Explorer.exe
fi
if [ "${1:-}" = run-tools ]; then
  shift
  if [ -n "${DISPLAY:-}" ]; then exec mono out/ShellTools.exe "$@"; fi
  exec xvfb-run -a mono out/ShellTools.exe "$@"
fi
