#!/usr/bin/env python3
# STAND-IN for the operator's software update server (the host behind SOFTWARE_UPDATE_URL and
# PRICING_URL), which is not rebuilt. It answers the update check that winboingo's SoftwareUpdater
# sends: <update><available>true|false</available><url>...</url></update>, "true" when the newest
# version it holds is above the request's VERSION parameter (packed as SoftwareUpdater packs it:
# 5.1.0071.0 -> 501007100). It serves that version's installer, when one is given, at /update.exe,
# and pricing.html from this folder.
#
#   python3 update_server.py PORT [--newest 5.1.0071.0] [--installer FILE]
#
# It listens on 127.0.0.1 only. Point the program at it with the HKCU values
# SOFTWARE_UPDATE_URL=http://127.0.0.1:PORT/update?proxy=BW_CLIENTUPDATE and
# PRICING_URL=http://127.0.0.1:PORT/pricing.html
import argparse
import os
from http.server import BaseHTTPRequestHandler, HTTPServer
from urllib.parse import parse_qs, urlparse
from xml.sax.saxutils import escape

HERE = os.path.dirname(os.path.abspath(__file__))


def packed(version):
    parts = version.split('.')
    widths = (1, 2, 4, 2)
    return int(''.join(p.rjust(w, '0') for p, w in zip(parts, widths)))


class Handler(BaseHTTPRequestHandler):
    def send(self, status, body, kind):
        self.send_response(status)
        self.send_header('Content-Type', kind)
        self.send_header('Content-Length', str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def do_GET(self):
        url = urlparse(self.path)
        if url.path == '/update':
            self.update(parse_qs(url.query))
        elif url.path == '/pricing.html':
            with open(os.path.join(HERE, 'pricing.html'), 'rb') as f:
                self.send(200, f.read(), 'text/html')
        elif url.path == '/update.exe' and self.server.installer:
            with open(self.server.installer, 'rb') as f:
                self.send(200, f.read(), 'application/octet-stream')
        else:
            self.send(404, b'not found', 'text/plain')

    def update(self, query):
        try:
            version = int(query['VERSION'][0])
        except (KeyError, ValueError):
            self.send(400, b'VERSION missing', 'text/plain')
            return
        available = packed(self.server.newest) > version
        link = 'http://127.0.0.1:%d/update.exe' % self.server.server_port if available else ''
        body = '<update><available>%s</available><url>%s</url></update>' % (
            'true' if available else 'false', escape(link))
        self.send(200, body.encode(), 'text/xml')


def main():
    parser = argparse.ArgumentParser()
    parser.add_argument('port', type=int)
    parser.add_argument('--newest', default='5.1.0071.0')
    parser.add_argument('--installer')
    args = parser.parse_args()
    server = HTTPServer(('127.0.0.1', args.port), Handler)
    server.newest = args.newest
    server.installer = args.installer
    print('update server on 127.0.0.1:%d, newest %s' % (args.port, args.newest), flush=True)
    server.serve_forever()


if __name__ == '__main__':
    main()
