# Environment the code needs under Mono; sourced by test.sh and start.sh.
root=$(cd "$(dirname "${BASH_SOURCE[0]}")/.." && pwd)
# The code builds paths with backslashes.
export MONO_IOMAP=all
# A Latin-1 locale makes Encoding.Default Windows-1252, as the file readers require.
export LOCPATH="$root/.locale"
[ -d "$LOCPATH/en_US.ISO-8859-1" ] || { mkdir -p "$LOCPATH"; localedef -i en_US -f ISO-8859-1 "$LOCPATH/en_US.ISO-8859-1" || true; }
export LANG=en_US.ISO-8859-1 LC_ALL=en_US.ISO-8859-1 2>/dev/null  # bash itself cannot load it; the programs it starts can
# ODBC drivers and the Default DSN (FreeTDS to the SQL Server stand-in).
export ODBCSYSINI="$root/odbc" ODBCINI="$root/odbc/odbc.ini"
