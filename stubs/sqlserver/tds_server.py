#!/usr/bin/env python3
# 替身：代替门店收银系统的 SQL Server（数据库 cyzymis_v7）。
# 只讲 Mono 的 System.Data.SqlClient 需要的那一部分 TDS 7.4 协议：PRELOGIN（不加密）、
# LOGIN7、以 sp_executesql 发来的 RPC。它只认这一种语句：
#     SELECT SUM(列) FROM 表 WHERE 列 >= @a AND 列 <= @b
# 表保存在本文件旁边的 <表名>.csv 里，按两个参数真实地求和，没有行落在区间里时返回 NULL；
# 其他语句一律回答 TDS 错误。
# 用法：python3 tds_server.py 端口 [数据文件夹]   端口为 0 时自选空闲端口；启动后打印所监听的端口。
import csv
import datetime
import decimal
import os
import re
import socketserver
import struct
import sys

DATA_DIR = sys.argv[2] if len(sys.argv) > 2 else os.path.dirname(os.path.abspath(__file__))
QUERY = re.compile(r"^\s*SELECT\s+SUM\((\w+)\)\s+FROM\s+([\w\[\].]+)\s+WHERE\s+(\w+)\s*>=\s*(@\w+)"
                   r"\s+AND\s+(\w+)\s*<=\s*(@\w+)\s*;?\s*$", re.IGNORECASE)


def bvarchar(text):
    data = text.encode("utf-16-le")
    return bytes([len(text)]) + data


def done(token, status, curcmd, count):
    return struct.pack("<BHHQ", token, status, curcmd, count)


def error(message):
    body = struct.pack("<iBB", 50000, 1, 16) + struct.pack("<H", len(message)) + message.encode("utf-16-le")
    body += bvarchar("tds_server") + bvarchar("") + struct.pack("<i", 1)
    return b"\xaa" + struct.pack("<H", len(body)) + body + done(0xFD, 0x0002, 0, 0)


def login_ack():
    envchange_collation = b"\x07" + b"\x05" + bytes.fromhex("0904d00034") + b"\x00"
    envchange_database = b"\x01" + bvarchar("cyzymis_v7") + bvarchar("master")
    ack = b"\x01" + bytes.fromhex("74000004") + bvarchar("Microsoft SQL Server") + bytes.fromhex("0f0007d0")
    return (b"\xe3" + struct.pack("<H", len(envchange_collation)) + envchange_collation
            + b"\xe3" + struct.pack("<H", len(envchange_database)) + envchange_database
            + b"\xad" + struct.pack("<H", len(ack)) + ack + done(0xFD, 0, 0, 0))


def prelogin_response():
    options = [(0x00, bytes.fromhex("0f0007d00000")), (0x01, b"\x02"), (0x02, b"\x00"), (0x03, b""), (0x04, b"\x00")]
    offset = len(options) * 5 + 1
    head, data = b"", b""
    for token, value in options:
        head += struct.pack(">BHH", token, offset + len(data), len(value))
        data += value
    return head + b"\xff" + data


class RpcReader:
    """读取 RPC 请求中的参数：只认 NVARCHAR 与 DATETIMN。"""

    def __init__(self, payload):
        self.data, self.pos = payload, 0

    def take(self, n):
        chunk = self.data[self.pos:self.pos + n]
        self.pos += n
        return chunk

    def unpack(self, fmt):
        return struct.unpack(fmt, self.take(struct.calcsize(fmt)))[0]

    def params(self):
        self.take(self.unpack("<I") - 4)  # ALL_HEADERS
        if self.unpack("<H") != 0xFFFF or self.unpack("<H") != 10:
            raise ValueError("只支持 sp_executesql")
        self.take(2)  # 选项
        values = []
        while self.pos < len(self.data):
            name = self.take(self.unpack("<B") * 2).decode("utf-16-le")
            self.take(1)  # 状态
            values.append((name, self.value(self.unpack("<B"))))
        return values

    def value(self, type_id):
        if type_id == 0xE7:  # NVARCHAR
            max_len = self.unpack("<H")
            self.take(5)  # 排序规则
            if max_len != 0xFFFF:
                length = self.unpack("<H")
                return None if length == 0xFFFF else self.take(length).decode("utf-16-le")
            if self.unpack("<Q") == 0xFFFFFFFFFFFFFFFF:
                return None
            text = b""
            chunk = self.unpack("<I")
            while chunk:
                text += self.take(chunk)
                chunk = self.unpack("<I")
            return text.decode("utf-16-le")
        if type_id == 0x6F:  # DATETIMN
            self.take(1)
            if self.unpack("<B") == 0:
                return None
            days, ticks = struct.unpack("<iI", self.take(8))
            return datetime.datetime(1900, 1, 1) + datetime.timedelta(days=days, milliseconds=ticks * 10 / 3)
        raise ValueError("不支持的参数类型 0x%02X" % type_id)


def run_query(payload):
    values = RpcReader(payload).params()
    statement = values[0][1]
    params = {name.lower(): value for name, value in values[2:]}
    match = QUERY.match(statement or "")
    if not match:
        raise ValueError("不支持的语句: %s" % statement)
    sum_column, table, low_column, low, high_column, high = match.groups()
    table_file = os.path.join(DATA_DIR, table.split(".")[-1].strip("[]") + ".csv")
    low, high = params[low.lower()], params[high.lower()]
    total = None
    with open(table_file, encoding="utf-8") as f:
        for row in csv.DictReader(f):
            if (datetime.datetime.fromisoformat(row[low_column]) >= low
                    and datetime.datetime.fromisoformat(row[high_column]) <= high):
                total = (total or decimal.Decimal(0)) + decimal.Decimal(row[sum_column])
    # 一列 MONEYN 的结果集
    metadata = b"\x81" + struct.pack("<HIH", 1, 0, 0x0001) + b"\x6e\x08" + bvarchar("")
    if total is None:
        row = b"\xd1\x00"
    else:
        money = int(total * 10000)
        row = b"\xd1\x08" + struct.pack("<iI", money >> 32, money & 0xFFFFFFFF)
    return (metadata + row + done(0xFF, 0x0010, 0xC1, 1)
            + b"\x79" + struct.pack("<i", 0) + done(0xFE, 0, 0xE0, 0))


class TdsHandler(socketserver.BaseRequestHandler):
    def read_message(self):
        packet_type, payload = None, b""
        while True:
            header = self.read_exactly(8)
            if header is None:
                return None, None
            packet_type, status, length = struct.unpack(">BBH", header[:4])
            payload += self.read_exactly(length - 8)
            if status & 0x01:
                return packet_type, payload

    def read_exactly(self, n):
        data = b""
        while len(data) < n:
            chunk = self.request.recv(n - len(data))
            if not chunk:
                return None
            data += chunk
        return data

    def send(self, payload):
        self.request.sendall(struct.pack(">BBHHBB", 0x04, 0x01, len(payload) + 8, 0, 1, 0) + payload)

    def handle(self):
        while True:
            packet_type, payload = self.read_message()
            if packet_type is None:
                return
            if packet_type == 0x12:
                self.send(prelogin_response())
            elif packet_type == 0x10:
                self.send(login_ack())
            elif packet_type == 0x03:
                try:
                    self.send(run_query(payload))
                except Exception as ex:
                    self.send(error(str(ex)))
            else:
                self.send(error("不支持的请求类型 0x%02X" % packet_type))


if __name__ == "__main__":
    socketserver.ThreadingTCPServer.allow_reuse_address = True
    server = socketserver.ThreadingTCPServer(("127.0.0.1", int(sys.argv[1])), TdsHandler)
    print("listening on 127.0.0.1:%d" % server.server_address[1], flush=True)
    server.serve_forever()
