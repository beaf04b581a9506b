# A stand-in for SQL Server, not SQL Server: SQLite behind TDS 7.4 over TLS.
import datetime, os, re, socket, sqlite3, ssl, struct

def done(status, count=0):
    return struct.pack('<BHHQ', 0xFD, status, 0, count)

def rpc_parameters(data):
    position, values = 6, []
    while position < len(data):
        end = position + 2 + 2 * data[position]  # past name and status
        name = data[position + 1:end - 1].decode('utf-16le')
        if data[end] == 0xE7:
            position = end + 10 + struct.unpack_from('<H', data, end + 8)[0]
            value = data[end + 10:position].decode('utf-16le')
        else:
            days, ticks = struct.unpack_from('<iI', data, end + 3)
            position, value = end + 11, str(datetime.datetime(1900, 1, 1) + datetime.timedelta(days, ticks / 300))
        values.append((name[1:], value))
    return values[0][1], dict(values[2:])

def execute(database, text, parameters):
    text = re.sub(r'\[?dbo\]?\.', '', re.sub(r'int identity\(1,1\)', 'integer', text))
    text = text.replace('INFORMATION_SCHEMA.TABLES', "(select name TABLE_NAME, 'dbo' TABLE_SCHEMA from sqlite_master)")
    try:
        cursor = database.execute(text, parameters)
        rows = cursor.fetchall()
    except sqlite3.Error as error:
        message = str(error).encode('utf-16le')
        reply = struct.pack('<BHiBBH', 0xAA, 14 + len(message), 50000, 1, 16, len(message) // 2) + message
        return reply + bytes(6) + done(2)
    reply = b''
    if cursor.description:
        integers = [isinstance(value, int) for value in rows[0]] if rows else [False] * len(cursor.description)
        reply = struct.pack('<BH', 0x81, len(integers))
        for (name, *_), integer in zip(cursor.description, integers):
            kind = '2608' if integer else 'e7401f0904d00034'
            reply += bytes.fromhex('00000000 0100' + kind) + bytes([len(name)]) + name.encode('utf-16le')
        for row in rows:
            reply += b'\xd1'
            for value, integer in zip(row, integers):
                text = str(value).encode('utf-16le')
                reply += struct.pack('<Bq', 8, value) if integer else struct.pack('<H', len(text)) + text
    return reply + done(0x10, max(cursor.rowcount, len(rows)))

def read(size):
    global buffer
    while len(buffer) < size:
        data = client.recv(65536)
        if not data:
            raise ConnectionError
        if not tls.version():
            buffer += data
            continue
        incoming.write(data)
        try:
            while True:
                buffer += tls.read(65536)
        except ssl.SSLWantReadError:
            pass
    data, buffer = buffer[:size], buffer[size:]
    return data

def receive():
    payload, status = b'', 0
    while not status & 1:
        kind, status, length = struct.unpack('>BBH', read(4))
        payload += read(length - 4)[4:]
    return kind, payload

def packet(payload, kind=4):
    return struct.pack('>BBH4x', kind, 1, len(payload) + 8) + payload

def send(payload):
    tls.write(packet(payload))
    client.sendall(outgoing.read())

if not os.path.exists('cert.pem'):
    os.system('openssl req -x509 -newkey rsa:2048 -nodes -subj /CN=localhost -days 365 -keyout key.pem -out cert.pem')
context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
context.maximum_version = ssl.TLSVersion.TLSv1_2
context.load_cert_chain('cert.pem', 'key.pem')
server = socket.create_server(('127.0.0.1', 1433))
while True:
    client, buffer, incoming, outgoing = server.accept()[0], b'', ssl.MemoryBIO(), ssl.MemoryBIO()
    tls = context.wrap_bio(incoming, outgoing, server_side=True)
    try:
        receive()
        client.sendall(packet(bytes.fromhex('00000b0006 0100110001 ff 100000000000 01')))  # VERSION, ENCRYPTION on
        while not tls.version():
            incoming.write(receive()[1])
            try:
                tls.do_handshake()
            except ssl.SSLWantReadError:
                pass
            client.sendall(packet(outgoing.read(), 0x12))
        login = receive()[1]
        offset, length = struct.unpack_from('<HH', login, 68)
        database = sqlite3.connect(login[offset:offset + 2 * length].decode('utf-16le') + '.db', isolation_level=None)
        # ENVCHANGE collation, LOGINACK TDS 7.4
        send(bytes.fromhex('e30800 07 05 0904d00034 00 ad0a00 01 74000004 00 00000000') + done(0))
        while True:
            kind, payload = receive()
            payload = payload[struct.unpack_from('<I', payload)[0]:]
            send(execute(database, *((payload.decode('utf-16le'), {}) if kind == 1 else rpc_parameters(payload))))
    except OSError:
        client.close()
