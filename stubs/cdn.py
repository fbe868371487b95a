#!/usr/bin/env python3
"""Stand-in for the game's patch CDN: a small HTTP server over the files under a folder.

Usage: python3 stubs/cdn.py FOLDER PORT
The program reaches it as its HTTP proxy (http_proxy=http://127.0.0.1:PORT), so requests come in
proxy form (HEAD http://host/patch/... HTTP/1.1) and the URL's path names the file under FOLDER.
HEAD answers 200 with Content-Length for a file that exists and 404 otherwise; GET sends the file.
"""
import functools
import http.server
import sys
import urllib.parse


class Handler(http.server.SimpleHTTPRequestHandler):
    def translate_path(self, path):
        return super().translate_path(urllib.parse.urlsplit(path).path)


folder, port = sys.argv[1], int(sys.argv[2])
http.server.ThreadingHTTPServer(("127.0.0.1", port), functools.partial(Handler, directory=folder)).serve_forever()
