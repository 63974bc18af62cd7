#!/usr/bin/env bash
# Lays out FOLDER as the update server's SoftWare folder, from the build outputs: Launcher.exe, Core\ (7z.exe and
# Launcher.Install.exe), the application Demo (its package and one data file with its own package) and install
# entries of two groups. With a PORT, it then prints a link of each job and starts the server stand-in there.
#   bash stubs/server/demo.sh FOLDER [PORT [MINUTES]]
set -e
root=$(cd "$(dirname "$0")/../.." && pwd)
stub=$root/stubs/Stub/bin/Debug/net48/Stub.exe
dir=$(mkdir -p "$1" && cd "$1" && pwd)
mkdir -p "$dir/Core" "$dir/AppRuns" "$dir/Install"
cp "$root/src/bin/Debug/net48/Launcher.exe" "$dir/Launcher.exe"
cp "$stub" "$dir/Core/7z.exe"
cp "$stub" "$dir/Core/Launcher.Install.exe"

app=$(mktemp -d)
mkdir "$app/Data"
cp "$stub" "$app/Demo.exe"
echo "Demo data 1" > "$app/Data/Demo.txt"
rm -f "$dir/AppRuns/Demo.7z" "$dir/AppRuns/Demo.txt.7z"
(cd "$app" && 7z a -bd "$dir/AppRuns/Demo.7z" Demo.exe Data > /dev/null)
(cd "$app/Data" && 7z a -bd "$dir/AppRuns/Demo.txt.7z" Demo.txt > /dev/null)
cat > "$dir/AppRuns/Demo.ini" <<INI
[AppRuns]
Name:Demo
Title:演示程序
Path:Demo
File:Demo\\Demo.exe
Version:1.0.0.0
Package:AppRuns/Demo.7z
[Data]
Demo\\Data\\Demo.txt:$(md5sum < "$app/Data/Demo.txt" | cut -d' ' -f1):AppRuns/Demo.txt.7z
INI
rm -rf "$app"

cp "$dir/AppRuns/Demo.7z" "$dir/Install/Demo.7z"
cp "$dir/AppRuns/Demo.7z" "$dir/Install/Viewer.7z"
cat > "$dir/Install.ini" <<INI
[Install]
GroupName:Office
AppName:Demo
Title:演示程序
Deploy:Install/Demo.7z

[Install]
GroupName:Tools
AppName:Viewer
Title:查看器
Deploy:Install/Viewer.7z
INI

[ -n "$2" ] || exit 0
server=$root/stubs/server/bin/Debug/net48/Server.exe
host=http://127.0.0.1:$2
start="LD_PRELOAD=$root/stubs/Stub/bin/Debug/net48/libSetLocalTime.so MONO_IOMAP=all mono Launcher.exe"
echo "AppRuns: $start '$(mono "$server" link "$host" AppRuns Demo "-demo 1" "user|passport|module|proinst|nowact")'"
echo "Install: $start '$(mono "$server" link "$host" Install "" "" Office)'"
exec mono "$server" "$2" "$dir" "${3:-0}"
