#!/usr/bin/env python3
"""Stand-in for the game's multiplayer relay server, which MultiplayerService talks to.

Not the real server: it keeps rooms in memory and passes messages between the two players
of a room, one JSON object per line over TCP. A host creates a room and gets a short code,
a guest joins by that code, both are told the room is ready (with the other's club), the
host's start_match and match_result go to the guest, and whoever stays is told when the
other leaves.
Usage: relay.py PORT   (listens on 127.0.0.1; point the game at it with
JALROVIK_RELAY=127.0.0.1:PORT)
"""
import asyncio
import json
import random
import string
import sys

rooms = {}  # code -> {"host": writer, "host_club": str, "guest": writer or None, "guest_club": str}


def send(writer, message):
    if writer is not None and not writer.is_closing():
        writer.write((json.dumps(message) + "\n").encode())


def new_code():
    while True:
        code = "".join(random.choices(string.ascii_uppercase + string.digits, k=5))
        if code not in rooms:
            return code


async def player(reader, writer):
    code = None
    try:
        while line := await reader.readline():
            message = json.loads(line)
            kind = message.get("type")
            if kind == "create_room" and code is None:
                code = new_code()
                rooms[code] = {"host": writer, "host_club": message.get("club", ""), "guest": None, "guest_club": ""}
                send(writer, {"type": "room_created", "code": code})
            elif kind == "join_room" and code is None:
                wanted = str(message.get("code", "")).upper()
                room = rooms.get(wanted)
                if room is None or room["guest"] is not None:
                    send(writer, {"type": "error", "message": f"Room {wanted} was not found or is full."})
                    continue
                code = wanted
                room["guest"], room["guest_club"] = writer, message.get("club", "")
                send(writer, {"type": "room_joined", "code": code})
                send(room["host"], {"type": "room_ready", "opponent_club": room["guest_club"]})
                send(writer, {"type": "room_ready", "opponent_club": room["host_club"]})
            elif kind in ("start_match", "match_result") and code in rooms and rooms[code]["host"] is writer:
                send(rooms[code]["guest"], {"type": kind, "payload": message.get("payload", {})})
            else:
                send(writer, {"type": "error", "message": f"Cannot {kind} now."})
            await writer.drain()
    except (ConnectionError, ValueError):
        pass
    finally:
        room = rooms.get(code)
        if room is not None:
            if room["host"] is writer:
                del rooms[code]
                send(room["guest"], {"type": "peer_left"})
            else:
                room["guest"] = None
                send(room["host"], {"type": "peer_left"})
        writer.close()


async def main(port):
    server = await asyncio.start_server(player, "127.0.0.1", port)
    print(f"relay listening on 127.0.0.1:{port}", flush=True)
    async with server:
        await server.serve_forever()


if __name__ == "__main__":
    asyncio.run(main(int(sys.argv[1])))
