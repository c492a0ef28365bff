#!/usr/bin/env python3
"""Stand-in for the product's web site, which can't be reached from here.

It listens on 127.0.0.1 at the port of the program's WebSiteAddress setting (8765). A GET (Help >
Visit, the licence window's purchase link) answers a short page saying what this is and that
nothing can be bought here. A POST (online activation) is always refused with 403 and a one-line
reason: this stand-in never issues a licence.

Start: python3 stubs/website.py
"""
from http.server import BaseHTTPRequestHandler, HTTPServer

PORT = 8765
PAGE = (b"<!DOCTYPE html><html><head><title>Stand-in site</title></head><body>"
        b"<h1>Stand-in for the product's web site</h1>"
        b"<p>This local page stands in for the product's site. Nothing can be bought here, "
        b"and no licence is issued.</p></body></html>")


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        self.answer(200, "text/html; charset=utf-8", PAGE)

    def do_POST(self):
        self.rfile.read(int(self.headers.get("Content-Length") or 0))
        self.answer(403, "text/plain; charset=utf-8",
                    b"Activation refused: this stand-in issues no licence.\n")

    def answer(self, status, content_type, body):
        self.send_response(status)
        self.send_header("Content-Type", content_type)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)


if __name__ == "__main__":
    HTTPServer(("127.0.0.1", PORT), Handler).serve_forever()
