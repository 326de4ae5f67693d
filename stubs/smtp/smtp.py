# Stand-in for the SMTP server the service sends its notices through: Debian's aiosmtpd on a local
# port, plain (Web.config sets enableSsl="false"), AUTH required with the given user and password,
# each accepted message saved as a .eml file in the given folder.
# Usage: /usr/bin/python3 stubs/smtp/smtp.py PORT USER PASSWORD FOLDER
import os
import sys
import time
import uuid

from aiosmtpd.controller import Controller
from aiosmtpd.smtp import AuthResult, LoginPassword

port, usuario, clave, carpeta = int(sys.argv[1]), sys.argv[2], sys.argv[3], sys.argv[4]
os.makedirs(carpeta, exist_ok=True)


def autenticar(server, session, envelope, mechanism, auth_data):
    ok = isinstance(auth_data, LoginPassword) and auth_data.login.decode() == usuario and auth_data.password.decode() == clave
    return AuthResult(success=ok)


class Guardar:
    async def handle_DATA(self, server, session, envelope):
        nombre = os.path.join(carpeta, "%d-%s.eml" % (time.time() * 1000, uuid.uuid4().hex[:8]))
        with open(nombre, "wb") as archivo:
            archivo.write(envelope.original_content or envelope.content)
        return "250 OK"


controller = Controller(Guardar(), hostname="127.0.0.1", port=port, authenticator=autenticar,
                        auth_required=True, auth_require_tls=False)
controller.start()
print("smtp listening on 127.0.0.1:%d" % port, flush=True)
try:
    while True:
        time.sleep(3600)
finally:
    controller.stop()
