# Stand-in for SQL Server: a small TDS server on 127.0.0.1:1433 that runs each statement in one shared in-memory SQLite database.
import re, socket, sqlite3, struct, threading

db = sqlite3.connect(":memory:", check_same_thread=False, isolation_level=None)
lock = threading.Lock()
COLL = b"\x09\x04\xd0\x00\x34"

def bvar(s): return bytes([len(s)]) + s.encode("utf-16le")
def usvar(s): return struct.pack("<H", len(s)) + s.encode("utf-16le")
def token(t, body): return bytes([t]) + struct.pack("<H", len(body)) + body
def done(t, status, cur, count): return struct.pack("<BHHQ", t, status, cur, count)

def value(t, v):
    if t == 0xE7:
        b = str(v).encode("utf-16le")
        return b"\xff\xff" if v is None else struct.pack("<H", len(b)) + b
    return b"\0" if v is None else b"\x08" + struct.pack("<q" if t == 0x26 else "<d", v)

def run(sql, params, t):
    fmtonly, browse = "FMTONLY ON;" in sql, "NO_BROWSETABLE ON;" in sql
    sql = re.sub(r" ?SET (FMTONLY|NO_BROWSETABLE) O(N|FF);", "", sql)
    try:
        with lock:
            cur = db.execute(sql, params)
            rows, desc, n = cur.fetchall(), cur.description, cur.rowcount
            if browse:
                table = re.search(r"from\s+\[?(\w+)", sql, re.I)[1]
                keys = {r[0] for r in db.execute("select name from pragma_table_info(?) where pk", (table,))}
    except sqlite3.Error as e:
        body = struct.pack("<iBB", 50000, 1, 16) + usvar(str(e)) + bvar("stand-in") + bvar("") + struct.pack("<i", 1)
        return token(0xAA, body) + done(t, 2, 0, 0)
    if desc is None:
        return done(t, 0 if n < 0 else 0x10, 0, max(n, 0))
    types = [next((0x26 if isinstance(v, int) else 0x6D if isinstance(v, float) else 0xE7
                   for v in col if v is not None), 0xE7) for col in zip(*rows)] or [0xE7] * len(desc)
    out = b"\x81" + struct.pack("<H", len(desc))
    for ty, d in zip(types, desc):
        out += b"\0\0\0\0\x05\0" + (bytes([ty, 8]) if ty != 0xE7 else b"\xe7\x40\x1f" + COLL) + bvar(d[0])
    if browse:
        out += token(0xA4, b"\x01" + usvar(table))
        out += token(0xA5, b"".join(bytes([i + 1, 1, 8 if d[0] in keys else 0]) for i, d in enumerate(desc)))
    if fmtonly:
        rows = []
    for r in rows:
        out += b"\xd1" + b"".join(value(ty, v) for ty, v in zip(types, r))
    return out + done(t, 0x10, 0xC1, len(rows))

def rpc(data):
    i, vals = struct.unpack("<I", data[:4])[0] + 6, []
    while i < len(data):
        name = data[i + 1:i + 1 + 2 * data[i]].decode("utf-16le")
        i += 2 + 2 * data[i]
        if data[i] == 0xE7:
            n = struct.unpack("<H", data[i + 8:i + 10])[0]
            v = None if n == 0xFFFF else data[i + 10:i + 10 + n].decode("utf-16le")
            i += 10 + (0 if v is None else n)
        else:
            n, b = data[i + 2], data[i + 3:i + 3 + data[i + 2]]
            v = None if n == 0 else struct.unpack("<d", b)[0] if data[i] == 0x6D else int.from_bytes(b, "little", signed=True)
            i += 3 + n
        vals.append((name[1:], v))
    return run(vals[0][1], dict(vals[2:]), 0xFE)

def readn(conn, n):
    buf = b""
    while len(buf) < n:
        chunk = conn.recv(n - len(buf))
        if not chunk:
            raise EOFError
        buf += chunk
    return buf

def serve(conn):
    with conn:
        try:
            while True:
                data, last = b"", 0
                while not last:
                    typ, last, size = struct.unpack(">BBH", readn(conn, 8)[:4])
                    last &= 1
                    data += readn(conn, size - 8)
                if typ == 0x12:
                    reply = b"\0\0\x0b\0\x06\x01\0\x11\0\x01\xff" + b"\x10\0\0\0\0\0" + b"\x02"
                elif typ == 0x10:
                    ack = token(0xAD, b"\x01\x74\0\0\x04" + bvar("stand-in") + b"\x01\0\0\0")
                    reply = ack + token(0xE3, b"\x07\x05" + COLL + b"\0") + done(0xFD, 0, 0, 0)
                elif typ == 1:
                    reply = run(data[struct.unpack("<I", data[:4])[0]:].decode("utf-16le"), {}, 0xFD)
                else:
                    reply = rpc(data)
                for i in range(0, len(reply), 4088):
                    part = reply[i:i + 4088]
                    conn.sendall(struct.pack(">BBHHBB", 4, i + 4088 >= len(reply), len(part) + 8, 0, 1, 0) + part)
        except (EOFError, OSError):
            pass

server = socket.create_server(("127.0.0.1", 1433))
while True:
    threading.Thread(target=serve, args=(server.accept()[0],), daemon=True).start()
