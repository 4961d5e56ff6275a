#!/usr/bin/env python3
"""Stand-in for the Wi-Fi module on the far end of the serial adapter.

A plain stand-in, not the module's firmware: it opens a pseudo-terminal, links its slave end at
the path given on the command line (a /dev/ttyUSB* path, which Mono lists as a port) and answers
the commands the update tool sends: its prompts (inc> for the firmware, sf > for the serial flash
loader, ROM> for the mask ROM), the reset into the loader, XMODEM receive into a flash kept in
memory, mem dump, the power save mode and the MAC address (in the firmware only: the loader
answers the mib commands with an error). It prints each command and each image it writes to its
own output.

    python3 stubs/module.py /dev/ttyUSB0 [--mode inc|sf] [--psmode 0|1|2] [--mac 00:11:22:33:44:55]
"""
import argparse
import os
import pty
import re
import select
import signal
import sys
import time
import tty

SOH, STX, EOT, ACK, NAK = 0x01, 0x02, 0x04, 0x06, 0x15
BANK_ADDRESS = {0: 0x50000000, 1: 0x50004000, 2: 0x50204000}
ROM_ADDRESS = 0x50000000
PSMODE_NAME = {0: "active", 1: "auto", 2: "power save"}
PROMPT = {"inc": "\ninc> ", "sf": "\nsf > ", "rom": "\r\nROM> "}
BOOT_WAIT = 1.5


def crc16(data):
    """The XMODEM CRC-16: polynomial 0x1021, initial value 0."""
    crc = 0
    for byte in data:
        crc ^= byte << 8
        for _ in range(8):
            crc = ((crc << 1) ^ 0x1021) if crc & 0x8000 else crc << 1
            crc &= 0xFFFF
    return crc


class Module:
    def __init__(self, mode, psmode, mac):
        self.mode = mode            # inc, sf, rom, boot (the loader's wait) or xmodem
        self.line_mode = mode       # the mode a transfer returns to
        self.psmode = psmode
        self.mac = mac.lower()
        self.flash = {}
        self.bank = 2
        self.line = ""
        self.output = bytearray()
        self.boot_until = 0.0
        self.next_c = 0.0
        self.packet = bytearray()
        self.image = bytearray()
        self.block = 1
        self.image_address = 0

    def log(self, text):
        print(text, flush=True)

    def say(self, text):
        self.output += text.encode("ascii")

    def end(self):
        return "\r\n" if self.mode == "rom" else "\n"

    def prompt(self):
        self.say(PROMPT[self.mode])

    # ---- input -------------------------------------------------------------------------------

    def feed(self, data):
        for byte in data:
            if self.mode == "xmodem":
                self.receive(byte)
            elif self.mode == "boot":
                if byte == 0x0D:
                    self.mode = "sf"
                    self.log("boot: sf")
                    self.prompt()
            elif byte == 0x08:
                if self.line == "":
                    self.mode = "rom"
                    self.log("power reset: rom")
                    self.prompt()
                else:
                    self.line = self.line[:-1]
            elif byte in (0x0D, 0x0A):
                line, self.line = self.line.strip(), ""
                self.command(line)
            else:
                self.line += chr(byte)

    def tick(self, now):
        if self.mode == "boot" and now >= self.boot_until:
            self.mode = "inc"
            self.log("boot: inc")
            self.say("firmware started" + self.end())
            self.prompt()
        elif self.mode == "xmodem" and self.block == 1 and not self.packet and now >= self.next_c:
            self.output.append(ord("C"))
            self.next_c = now + 1.0

    # ---- commands ----------------------------------------------------------------------------

    def command(self, line):
        if line == "":
            self.prompt()
            return
        self.log("command: " + line)
        self.say(line + self.end())
        words = line.split()
        reply = None
        if line in ("debug fd off", "debug echo off", "debug 0", "flash xdelay 1") or words[:2] == ["uart", "baud"]:
            reply = []
        elif words[0] == "select" and len(words) == 2 and words[1] in ("0", "1", "2"):
            self.bank = int(words[1])
            reply = []
        elif line == "flash xmodem":
            self.start_xmodem()
            return
        elif line in ("debug reset", "reset 1"):
            self.reboot()
            return
        elif words[:2] == ["mem", "dump"] and len(words) >= 4 and re.fullmatch(r"[0-9A-Fa-f]{1,8} [0-9]+", " ".join(words[2:4])):
            reply = self.dump(int(words[2], 16), int(words[3]))
        elif words[:2] == ["iwconfig", "psmode"] and words[2:] in ([], ["0"], ["1"], ["2"], ["99"]):
            reply = self.iwconfig_psmode(words[2:])
        elif line == "mib mac read" and self.mode == "inc":
            reply = ["MAC addr: " + self.mac]
        elif words[:3] == ["mib", "mac", "write"] and len(words) == 4 and self.mode == "inc":
            self.mac = words[3].lower()
            reply = ["MAC addr: " + self.mac]
        if reply is None:
            self.say("Error: unknown command" + self.end())
        else:
            for text in reply + ["OK"]:
                self.say(text + self.end())
        self.prompt()

    def dump(self, address, length):
        lines = []
        for start in range(address, address + length, 16):
            count = min(16, address + length - start)
            values = " ".join("%02X" % self.flash.get(start + i, 0xFF) for i in range(count))
            lines.append("%08X: %s" % (start, values))
        return lines

    def iwconfig_psmode(self, values):
        if values == ["99"]:
            return ["psmode : " + PSMODE_NAME[self.psmode]]
        self.psmode = int(values[0]) if values else 0
        return []

    def reboot(self):
        self.log("reset")
        self.say("boot: press Enter for the serial flash loader" + self.end())
        self.mode = "boot"
        self.boot_until = time.monotonic() + BOOT_WAIT

    # ---- XMODEM receive ----------------------------------------------------------------------

    def start_xmodem(self):
        self.line_mode = self.mode
        if self.mode == "rom":
            self.image_address = ROM_ADDRESS
        elif self.mode == "sf":
            self.image_address = BANK_ADDRESS[self.bank]
        else:
            self.image_address = BANK_ADDRESS[2]
        self.mode = "xmodem"
        self.packet = bytearray()
        self.image = bytearray()
        self.block = 1
        self.next_c = 0.0

    def receive(self, byte):
        if not self.packet:
            if byte == EOT:
                self.output.append(ACK)
                self.write_image()
            elif byte in (SOH, STX):
                self.packet.append(byte)
            return
        self.packet.append(byte)
        size = 128 if self.packet[0] == SOH else 1024
        if len(self.packet) < size + 5:
            return
        packet, self.packet = self.packet, bytearray()
        number, data = packet[1], packet[3:3 + size]
        good = number ^ packet[2] == 0xFF and crc16(data) == (packet[-2] << 8 | packet[-1])
        if good and number == self.block & 0xFF:
            self.image += data
            self.block += 1
            self.output.append(ACK)
        elif good and number == (self.block - 1) & 0xFF:
            self.output.append(ACK)
        else:
            self.output.append(NAK)

    def write_image(self):
        for i, byte in enumerate(self.image):
            self.flash[self.image_address + i] = byte
        self.log("image: address 0x%08X, length %d" % (self.image_address, len(self.image)))
        self.mode = self.line_mode
        self.prompt()


def send(fd, data):
    """Writes to the pseudo-terminal; what nobody reads within a second is dropped, as on a line."""
    while data:
        try:
            data = data[os.write(fd, data):]
        except BlockingIOError:
            if not select.select([], [fd], [], 1.0)[1]:
                return


def main():
    parser = argparse.ArgumentParser(description="Stand-in for the Wi-Fi module on a pseudo-terminal.")
    parser.add_argument("path", help="where the port is linked, e.g. /dev/ttyUSB0")
    parser.add_argument("--mode", choices=["inc", "sf"], default="inc")
    parser.add_argument("--psmode", type=int, choices=[0, 1, 2], default=0)
    parser.add_argument("--mac", default="00:11:22:33:44:55")
    args = parser.parse_args()

    master, slave = pty.openpty()
    tty.setraw(slave)
    os.set_blocking(master, False)
    if os.path.lexists(args.path):
        os.remove(args.path)
    os.symlink(os.ttyname(slave), args.path)
    signal.signal(signal.SIGTERM, lambda *_: sys.exit(0))
    module = Module(args.mode, args.psmode, args.mac)
    module.log("ready: %s (%s mode)" % (args.path, args.mode))
    try:
        while True:
            if select.select([master], [], [], 0.05)[0]:
                data = os.read(master, 65536)
                # A burst of commands is taken whole, so its replies leave in one write.
                while select.select([master], [], [], 0.005)[0]:
                    data += os.read(master, 65536)
                module.feed(data)
            module.tick(time.monotonic())
            if module.output:
                send(master, bytes(module.output))
                module.output = bytearray()
    except KeyboardInterrupt:
        pass
    finally:
        os.remove(args.path)


if __name__ == "__main__":
    main()
