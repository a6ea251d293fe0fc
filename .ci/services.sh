#!/bin/sh
# Services for the SQL and SFTP tests. Idempotent: safe to run again.
# PostgreSQL: role fenleno / password fenleno, database fenleno_test, on 127.0.0.1:5432
#   connection string: Host=127.0.0.1;Port=5432;Username=fenleno;Password=fenleno;Database=fenleno_test
# SFTP: user sftptest / password sftptest on 127.0.0.1:22, home /home/sftptest (writable)
set -e
export DEBIAN_FRONTEND=noninteractive
NEED=""
command -v pg_ctlcluster >/dev/null 2>&1 || NEED="$NEED postgresql"
[ -x /usr/sbin/sshd ] || NEED="$NEED openssh-server"
if [ -n "$NEED" ]; then apt-get update -q && apt-get install -y -q $NEED; fi

# PostgreSQL
PGVER=$(ls /etc/postgresql | sort -n | tail -1)
pg_ctlcluster "$PGVER" main status >/dev/null 2>&1 || pg_ctlcluster "$PGVER" main start
for i in 1 2 3 4 5 6 7 8 9 10; do su postgres -c "pg_isready -q -h 127.0.0.1" && break; sleep 1; done
su postgres -c "psql -qtAc \"SELECT 1 FROM pg_roles WHERE rolname='fenleno'\"" | grep -q 1 \
  || su postgres -c "psql -qc \"CREATE ROLE fenleno LOGIN PASSWORD 'fenleno'\""
su postgres -c "psql -qtAc \"SELECT 1 FROM pg_database WHERE datname='fenleno_test'\"" | grep -q 1 \
  || su postgres -c "createdb -O fenleno fenleno_test"

# SFTP (openssh-server, internal sftp subsystem, password login)
id sftptest >/dev/null 2>&1 || useradd -m -s /bin/sh sftptest
echo 'sftptest:sftptest' | chpasswd
mkdir -p /etc/ssh/sshd_config.d /run/sshd
printf 'PasswordAuthentication yes\nListenAddress 127.0.0.1\n' > /etc/ssh/sshd_config.d/fenleno-tests.conf
[ -f /etc/ssh/ssh_host_ed25519_key ] || ssh-keygen -A
if ! pgrep -x sshd >/dev/null 2>&1; then /usr/sbin/sshd; fi
