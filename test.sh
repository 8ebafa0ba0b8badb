#!/usr/bin/env bash
# Builds the program, its stand-ins and the tests on a clean checkout, starts the stand-ins on this
# machine with the data of stubs/preparar.sh (SQL Server on 14331, SII on 8091, SMTP on 2526), runs the tests under Mono and Xvfb, and
# prints "N passed, N failed". Exits non-zero when a build or a test fails.
set -euo pipefail
cd "$(dirname "$0")"
for p in tests/Rentenor.Tests stubs/SqlServer stubs/SII; do dotnet build -c Release --nologo -v q "$p"; done

DATOS=$(mktemp -d)
cleanup() { kill $(jobs -p) 2>/dev/null || true; wait 2>/dev/null || true; rm -rf "$DATOS"; }
trap cleanup EXIT

stubs/preparar.sh "$DATOS"

dotnet stubs/SqlServer/bin/Release/net10.0/SqlServer.dll --port 14331 --data "$DATOS/db" --password 12345 > "$DATOS/sql.log" 2>&1 &
dotnet stubs/SII/bin/Release/net10.0/SII.dll --port 8091 --contribuyentes "$DATOS/contribuyentes.csv" > "$DATOS/sii.log" 2>&1 &
/usr/bin/python3 stubs/smtp/servidor_smtp.py --port 2526 --usuario dtepruebas@proveedor.example --clave 1234 --carpeta "$DATOS/correos" > "$DATOS/smtp.log" 2>&1 &
sleep 3

RUNNER=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')xunit.runner.console/2.9.3/tools/net48/xunit.console.exe
set +e
RENTENOR_DATOS=$DATOS xvfb-run -a mono "$RUNNER" tests/Rentenor.Tests/bin/Release/net48/Rentenor.Tests.dll -parallel none -xml "$DATOS/resultado.xml" "$@"
estado=$?
set -e
total=$(grep -o 'total="[0-9]*"' "$DATOS/resultado.xml" | head -1 | tr -dc 0-9)
fallidos=$(grep -o 'failed="[0-9]*"' "$DATOS/resultado.xml" | head -1 | tr -dc 0-9)
echo "$((total - fallidos)) passed, $fallidos failed"
exit $estado
