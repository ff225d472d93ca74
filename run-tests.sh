#!/usr/bin/env bash
# Installs what is missing (the test of the web service also needs fastcgi-mono-server4 and nginx), starts MariaDB with the test database and user, builds everything and runs all tests.
# Ends with the plain line "N passed, N failed".
set -u
cd "$(dirname "$0")"

need=""
command -v mono >/dev/null 2>&1 || need="$need mono-complete"
command -v mariadb >/dev/null 2>&1 || need="$need mariadb-server mariadb-client"
command -v xvfb-run >/dev/null 2>&1 || need="$need xvfb"
command -v xauth >/dev/null 2>&1 || need="$need xauth"
command -v fastcgi-mono-server4 >/dev/null 2>&1 || need="$need mono-fastcgi-server4"
command -v nginx >/dev/null 2>&1 || need="$need nginx-light"
if [ -n "$need" ]; then
    apt-get update >/dev/null
    DEBIAN_FRONTEND=noninteractive apt-get install -y --no-install-recommends $need >/dev/null || exit 1
fi

service mariadb start >/dev/null 2>&1 || true
for i in $(seq 1 120); do mariadb-admin ping >/dev/null 2>&1 && break; sleep 0.5; done
mariadb -e "CREATE DATABASE IF NOT EXISTS as6test CHARACTER SET utf8mb4;
CREATE USER IF NOT EXISTS 'as6'@'localhost' IDENTIFIED BY 'as6pw';
CREATE USER IF NOT EXISTS 'as6'@'127.0.0.1' IDENTIFIED BY 'as6pw';
GRANT ALL PRIVILEGES ON *.* TO 'as6'@'localhost', 'as6'@'127.0.0.1'; FLUSH PRIVILEGES;" || exit 1

dotnet build AS6.sln -c Release || exit 1

log=$(mktemp)
xvfb-run -a dotnet test AS6.sln -c Release --no-build 2>&1 | tee "$log"
rc=${PIPESTATUS[0]}
grep -E '^(Passed|Failed)!' "$log" | awk -F'[:,]' '{for(i=1;i<=NF;i++){g=$i;gsub(/ /,"",g);if(g~/Failed$/)f+=$(i+1);if(g~/Passed$/)p+=$(i+1)}} END{printf "%d passed, %d failed\n",p,f}'
exit $rc
