#!/usr/bin/env python3
"""Stand-in for the network device that the program finds and updates (hardware, not rebuilt here).

One process is one device. UDP 55555: searches on 224.0.0.1, the Update and Erase commands on its
own address; a TFTP server (write requests) on UDP 69; the firmware receiver of the Arm7Update
replacement on TCP 50000, open in bootloader mode after an erase. SIGUSR1 is the reset button.
"""
import argparse
import os
import select
import signal
import socket
import struct
import threading

PORT = 55555
FIRMWARE_PORT = 50000
NAME = b"HM-Sec-Cen"
MODES = {"application": "Application", "update": "Update", "bootloader": "Bootloader"}


class Device:
    def __init__(self, args):
        self.args = args
        self.mode = MODES[args.mode]
        self.firmware = None
        self.search = self.udp(("224.0.0.1", PORT), reuse=True)
        self.command = self.udp((args.ip, PORT))
        self.tftp = self.udp((args.ip, 69))
        signal.signal(signal.SIGUSR1, lambda *_: self.set_mode("Update"))

    @staticmethod
    def udp(address, reuse=False):
        sock = socket.socket(socket.AF_INET, socket.SOCK_DGRAM)
        if reuse:
            sock.setsockopt(socket.SOL_SOCKET, socket.SO_REUSEADDR, 1)
        sock.bind(address)
        return sock

    def set_mode(self, mode):
        self.mode = mode

    def later(self, seconds, action, *args):
        threading.Timer(seconds, action, args).start()

    def answer(self, host):
        text = "Serial:%s\nFirmware:%s\nMode:%s\n" % (self.args.serial, self.args.firmware, self.mode)
        self.command.sendto(text.encode("ascii"), (host, PORT))

    def on_datagram(self, data, sender):
        data = data.rstrip(b"\0")
        if data == b"Search " + NAME:
            self.answer(sender[0])
        elif data == b"Update " + NAME and self.mode in ("Application", "Update"):
            self.later(1.0, self.set_mode, "Bootloader")
        elif data == b"Erase " + NAME and self.mode == "Bootloader":
            self.erase(sender[0], 0)

    def erase(self, host, percent):
        # Every half second one step, sent unasked; 100% is held for four polls, then Bootloader.
        if percent <= 100:
            self.set_mode("%d%% erased" % percent)
            self.answer(host)
            self.later(0.5, self.erase, host, percent + 20)
        else:
            self.later(2.0, self.erased)

    def erased(self):
        if not self.firmware:
            self.firmware = socket.create_server((self.args.ip, FIRMWARE_PORT))
        self.set_mode("Bootloader")

    def store(self, name, data):
        with open(os.path.join(self.args.dir, os.path.basename(name)), "wb") as file:
            file.write(data)

    def receive_file(self, request, client):
        # RFC 1350 write request, octet mode: ACK 0, then DATA blocks of 512 bytes, each acknowledged.
        opcode = struct.unpack("!H", request[:2])[0]
        name = request[2:].split(b"\0")[0].decode("ascii")
        sock = self.udp((self.args.ip, 0))
        sock.settimeout(5)
        if opcode != 2:
            sock.sendto(struct.pack("!HH", 5, 4) + b"Only write requests\0", client)
            return
        data, block = b"", 0
        while True:
            sock.sendto(struct.pack("!HH", 4, block), client)
            if block and len(packet) < 516:
                break
            try:
                packet, sender = sock.recvfrom(516)
            except socket.timeout:
                return
            if sender == client and packet[:4] == struct.pack("!HH", 3, (block + 1) & 0xFFFF):
                data += packet[4:]
                block += 1
        self.store(name, data)
        sock.close()

    def receive_firmware(self, conn):
        with conn, conn.makefile("rb") as stream:
            name = stream.readline().decode("ascii").strip()
            length = int(stream.readline())
            image = stream.read(length)
            if len(image) != length:
                return
            self.store(name, image)
            conn.sendall(b"OK\n")
        self.later(1.0, self.set_mode, "Application")

    def run(self):
        while True:
            # The firmware receiver listens only in bootloader mode after an erase.
            if self.firmware and self.mode != "Bootloader":
                self.firmware.close()
                self.firmware = None
            listening = [self.search, self.command, self.tftp] + ([self.firmware] if self.firmware else [])
            ready = select.select(listening, [], [], 0.5)[0]
            for sock in ready:
                if sock is self.tftp:
                    request, client = sock.recvfrom(516)
                    if self.mode in ("Application", "Update"):
                        threading.Thread(target=self.receive_file, args=(request, client), daemon=True).start()
                elif sock is self.firmware:
                    threading.Thread(target=self.receive_firmware, args=(sock.accept()[0],), daemon=True).start()
                else:
                    self.on_datagram(*sock.recvfrom(512))


if __name__ == "__main__":
    parser = argparse.ArgumentParser(description=__doc__.splitlines()[0])
    parser.add_argument("--ip", required=True)
    parser.add_argument("--serial", required=True)
    parser.add_argument("--firmware", required=True)
    parser.add_argument("--mode", choices=MODES, default="application")
    parser.add_argument("--dir", required=True)
    args = parser.parse_args()
    os.makedirs(args.dir, exist_ok=True)
    Device(args).run()
