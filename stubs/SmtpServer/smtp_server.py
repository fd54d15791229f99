#!/usr/bin/python3
"""Stand-in for the admin's mail server that SendErrorMail (src/frmClient.cs) sends to; that
server can't be had here. SMTP on localhost:587 with STARTTLS, any login accepted, and each
message it receives printed. At its first start it makes a self-signed certificate for
localhost with openssl (kept in ~/.cache/smtp-stand-in); each start trusts it for Mono
(cert-sync --user). Needs Debian's python3-aiosmtpd.
Start: /usr/bin/python3 stubs/SmtpServer/smtp_server.py"""
import email
import email.policy
import os
import ssl
import subprocess
import threading

from aiosmtpd.controller import Controller
from aiosmtpd.smtp import AuthResult


class PrintHandler:
    async def handle_DATA(self, server, session, envelope):
        message = email.message_from_bytes(envelope.content, policy=email.policy.default)
        print("Mail von %s an %s" % (envelope.mail_from, ", ".join(envelope.rcpt_tos)))
        print("Subject: %s" % message["Subject"])
        print(message.get_body().get_content().strip(), flush=True)
        return "250 OK"


# Mono's trust store keeps one certificate for a subject: the same one is made once and reused
folder = os.path.expanduser("~/.cache/smtp-stand-in")
cert, key = folder + "/localhost.pem", folder + "/localhost.key"
if not os.path.exists(cert):
    os.makedirs(folder, exist_ok=True)
    subprocess.run(["openssl", "req", "-x509", "-newkey", "rsa:2048", "-nodes", "-days", "3650",
                    "-subj", "/CN=localhost", "-addext", "subjectAltName=DNS:localhost",
                    "-keyout", key, "-out", cert], check=True, capture_output=True)
subprocess.run(["cert-sync", "--user", cert], check=True, capture_output=True)
context = ssl.create_default_context(ssl.Purpose.CLIENT_AUTH)
context.set_ciphers("DEFAULT:@SECLEVEL=0")
context.load_cert_chain(cert, key)
controller = Controller(PrintHandler(), hostname="localhost", port=587, tls_context=context,
                        authenticator=lambda *args: AuthResult(success=True))
controller.start()
print("SMTP-Stand-in bereit auf localhost:587", flush=True)
threading.Event().wait()
