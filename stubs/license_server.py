#!/usr/bin/env python3
"""Stand-in for the licence server license.example, which cannot be reached from here.

GalroNix's CheckRemoteLicense posts the licence e-mail, code and BIOS fingerprint (license1,
license2, license3) to http://license.example/license.php. The service is started with http_proxy
pointing here, so that request arrives at this server, which prints it and always refuses: it
answers 200 with a body that is neither the MD5 of "OK" nor that of "NEAR" (an error status would
make the service's WebClient throw, and the service lets the licence pass when the server cannot
be reached).

Run: python3 stubs/license_server.py [PORT]   (listens on 127.0.0.1, port 18080 by default)
"""
import sys
from http.server import BaseHTTPRequestHandler, HTTPServer
from urllib.parse import parse_qs


class Refuse(BaseHTTPRequestHandler):
    def do_POST(self):
        length = int(self.headers.get("Content-Length", 0))
        fields = parse_qs(self.rfile.read(length).decode("utf-8"))
        print("licence request %s: e-mail=%s code=%s fingerprint=%s, refused" % (
            self.path, *(fields.get(name, [""])[0] for name in ("license1", "license2", "license3"))), flush=True)
        body = b"REFUSED"
        self.send_response(200)
        self.send_header("Content-Type", "text/plain")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)


if __name__ == "__main__":
    port = int(sys.argv[1]) if len(sys.argv) > 1 else 18080
    try:
        server = HTTPServer(("127.0.0.1", port), Refuse)
    except OSError:
        sys.exit("licence server stand-in: port %d is taken, one is running already" % port)
    server.serve_forever()
