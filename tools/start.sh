#!/usr/bin/env bash
# The start, after the build: one inspection pass over the sample receive folder.
# Lays out a fresh run folder (default /tmp/ifi-run; it is emptied first), starts the SQL Server
# stand-in on a free port with the schema and the sample rows, runs a copy of the example program
# (bin/, its config pointed at that port), prints the results and stops the stand-in.
#   usage: bash tools/start.sh [RUN_FOLDER]
set -eo pipefail
. "$(dirname "$0")/env.sh"
run=$(realpath -m "${1:-/tmp/ifi-run}")
sample="$root/example/sample"
exe="$root/example/bin/Debug/net48/Example.exe"
standin="$root/stubs/SqlServer/bin/Debug/net48/SqlServerStandIn.exe"
[ -f "$exe" ] || dotnet build "$root/example/Example.csproj" >/dev/null
[ -f "$standin" ] || dotnet build "$root/stubs/SqlServer/SqlServerStandIn.csproj" >/dev/null

rm -rf "$run"
# The folders the SETTINGS rows and the settings XML name.
for d in tool RECEIVE NONFWHC IMPORT/Log INSPECTED PERIODREJECTEDDIFF PERIODREJECTEDOLD RECEIVEFINAL MAILER \
    REJECTED TEMPLATE INACTIVE INCOMPLETE CLOSINGSTOCK OTHER BLANK MAILDATA VERIFIED WHOLEFILE BACKUP REPORTS; do
    mkdir -p "$run/$d"
done
sed "s|@RUN@|$run|g" "$sample/ABC_Settings.xml" > "$run/tool/ABC_Settings.xml"
# The first-time split reads <IFIToolEXEPath>/Settings.xml; monitoring writes to the
# Processes table of monitoring.db, which the example's SQLiteConnectionString names relative to RUN.
cp "$run/tool/ABC_Settings.xml" "$run/tool/Settings.xml"
python3 -c 'import sqlite3, sys; sqlite3.connect(sys.argv[1]).executescript(open(sys.argv[2]).read())' \
    "$run/monitoring.db" "$root/MonitoringProcess/Processes.sql"
sed "s|@RUN@|$run|g" "$sample/SampleData.sql" > "$run/SampleData.sql"
cp "$sample"/receive/* "$run/RECEIVE/"
port=$(python3 -c 'import socket; s = socket.socket(); s.bind(("127.0.0.1", 0)); print(s.getsockname()[1])')
cp -r "$(dirname "$exe")" "$run/bin"
sed -i "s/14330/$port/g" "$run/bin/Example.exe.config"

mono "$standin" --port $port --db "$run/ifi.db" --script "$root/FileInspectionLibrary/Database/Schema.sql" \
    --script "$run/SampleData.sql" > "$run/standin.log" 2>&1 &
pid=$!
trap 'kill $pid 2>/dev/null || true' EXIT
for i in $(seq 100); do
    grep -q "ready on" "$run/standin.log" && break
    kill -0 $pid 2>/dev/null || { cat "$run/standin.log"; exit 1; }
    sleep 0.2
done

(cd "$run" && mono bin/Example.exe "$run/RECEIVE")

echo "Run folder: $run"
(cd "$run" && find . -path ./bin -prune -o -type f ! -name '*.db' ! -name '*.sql' ! -name standin.log -print | sort)
echo "Inspection log: $(find "$run/tool" -name "InspectionLog_*.txt")"
echo "Application and consolidated logs: $run/bin/Log"
echo "Database (SQLite file of the stand-in): $run/ifi.db"
