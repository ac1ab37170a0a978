#!/usr/bin/env bash
# ./run.sh test     install what is missing from Debian's packages, build, start MariaDB and the example, run all tests
# ./run.sh example  build and start the example site (FastCGI on 127.0.0.1:$SAFEHOST_FCGI_PORT, 9105 by default)
set -euo pipefail
cd "$(dirname "$0")"
export MONO_IOMAP=all
export SAFEHOST_FCGI_PORT=${SAFEHOST_FCGI_PORT:-9105}

install_missing() {
    local missing=()
    for package in mono-complete mariadb-server mono-fastcgi-server4 libfcgi-bin; do
        dpkg-query -W -f '${Status}' "$package" 2>/dev/null | grep -q "ok installed" || missing+=("$package")
    done
    if [ ${#missing[@]} -gt 0 ]; then
        apt-get update -q
        DEBIAN_FRONTEND=noninteractive apt-get install -y -q --no-install-recommends "${missing[@]}"
    fi
}

build() {
    dotnet build tests -nologo -v q
    mkdir -p example/bin
    cp src/bin/Debug/net48/*.dll example/bin/
}

wait_for() {
    for _ in $(seq 60); do
        "$@" >/dev/null 2>&1 && return 0
        sleep 1
    done
    echo "gave up waiting for: $*" >&2
    return 1
}

# MariaDB on this machine, with the administrator account that the tests sign in with.
start_mariadb() {
    if ! mysqladmin ping >/dev/null 2>&1; then
        mkdir -p /run/mysqld
        chown mysql:mysql /run/mysqld
        [ -d /var/lib/mysql/mysql ] || mariadb-install-db --user=mysql >/dev/null
        setsid mysqld_safe --user=mysql >/dev/null 2>&1 </dev/null &
        wait_for mysqladmin ping
    fi
    mysql -e "CREATE USER IF NOT EXISTS 'safehost_admin'@'localhost' IDENTIFIED BY 'safehost-admin-pass';
              GRANT ALL PRIVILEGES ON *.* TO 'safehost_admin'@'localhost' WITH GRANT OPTION;"
}

start_example() {
    local port=/dev/tcp/127.0.0.1/$SAFEHOST_FCGI_PORT
    if pkill -f "fastcgi-mono-server4.exe.*127.0.0.1:$SAFEHOST_FCGI_PORT"; then
        wait_for bash -c "! echo >$port"
    fi
    setsid fastcgi-mono-server4 /applications=/:"$PWD/example/" /socket=tcp:127.0.0.1:"$SAFEHOST_FCGI_PORT" \
        >example/fastcgi.log 2>&1 </dev/null &
    wait_for bash -c "echo >$port"
}

case "${1:-}" in
    test)
        install_missing
        build
        start_mariadb
        start_example
        mono "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" \
            tests/bin/Debug/net48/SafeHost.DataBase.Tests.dll
        ;;
    example)
        install_missing
        build
        start_example
        echo "example: FastCGI on 127.0.0.1:$SAFEHOST_FCGI_PORT; request /admin/restore.aspx as the README shows"
        ;;
    *)
        echo "usage: $0 test|example" >&2
        exit 2
        ;;
esac
