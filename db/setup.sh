#!/usr/bin/env bash
# Starts the local MariaDB of the direct-to-database mode, creates the program's database and user
# (localhost only) and loads schema.sql and seed.sql into it. Safe to run again: the database is
# dropped and loaded anew each time. Needs Debian's mariadb-server, and root or sudo.
set -euo pipefail

# The settings, in one place. The program's connection string and the tests name the same ones
# (tests: GARVANOR_DB_CONNECTION, default below).
DB_NAME="${GARVANOR_DB_NAME:-garvanor}"
DB_USER="${GARVANOR_DB_USER:-garvanor}"
DB_PASSWORD="${GARVANOR_DB_PASSWORD:-garvanor}"
DB_SOCKET=/run/mysqld/mysqld.sock
# The DAOs' SQL names tables in upper and lower case and joins strings with ||.
SERVER_CNF=/etc/mysql/mariadb.conf.d/60-garvanor.cnf

cd "$(dirname "$0")"
SUDO=""; [ "$(id -u)" = 0 ] || SUDO="sudo"
ROOT_SQL="$SUDO mariadb --protocol=socket -S $DB_SOCKET -uroot"

if [ ! -f "$SERVER_CNF" ]; then
  printf '%s\n' '[mysqld]' 'lower_case_table_names = 1' \
    'sql_mode = PIPES_AS_CONCAT,STRICT_TRANS_TABLES,ERROR_FOR_DIVISION_BY_ZERO,NO_AUTO_CREATE_USER,NO_ENGINE_SUBSTITUTION' \
    | $SUDO tee "$SERVER_CNF" >/dev/null
fi

up() { $ROOT_SQL -e 'select 1' >/dev/null 2>&1; }
start() {
  # The init script where it works, else mysqld_safe in the background (no systemd under CI).
  $SUDO mkdir -p /run/mysqld
  $SUDO chown mysql:mysql /run/mysqld
  $SUDO service mariadb start >/dev/null 2>&1 || ($SUDO mysqld_safe >/dev/null 2>&1 &)
  for _ in $(seq 1 60); do up && return 0; sleep 1; done
  echo "db/setup.sh: MariaDB did not start" >&2; return 1
}

# A server that runs without the settings above (started before they were written) is restarted.
if up && [ "$($ROOT_SQL -N -e 'select @@lower_case_table_names')" != 1 ]; then
  $SUDO mariadb-admin --protocol=socket -S $DB_SOCKET -uroot shutdown
  for _ in $(seq 1 30); do up || break; sleep 1; done
fi
up || start

$ROOT_SQL <<SQL
DROP DATABASE IF EXISTS \`$DB_NAME\`;
CREATE DATABASE \`$DB_NAME\` CHARACTER SET utf8mb4 COLLATE utf8mb4_general_ci;
CREATE USER IF NOT EXISTS '$DB_USER'@'localhost' IDENTIFIED BY '$DB_PASSWORD';
ALTER USER '$DB_USER'@'localhost' IDENTIFIED BY '$DB_PASSWORD';
GRANT ALL PRIVILEGES ON \`$DB_NAME\`.* TO '$DB_USER'@'localhost';
FLUSH PRIVILEGES;
SQL
$ROOT_SQL "$DB_NAME" < schema.sql
$ROOT_SQL "$DB_NAME" < seed.sql
echo "db/setup.sh: database $DB_NAME loaded for $DB_USER@localhost"
