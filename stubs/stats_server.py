#!/usr/bin/env python3
"""STAND-IN for the game's usage-statistics server (http://stats.example/report.php), which can't be had.

It listens on 127.0.0.1 as an HTTP proxy would, so the game reaches it with
http_proxy=http://127.0.0.1:PORT, and records each report.php request as one line,
"<datetime> <command>", on stdout and, if given, appended to a log file.

    python3 stubs/stats_server.py [PORT] [LOGFILE]      (PORT defaults to 8642)
"""
import sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlsplit


class ReportHandler(BaseHTTPRequestHandler):
    def do_GET(self):
        url = urlsplit(self.path)
        if not url.path.endswith("/report.php"):
            self.send_error(404)
            return
        query = parse_qs(url.query)
        line = query.get("datetime", [""])[0] + " " + query.get("command", [""])[0]
        print(line, flush=True)
        if len(sys.argv) > 2:
            with open(sys.argv[2], "a") as log:
                log.write(line + "\n")
        self.send_response(200)
        self.send_header("Content-Length", "2")
        self.end_headers()
        self.wfile.write(b"OK")

    def log_message(self, format, *args):
        pass


if __name__ == "__main__":
    port = int(sys.argv[1]) if len(sys.argv) > 1 else 8642
    ThreadingHTTPServer(("127.0.0.1", port), ReportHandler).serve_forever()
