#!/usr/bin/env python3
"""Stand-in for the USB e-seal token's card: a virtual card for vsmartcard-vpcd (pcscd's
"Virtual PCD" reader). It presents an Akis ATR from TokenDllMapper's table and answers vpcd's
power, reset and ATR messages; every APDU gets 6D00. Stopping it pulls the token, starting it
again inserts it. The keys and certificate live in the SoftHSM token (make-token.sh)."""
import socket
import struct
import sys
import time

ATR = bytes.fromhex("3BBA11008131FE4D55454B41452056312E30AE")
PORT = int(sys.argv[1]) if len(sys.argv) > 1 else 35963


def recv_exact(sock, n):
    data = b""
    while len(data) < n:
        chunk = sock.recv(n - len(data))
        if not chunk:
            raise ConnectionError("vpcd closed the connection")
        data += chunk
    return data


def send(sock, payload):
    sock.sendall(struct.pack(">H", len(payload)) + payload)


while True:
    try:
        sock = socket.create_connection(("localhost", PORT))
    except OSError:
        time.sleep(0.5)
        continue
    print("card inserted in vpcd port", PORT, flush=True)
    try:
        while True:
            (length,) = struct.unpack(">H", recv_exact(sock, 2))
            payload = recv_exact(sock, length)
            if length == 1 and payload[0] == 4:
                send(sock, ATR)
            elif length > 1:
                send(sock, b"\x6d\x00")
    except ConnectionError:
        sock.close()
        time.sleep(0.5)
