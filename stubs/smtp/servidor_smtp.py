# Stand-in for the mail server, written for this project: an SMTP server (Debian's python3-aiosmtpd) that accepts
# AUTH LOGIN/PLAIN for one account and saves every message it receives as a .eml file in a folder.
# Usage: python3 servidor_smtp.py --port 2525 --usuario dtepruebas@proveedor.example --clave 1234 --carpeta /tmp/correos
import argparse
import asyncio
import os
import time

from aiosmtpd.controller import Controller
from aiosmtpd.smtp import AuthResult, LoginPassword


class Guardar:
    def __init__(self, carpeta):
        self.carpeta = carpeta

    async def handle_DATA(self, server, session, envelope):
        nombre = os.path.join(self.carpeta, "%d_%s.eml" % (time.time_ns(), envelope.rcpt_tos[0].replace("@", "_")))
        with open(nombre, "wb") as archivo:
            archivo.write(envelope.original_content or envelope.content)
        print("mensaje de %s para %s: %s" % (envelope.mail_from, ", ".join(envelope.rcpt_tos), nombre), flush=True)
        return "250 Message accepted for delivery"


def main():
    args = argparse.ArgumentParser()
    args.add_argument("--port", type=int, default=2525)
    args.add_argument("--usuario", required=True)
    args.add_argument("--clave", required=True)
    args.add_argument("--carpeta", required=True)
    a = args.parse_args()
    os.makedirs(a.carpeta, exist_ok=True)

    def autenticar(server, session, envelope, mecanismo, datos):
        ok = isinstance(datos, LoginPassword) and datos.login.decode() == a.usuario and datos.password.decode() == a.clave
        return AuthResult(success=ok, handled=False)  # not handled: aiosmtpd answers a refusal with 535

    controlador = Controller(Guardar(a.carpeta), hostname="127.0.0.1", port=a.port, authenticator=autenticar,
                             auth_require_tls=False, auth_required=True)
    controlador.start()
    print("SMTP en 127.0.0.1:%d, cuenta %s, correos en %s" % (a.port, a.usuario, a.carpeta), flush=True)
    try:
        asyncio.new_event_loop().run_forever()
    finally:
        controlador.stop()


if __name__ == "__main__":
    main()
