#!/usr/bin/env python3
# Stand-in for the VioLet Composer phone-home server that PhoneHome.phoneHome dials (port 13666): it reads one
# line (HELLO, BYEBYE or a CRASH! report), appends it to a log file and answers with one line, the current-version
# line the client compares against ("up to date" when it equals the client's own).
# Usage: python3 phonehome.py PORT LOGFILE ["VERSION LINE"]
import socketserver, sys

port, log = int(sys.argv[1]), sys.argv[2]
version = sys.argv[3] if len(sys.argv) > 3 else "VioLet Composer v0.54 RC4  (2007-08-06)"

class Handler(socketserver.StreamRequestHandler):
    def handle(self):
        line = self.rfile.readline().decode("utf-8", "replace").rstrip("\r\n")
        with open(log, "a") as f:
            f.write(line + "\n")
        self.wfile.write((version + "\r\n").encode())

socketserver.TCPServer.allow_reuse_address = True
socketserver.ThreadingTCPServer(("127.0.0.1", port), Handler).serve_forever()
