#!/usr/bin/env bash
# Builds the program, its stand-ins and the tests on a clean checkout, starts the stand-ins on this
# machine (SQL Server on 14331, SII on 8091, SMTP on 2526), runs the tests under Mono and Xvfb, and
# prints "N passed, N failed". Exits non-zero when a build or a test fails.
set -euo pipefail
cd "$(dirname "$0")"
for p in tests/Rentenor.Tests stubs/SqlServer stubs/SII; do dotnet build -c Release --nologo -v q "$p"; done

DATOS=$(mktemp -d)
SQL="dotnet stubs/SqlServer/bin/Release/net10.0/SqlServer.dll --data $DATOS/db"
cleanup() { kill $(jobs -p) 2>/dev/null || true; wait 2>/dev/null || true; rm -rf "$DATOS"; }
trap cleanup EXIT

openssl req -x509 -newkey rsa:2048 -nodes -keyout "$DATOS/k.pem" -out "$DATOS/c.pem" -days 3650 -subj "/CN=Juan Perez/serialNumber=11111111-1" \
  -addext "subjectAltName=otherName:1.3.6.1.4.1.8321.1;IA5STRING:11111111-1" 2>/dev/null
openssl pkcs12 -export -in "$DATOS/c.pem" -inkey "$DATOS/k.pem" -out "$DATOS/certificado.pfx" -passout pass:1234 \
  -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1
$SQL --catalog facturas --script src/BaseDatos.sql --var RUT=10000001 --var DV=9 --var "RAZON=EMPRESA UNO SPA" > /dev/null
$SQL --catalog facturas --script src/BaseDatos.sql --var RUT=10000002 --var DV=7 --var "RAZON=EMPRESA DOS SPA" > /dev/null
printf '10000002-7;EMPRESA DOS SPA;80;22-08-2014;intercambio@empresados.example;http://www.empresados.example\n' > "$DATOS/contribuyentes.csv"

$SQL --port 14331 --password 12345 > "$DATOS/sql.log" 2>&1 &
dotnet stubs/SII/bin/Release/net10.0/SII.dll --port 8091 --contribuyentes "$DATOS/contribuyentes.csv" > "$DATOS/sii.log" 2>&1 &
/usr/bin/python3 stubs/smtp/servidor_smtp.py --port 2526 --usuario dtepruebas@proveedor.example --clave 1234 --carpeta "$DATOS/correos" > "$DATOS/smtp.log" 2>&1 &
sleep 3

RUNNER=$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')xunit.runner.console/2.9.3/tools/net48/xunit.console.exe
set +e
RENTENOR_DATOS=$DATOS MONO_IOMAP=all xvfb-run -a mono "$RUNNER" tests/Rentenor.Tests/bin/Release/net48/Rentenor.Tests.dll -parallel none -xml "$DATOS/resultado.xml" "$@"
estado=$?
set -e
total=$(grep -o 'total="[0-9]*"' "$DATOS/resultado.xml" | head -1 | tr -dc 0-9)
fallidos=$(grep -o 'failed="[0-9]*"' "$DATOS/resultado.xml" | head -1 | tr -dc 0-9)
echo "$((total - fallidos)) passed, $fallidos failed"
exit $estado
