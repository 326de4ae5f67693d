#!/usr/bin/env bash
# Builds the solution and starts CashOut with its stand-ins, each in the background:
# PostgreSQL (scripts/db-setup.sh, fresh seed), the SQL Server stand-in on 127.0.0.1:14330, the
# SMTP stand-in on 127.0.0.1:2525 (messages saved in /tmp/cashout/correo), and the service at
# http://127.0.0.1:8733/CashOutService.svc/. Logs go to /tmp/cashout/logs. Ports are the ones
# CashOut/Web.config names.
set -euo pipefail
cd "$(dirname "${BASH_SOURCE[0]}")/.."
export MONO_IOMAP=all
LOGS=/tmp/cashout/logs
mkdir -p "$LOGS" /tmp/cashout/correo /tmp/cashout/pasarella

pkill -f 'CashOutHost.exe' 2>/dev/null || true
pkill -f 'SqlServer.dll 14330' 2>/dev/null || true
pkill -f 'stubs/smtp/smtp.py' 2>/dev/null || true

dotnet build CashOut.slnx -nologo -v q -clp:ErrorsOnly
bash scripts/db-setup.sh

espera() { # log file, text that says it is ready
    for _ in $(seq 120); do grep -q "$2" "$1" 2>/dev/null && return 0; sleep 0.5; done
    echo "start: not ready, see $1" >&2; tail -20 "$1" >&2; exit 1
}
nohup dotnet stubs/SqlServer/bin/Debug/net10.0/SqlServer.dll 14330 127.0.0.1:55432 >"$LOGS/sqlserver.log" 2>&1 &
espera "$LOGS/sqlserver.log" listening
nohup /usr/bin/python3 stubs/smtp/smtp.py 2525 cashout cashout-smtp /tmp/cashout/correo >"$LOGS/smtp.log" 2>&1 &
espera "$LOGS/smtp.log" listening
nohup mono stubs/CashOutHost/bin/Debug/net48/CashOutHost.exe 8733 >"$LOGS/host.log" 2>&1 &
espera "$LOGS/host.log" listening
echo "CashOut: http://127.0.0.1:8733/CashOutService.svc/ (logs in $LOGS)"
