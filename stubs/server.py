#!/usr/bin/env python3
"""Stand-in for the maker's update server; not the real one.

An HTTP proxy on 127.0.0.1 for the program's fixed addresses: it answers CONNECT for
mirror.fenlazo.example and fenlazo.example by speaking TLS itself, with a certificate for both
names signed by a stand-in CA that it makes with openssl on its first start (in stubs/ca, kept
out of git), and serves the files under its www folder by their URL path, also to plain GETs
through the proxy. Other paths get 404, other hosts 403.

    python3 server.py [--port 8642] [--www stubs/www] [--ca-only]
"""
import argparse
import http.server
import os
import ssl
import subprocess
import sys
import urllib.parse

HOSTS = ("mirror.fenlazo.example", "fenlazo.example")
HERE = os.path.dirname(os.path.abspath(__file__))
CA_DIR = os.path.join(HERE, "ca")


def make_ca():
    """Makes the stand-in CA and the certificate for both hosts, once. Each CA gets a name of its
    own: Mono's store files certificates by a hash of the name, and cert-sync drops a CA that an
    earlier one of the same name held."""
    crt = os.path.join(CA_DIR, "server.crt")
    if os.path.exists(crt):
        return
    os.makedirs(CA_DIR, exist_ok=True)

    def run(*args):
        subprocess.run(["openssl", *args], cwd=CA_DIR, check=True, capture_output=True)

    run("req", "-x509", "-newkey", "rsa:2048", "-nodes", "-days", "3650", "-keyout", "ca.key", "-out", "ca.crt",
        "-subj", "/CN=nya stand-in CA " + os.urandom(4).hex(), "-addext", "basicConstraints=critical,CA:TRUE",
        "-addext", "keyUsage=critical,keyCertSign,cRLSign")
    run("req", "-newkey", "rsa:2048", "-nodes", "-keyout", "server.key", "-out", "server.csr", "-subj", "/CN=" + HOSTS[0])
    with open(os.path.join(CA_DIR, "san.ext"), "w") as f:
        f.write("subjectAltName=" + ",".join("DNS:" + h for h in HOSTS) + "\n")
    run("x509", "-req", "-in", "server.csr", "-CA", "ca.crt", "-CAkey", "ca.key", "-CAcreateserial",
        "-days", "825", "-extfile", "san.ext", "-out", "server.crt.tmp")
    os.replace(os.path.join(CA_DIR, "server.crt.tmp"), crt)


class Handler(http.server.BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"
    www = os.path.join(HERE, "www")
    tls = None

    def do_CONNECT(self):
        host = self.path.rsplit(":", 1)[0]
        if host not in HOSTS:
            self.send_error(403)
            return
        self.send_response(200, "Connection established")
        self.end_headers()
        self.close_connection = True
        try:
            conn = self.tls.wrap_socket(self.connection, server_side=True)
        except (ssl.SSLError, OSError) as e:
            self.log_message("TLS with %s failed: %s", host, e)
            return
        Handler(conn, self.client_address, self.server)

    def do_GET(self):
        url = urllib.parse.urlsplit(self.path)
        if url.scheme and url.hostname not in HOSTS:
            self.send_error(403)
            return
        root = os.path.realpath(self.www)
        path = os.path.realpath(os.path.join(root, url.path.lstrip("/")))
        if not path.startswith(root + os.sep) or not os.path.isfile(path):
            self.send_error(404)
            return
        with open(path, "rb") as f:
            data = f.read()
        self.send_response(200)
        self.send_header("Content-Type", "application/octet-stream")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)


def main():
    parser = argparse.ArgumentParser()
    parser.add_argument("--port", type=int, default=8642)
    parser.add_argument("--www", default=os.path.join(HERE, "www"))
    parser.add_argument("--ca-only", action="store_true")
    args = parser.parse_args()
    make_ca()
    if args.ca_only:
        return
    Handler.www = args.www
    Handler.tls = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
    Handler.tls.load_cert_chain(os.path.join(CA_DIR, "server.crt"), os.path.join(CA_DIR, "server.key"))
    server = http.server.ThreadingHTTPServer(("127.0.0.1", args.port), Handler)
    print("stand-in server on 127.0.0.1:%d serving %s" % (args.port, args.www), flush=True)
    server.serve_forever()


if __name__ == "__main__":
    sys.exit(main())
