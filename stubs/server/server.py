#!/usr/bin/env python3
"""Stand-in for the servers the client talks to, which can't be had here: the sign API
(GET /signrequest, POST /signresponse), the presence WebSocket (ws://localhost:1988/ws) and
KamuSM's certificate depot (GET /SertifikaDeposu.svt). Standard library only, localhost only.

  server.py [--port 1988] [--data requests.json] [--out DIR]

Pending requests are read at start from the data file ({"VKN": [{"kayit_id", "musteri_sign_xml"}]});
each signed response is stored as DIR/<KayitId>.xml and leaves the pending list."""
import argparse
import base64
import hashlib
import json
import os
import struct
import threading
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlparse

HERE = os.path.dirname(os.path.abspath(__file__))
WS_GUID = "258EAFA5-E914-47DA-95CA-C5AB0DC85B11"

args = argparse.ArgumentParser()
args.add_argument("--port", type=int, default=1988)
args.add_argument("--data", default=os.path.join(HERE, "requests.json"))
args.add_argument("--out", default=os.path.join(HERE, "signed"))
args = args.parse_args()

with open(args.data, encoding="utf-8") as f:
    pending = json.load(f)
lock = threading.Lock()


class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"

    def answer(self, status, body=b"", content_type="application/json; charset=utf-8"):
        self.send_response(status)
        self.send_header("Content-Type", content_type)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def do_GET(self):
        url = urlparse(self.path)
        if url.path == "/ws" and self.headers.get("Upgrade", "").lower() == "websocket":
            return self.websocket()
        if url.path == "/signrequest":
            vkn = parse_qs(url.query).get("vkntckn", [""])[0]
            with lock:
                items = list(pending.get(vkn, []))
            return self.answer(200, json.dumps(items, ensure_ascii=False).encode("utf-8"))
        if url.path == "/SertifikaDeposu.svt":
            with open(os.path.join(HERE, "SertifikaDeposu.svt"), "rb") as f:
                return self.answer(200, f.read(), "application/octet-stream")
        self.answer(404)

    def do_POST(self):
        if urlparse(self.path).path != "/signresponse":
            return self.answer(404)
        body = json.loads(self.rfile.read(int(self.headers.get("Content-Length", 0))))
        kayit_id = str(body.get("KayitId"))
        with lock:
            match = [(items, r) for items in pending.values() for r in items if r["kayit_id"] == kayit_id]
            if not match:
                return self.answer(404, b'{"error": "unknown KayitId"}')
            match[0][0].remove(match[0][1])
        os.makedirs(args.out, exist_ok=True)
        with open(os.path.join(args.out, kayit_id + ".xml"), "w", encoding="utf-8") as f:
            f.write(body.get("SignedXml") or "")
        print("signed response stored:", kayit_id, flush=True)
        self.answer(200, b'{"result": "ok"}')

    def websocket(self):
        accept = base64.b64encode(hashlib.sha1((self.headers["Sec-WebSocket-Key"] + WS_GUID).encode()).digest())
        self.send_response(101)
        self.send_header("Upgrade", "websocket")
        self.send_header("Connection", "Upgrade")
        self.send_header("Sec-WebSocket-Accept", accept.decode())
        self.end_headers()
        self.wfile.flush()
        while True:
            head = self.rfile.read(2)
            if len(head) < 2:
                break
            opcode, length = head[0] & 0x0F, head[1] & 0x7F
            if length == 126:
                (length,) = struct.unpack(">H", self.rfile.read(2))
            elif length == 127:
                (length,) = struct.unpack(">Q", self.rfile.read(8))
            mask = self.rfile.read(4) if head[1] & 0x80 else b"\0\0\0\0"
            payload = bytes(b ^ mask[i % 4] for i, b in enumerate(self.rfile.read(length)))
            if opcode == 0x8:
                break
            if opcode == 0x1:
                print("websocket token serial:", payload.decode("utf-8"), flush=True)
        self.close_connection = True

    def log_message(self, format, *a):
        print("%s %s" % (self.address_string(), format % a), flush=True)


print("server stand-in on http://localhost:%d" % args.port, flush=True)
ThreadingHTTPServer(("localhost", args.port), Handler).serve_forever()
