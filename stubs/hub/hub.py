#!/usr/bin/env python3
"""Stand-in for the game's hosted sign-in and cloud-save hub, which CloudService talks to.

Not the real service: a plain HTTP server that keeps accounts, bearer tokens and saves in
memory, serving the routes CloudService calls under /api.
Usage: hub.py PORT   (listens on 127.0.0.1; point the game at it with
JALROVIK_HUB_URL=http://127.0.0.1:PORT/api)
"""
import hashlib
import json
import secrets
import sys
from datetime import datetime, timezone
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlparse

accounts = {}  # username -> password hash
tokens = {}    # token -> username
saves = {}     # username -> {save_name: {"save_data", "updated_at"}}


def digest(password):
    return hashlib.sha256(password.encode()).hexdigest()


class Hub(BaseHTTPRequestHandler):
    def answer(self, status, body):
        data = json.dumps(body).encode()
        self.send_response(status)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def body(self):
        length = int(self.headers.get("Content-Length") or 0)
        return json.loads(self.rfile.read(length) or b"{}")

    def user(self):
        auth = self.headers.get("Authorization", "")
        return tokens.get(auth[7:]) if auth.startswith("Bearer ") else None

    def route(self, method):
        url = urlparse(self.path)
        path = url.path.removeprefix("/api")
        if method == "POST" and path in ("/auth/register", "/auth/login"):
            body = self.body()
            name, password = body.get("username", "").strip(), body.get("password", "")
            if not name or not password:
                return self.answer(400, {"error": "Username and password are required."})
            if path == "/auth/register":
                if name.lower() in (a.lower() for a in accounts):
                    return self.answer(409, {"error": "That username is taken."})
                accounts[name] = digest(password)
            elif accounts.get(name) != digest(password):
                return self.answer(401, {"error": "Wrong username or password."})
            token = secrets.token_hex(16)
            tokens[token] = name
            return self.answer(200, {"token": token, "username": name})

        user = self.user()
        if user is None:
            return self.answer(401, {"error": "Not signed in."})
        mine = saves.setdefault(user, {})
        if method == "POST" and path == "/saves/upload":
            body = self.body()
            mine[body.get("save_name") or "default"] = {
                "save_data": body.get("save_data", ""),
                "updated_at": datetime.now(timezone.utc).strftime("%Y-%m-%d %H:%M"),
            }
            return self.answer(200, {"ok": True})
        if method == "GET" and path == "/saves/list":
            return self.answer(200, {"saves": [{"save_name": n, "updated_at": s["updated_at"]} for n, s in sorted(mine.items())]})
        if method == "GET" and path == "/saves/download":
            name = parse_qs(url.query).get("save_name", ["default"])[0]
            if name not in mine:
                return self.answer(404, {"error": f"No cloud save named '{name}'."})
            return self.answer(200, {"save_data": mine[name]["save_data"]})
        if method == "DELETE" and path == "/saves/delete":
            name = self.body().get("save_name")
            if mine.pop(name, None) is None:
                return self.answer(404, {"error": f"No cloud save named '{name}'."})
            return self.answer(200, {"ok": True})
        return self.answer(404, {"error": "No such route."})

    def do_GET(self):
        self.route("GET")

    def do_POST(self):
        self.route("POST")

    def do_DELETE(self):
        self.route("DELETE")

    def log_message(self, *args):
        pass


if __name__ == "__main__":
    server = ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1])), Hub)
    print(f"hub listening on 127.0.0.1:{server.server_port}", flush=True)
    server.serve_forever()
