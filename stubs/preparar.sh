#!/usr/bin/env bash
# Prepares a data folder for the stand-ins, written for this project: a test certificate (.pfx, key 1234) whose
# holder's RUT 11111111-1 is in the subjectAltName as the SII's certificates carry it, the databases of the
# companies 10000001-9 and 10000002-7 made with src/BaseDatos.sql, and the SII's taxpayer mail list.
# Usage: stubs/preparar.sh <folder>   (run from the repository; the stand-ins must be built)
set -euo pipefail
DATOS=$1
mkdir -p "$DATOS"
if [ ! -f "$DATOS/certificado.pfx" ]; then
  openssl req -x509 -newkey rsa:2048 -nodes -keyout "$DATOS/clave.pem" -out "$DATOS/certificado.pem" -days 3650 \
    -subj "/CN=Juan Perez/serialNumber=11111111-1" -addext "subjectAltName=otherName:1.3.6.1.4.1.8321.1;IA5STRING:11111111-1" 2>/dev/null
  openssl pkcs12 -export -in "$DATOS/certificado.pem" -inkey "$DATOS/clave.pem" -out "$DATOS/certificado.pfx" -passout pass:1234 \
    -certpbe PBE-SHA1-3DES -keypbe PBE-SHA1-3DES -macalg sha1
fi
if [ ! -f "$DATOS/db/facturas.db" ]; then
  SQL="dotnet stubs/SqlServer/bin/Release/net10.0/SqlServer.dll --data $DATOS/db --catalog facturas --script src/BaseDatos.sql"
  $SQL --var RUT=10000001 --var DV=9 --var "RAZON=EMPRESA UNO SPA" > /dev/null
  $SQL --var RUT=10000002 --var DV=7 --var "RAZON=EMPRESA DOS SPA" > /dev/null
fi
[ -f "$DATOS/contribuyentes.csv" ] || \
  printf '10000002-7;EMPRESA DOS SPA;80;22-08-2014;intercambio@empresados.example;http://www.empresados.example\n' > "$DATOS/contribuyentes.csv"
