#!/usr/bin/env bash
# Builds and starts the stand-ins on this machine (SQL Server on 127.0.0.1,14330 with user sa / 12345, the SII on
# http://127.0.0.1:8090/, SMTP on 127.0.0.1:2525 for dtepruebas@proveedor.example / 1234) and then the program,
# with Mono; under Xvfb where there is no display. Data, certificate and received mails stay in $DATOS (./datos).
set -euo pipefail
cd "$(dirname "$0")"
DATOS=${DATOS:-$PWD/datos}
for p in src stubs/SqlServer stubs/SII; do dotnet build -c Release --nologo -v q "$p" > /dev/null; done
stubs/preparar.sh "$DATOS"
trap 'kill $(jobs -p) 2>/dev/null || true' EXIT
dotnet stubs/SqlServer/bin/Release/net10.0/SqlServer.dll --port 14330 --data "$DATOS/db" --password 12345 > "$DATOS/sql.log" 2>&1 &
dotnet stubs/SII/bin/Release/net10.0/SII.dll --port 8090 --contribuyentes "$DATOS/contribuyentes.csv" > "$DATOS/sii.log" 2>&1 &
/usr/bin/python3 stubs/smtp/servidor_smtp.py --port 2525 --usuario dtepruebas@proveedor.example --clave 1234 --carpeta "$DATOS/correos" > "$DATOS/smtp.log" 2>&1 &
sleep 2
cd src/bin/Release/net48
if [ -n "${DISPLAY:-}" ]; then mono Rentenor.exe; else xvfb-run -a -s "-screen 0 1280x1024x24" mono Rentenor.exe; fi
