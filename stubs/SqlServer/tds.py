#!/usr/bin/env python3
# Stand-in for SQL Server, which is not to be had here: a small TDS 7.4 server that answers
# System.Data.SqlClient and runs every statement on PostgreSQL. Usage: tds.py PORT DSN
import datetime, re, socketserver, struct, sys, uuid
import psycopg2, psycopg2.extras

psycopg2.extras.register_uuid()
EPOCH = datetime.datetime(1900, 1, 1)
COLLATION = b'\x09\x04\xd0\x00\x34'  # Latin1_General_CI_AS
NVARCHAR = b'\xe7\x40\x1f' + COLLATION  # nvarchar(4000)


def ucs2(text): return text.encode('utf-16-le')
def b_varchar(text): return bytes([len(text)]) + ucs2(text)
def us_varchar(text): return struct.pack('<H', len(text)) + ucs2(text)
def nvarchar(text): return struct.pack('<H', len(ucs2(text))) + ucs2(text)
def done(status, command, count): return b'\xfd' + struct.pack('<HHQ', status, command, count)
def sized(fmt): return lambda value: bytes([struct.calcsize(fmt)]) + struct.pack('<' + fmt, value)


def datetime_value(value):
    time = value - EPOCH
    return b'\x08' + struct.pack('<iI', time.days, round((time.seconds + time.microseconds / 1e6) * 300))


# PostgreSQL type oid: (TDS TYPE_INFO, value writer); other types are sent as nvarchar text
COLUMN_TYPES = {
    2950: (b'\x24\x10', lambda value: b'\x10' + value.bytes_le),
    1114: (b'\x6f\x08', datetime_value),
    700: (b'\x6d\x04', sized('f')), 701: (b'\x6d\x08', sized('d')),
    16: (b'\x68\x01', sized('?')), 23: (b'\x26\x04', sized('i')), 20: (b'\x26\x08', sized('q')),
}
PRELOGIN = (struct.pack('>BHHBHHBHHBHH', 0, 21, 6, 1, 27, 1, 2, 28, 1, 4, 29, 1)
            + b'\xff' + bytes([15, 0, 0, 0, 0, 0]) + b'\x02\x00\x00')  # version, no encryption, no MARS
LOGINACK_BODY = b'\x01\x74\x00\x00\x04' + b_varchar('TDS stand-in') + b'\x0f\x00\x00\x00'
LOGINACK = (b'\xad' + struct.pack('<H', len(LOGINACK_BODY)) + LOGINACK_BODY
            + b'\xe3\x08\x00\x07\x05' + COLLATION + b'\x00')  # and the collation that parameters use


def read_value(data, pos):
    """Reads one RPC parameter's TYPE_INFO and value; gives the value and the position after it."""
    kind = data[pos]
    if kind in (0xe7, 0xef):  # nvarchar, nchar
        size, pos = struct.unpack_from('<H', data, pos + 1)[0], pos + 8
        if size == 0xffff:  # nvarchar(max), sent in chunks
            if data[pos:pos + 8] == b'\xff' * 8:
                return None, pos + 8
            raw, pos = b'', pos + 8
            while struct.unpack_from('<I', data, pos)[0]:
                length = struct.unpack_from('<I', data, pos)[0]
                raw, pos = raw + data[pos + 4:pos + 4 + length], pos + 4 + length
            return raw.decode('utf-16-le'), pos + 4
        length = struct.unpack_from('<H', data, pos)[0]
        if length == 0xffff:
            return None, pos + 2
        return data[pos + 2:pos + 2 + length].decode('utf-16-le'), pos + 2 + length
    length = data[pos + 2]
    raw, pos = data[pos + 3:pos + 3 + length], pos + 3 + length
    if not length:
        return None, pos
    if kind == 0x24:
        return uuid.UUID(bytes_le=raw), pos
    if kind == 0x6f:
        days, ticks = struct.unpack('<iI', raw)
        return EPOCH + datetime.timedelta(days=days, seconds=ticks / 300), pos
    if kind == 0x6d:
        return struct.unpack('<f' if length == 4 else '<d', raw)[0], pos
    return int.from_bytes(raw, 'little', signed=True), pos


class Session(socketserver.BaseRequestHandler):
    def exactly(self, count):
        data = b''
        while len(data) < count:
            chunk = self.request.recv(count - len(data))
            if not chunk:
                raise EOFError
            data += chunk
        return data

    def receive(self):
        kind, data = 0, b''
        while True:
            kind, status, length = struct.unpack('>BBH', self.exactly(8)[:4])
            data += self.exactly(length - 8)
            if status & 1:
                return kind, data

    def send(self, data):
        for start in range(0, max(len(data), 1), 4088):
            chunk = data[start:start + 4088]
            last = start + 4088 >= len(data)
            self.request.sendall(struct.pack('>BBHHBB', 4, last, len(chunk) + 8, 0, 1, 0) + chunk)

    def handle(self):
        self.pg = psycopg2.connect(DSN)
        self.pg.autocommit = True
        try:
            while True:
                kind, data = self.receive()
                if kind == 0x12:
                    self.send(PRELOGIN)
                elif kind == 0x10:
                    self.send(LOGINACK + done(0, 0, 0))
                elif kind == 0x01:  # SQL batch after its ALL_HEADERS
                    self.run(data[struct.unpack_from('<I', data)[0]:].decode('utf-16-le'))
                elif kind == 0x03:
                    self.rpc(data[struct.unpack_from('<I', data)[0]:])
                elif kind == 0x06:  # attention
                    self.send(done(0x20, 0, 0))
        except EOFError:
            self.pg.close()

    def rpc(self, data):
        """sp_executesql: @stmt, @params, then the statement's parameters."""
        pos = 6 if data[:2] == b'\xff\xff' else 4 + 2 * struct.unpack_from('<H', data)[0]
        values = []
        while pos < len(data):
            name = data[pos + 1:pos + 1 + 2 * data[pos]].decode('utf-16-le')
            value, pos = read_value(data, pos + 2 + 2 * data[pos])
            values.append((name.lstrip('@'), value))
        self.run(values[0][1], dict(values[2:]) if len(values) > 2 else None)

    def run(self, sql, parameters=None):
        try:
            with self.pg.cursor() as cursor:
                if parameters is None:
                    cursor.execute(sql)
                else:
                    cursor.execute(re.sub(r'@(\w+)', r'%(\1)s', sql.replace('%', '%%')), parameters)
                if not cursor.description:
                    return self.send(done(0x10, 0, max(cursor.rowcount, 0)))
                columns = [COLUMN_TYPES.get(column.type_code, (NVARCHAR, None)) for column in cursor.description]
                out = b'\x81' + struct.pack('<H', len(columns))
                for column, (type_info, _) in zip(cursor.description, columns):
                    out += b'\0\0\0\0\x01\x00' + type_info + b_varchar(column.name)
                rows = cursor.fetchall()
                for row in rows:
                    out += b'\xd1'
                    for value, (_, write) in zip(row, columns):
                        if write is None:
                            out += b'\xff\xff' if value is None else nvarchar(str(value))
                        else:
                            out += b'\0' if value is None else write(value)
                self.send(out + done(0x10, 0xc1, len(rows)))
        except psycopg2.Error as error:
            body = (struct.pack('<iBB', 50000, 1, 16) + us_varchar(str(error).strip())
                    + b_varchar('TDS stand-in') + b_varchar('') + struct.pack('<i', 1))
            self.send(b'\xaa' + struct.pack('<H', len(body)) + body + done(0x02, 0, 0))


if __name__ == '__main__':
    DSN = sys.argv[2]
    socketserver.ThreadingTCPServer.allow_reuse_address = True
    socketserver.ThreadingTCPServer(('127.0.0.1', int(sys.argv[1])), Session).serve_forever()
