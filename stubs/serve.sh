#!/usr/bin/env bash
# Starts the stand-ins for the maker's server (server.py) and updater (updata/), not the real ones.
# Builds what the server serves into its www folder: c%23/nya-aicoding/nya.exe and MD5.txt from the
# current build of src, help*.txt from src, and c%23/updata.exe from updata/; makes the stand-in CA
# and trusts it for Mono (cert-sync --user); then serves on 127.0.0.1.
#     stubs/serve.sh [port] [www folder]      then: http_proxy=http://127.0.0.1:PORT mono 猫娘.exe
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
port=${1:-8642}
www=${2:-$here/www}

dotnet build "$here/../src" -nologo -v q >&2
dotnet build "$here/updata" -nologo -v q >&2
build="$here/../src/bin/Debug/net48"
served="$www/c%23/nya-aicoding"
mkdir -p "$served"
cp "$build/猫娘.exe" "$served/nya.exe"
md5sum "$served/nya.exe" | cut -d' ' -f1 | tr -d '\n' > "$served/MD5.txt"
for help in "$here"/../src/help*.txt; do [ -e "$help" ] && cp "$help" "$served/"; done
cp "$here/updata/bin/Debug/net48/updata.exe" "$www/c%23/updata.exe"

python3 "$here/server.py" --ca-only
cert-sync --user "$here/ca/ca.crt" >&2
exec python3 "$here/server.py" --port "$port" --www "$www"
