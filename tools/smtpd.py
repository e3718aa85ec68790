#!/usr/bin/python3
"""SMTP server on 127.0.0.1 for the error mail; local runs and tests only.
usage: /usr/bin/python3 tools/smtpd.py PORT DIR   (Debian's python3-aiosmtpd; runs until killed)
Makes a self-signed certificate for 127.0.0.1 in DIR, adds it to Mono's trust store of this user
(cert-sync --user: ~/.config/.mono/new-certs, or under $XDG_CONFIG_HOME), offers STARTTLS with it,
accepts any AUTH and saves each mail to the Maildir DIR/mail (new/ holds one file a mail).
Prints "ready" when it listens."""
import os, ssl, subprocess, sys, time
from aiosmtpd.controller import Controller
from aiosmtpd.handlers import Mailbox
from aiosmtpd.smtp import AuthResult

port, d = int(sys.argv[1]), sys.argv[2]
cert, key = os.path.join(d, "cert.pem"), os.path.join(d, "key.pem")
# Mono checks a host given as an IP against the CN when the certificate names no DNS host. A new O
# each start: cert-sync names the trusted file by the subject's hash, and a second certificate
# of the same subject was then left untrusted.
subprocess.run(["openssl", "req", "-x509", "-newkey", "rsa:2048", "-nodes", "-days", "2",
                "-subj", "/O=ifi-smtpd-%d/CN=127.0.0.1" % time.time_ns(),
                "-addext", "subjectAltName=IP:127.0.0.1", "-keyout", key, "-out", cert], check=True, capture_output=True)
subprocess.run(["cert-sync", "--user", cert], check=True, capture_output=True)
tls = ssl.create_default_context(ssl.Purpose.CLIENT_AUTH)
tls.load_cert_chain(cert, key)
# Mono 6.8's SmtpClient asks for TLS 1.0, which OpenSSL 3 refuses by default.
tls.minimum_version = ssl.TLSVersion.TLSv1
tls.set_ciphers("DEFAULT:@SECLEVEL=0")
Controller(Mailbox(os.path.join(d, "mail")), hostname="127.0.0.1", port=port, tls_context=tls, require_starttls=True,
           authenticator=lambda *a: AuthResult(success=True)).start()
print("ready", flush=True)
while True:
    time.sleep(3600)
