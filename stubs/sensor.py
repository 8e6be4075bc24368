#!/usr/bin/env python3
"""Stand-in for an SDI-12 sensor on a serial line (a device that is not on this machine).

Makes a pseudo-terminal and links the program's end of it at a port name that Mono lists
(/dev/ttyUSB0 unless a path is given; the link is removed when it stops). It reads commands up
to "!" and answers them for its current address (0 at start), each reply ending in CR LF and sent
as fast as a 1200-baud line carries it:
?! and a! -> a; aI! -> identification; aAb! -> b (now answers to b); aM! -> a0053, then the
service request a once the measurement is done, after about a second; aC! -> a00203; aD0! -> a
and the values of the last measurement. With "ready" after the path, measurements are ready at once:
aM! -> a0003 and aC! -> a00003, with no service request. Other commands, and commands for another
address, get no reply. Prints each command it reads and each reply.
"""
import os
import random
import signal
import sys
import threading
import time
import tty

link = sys.argv[1] if len(sys.argv) > 1 else "/dev/ttyUSB0"
ready = sys.argv[2:3] == ["ready"]
address = "0"
values = []


def reply(text):
    """Sends text and CR LF at the pace of a 1200-baud line: a character every 10 bits."""
    print("reply: " + text, flush=True)
    for byte in (text + "\r\n").encode("ascii"):
        time.sleep(10 / 1200)
        os.write(master, bytes([byte]))


def measure(count):
    """Reads count values: a temperature, a humidity and a pressure, each with its sign."""
    readings = [random.uniform(-10.0, 40.0), random.uniform(0.0, 100.0), random.uniform(900.0, 1100.0)]
    return ["%+.2f" % v for v in readings[:count]]


def answer(command):
    global address, values
    if command == "?!":
        return reply(address)
    if not command.startswith(address):
        return
    body = command[1:-1]
    if body == "":
        reply(address)
    elif body == "I":
        reply(address + "13" + "STANDIN " + "SDI12S" + "100")
    elif len(body) == 2 and body[0] == "A" and body[1].isalnum() and body[1].isascii():
        address = body[1]
        reply(address)
    elif body == "M":
        values = measure(3)
        reply(address + ("000" if ready else "005") + "3")
        if not ready:
            threading.Timer(1.0, reply, [address]).start()
    elif body == "C":
        values = measure(3)
        reply(address + ("000" if ready else "002") + "03")
    elif body == "D0":
        reply(address + "".join(values))


def stop(signum, frame):
    sys.exit(0)


master, slave = os.openpty()
tty.setraw(slave)
if os.path.islink(link):
    os.remove(link)
os.symlink(os.ttyname(slave), link)
signal.signal(signal.SIGTERM, stop)
signal.signal(signal.SIGINT, stop)
print("sensor at " + link, flush=True)
try:
    received = ""
    while True:
        received += os.read(master, 256).decode("ascii", "replace")
        while "!" in received:
            command, received = received.split("!", 1)
            command = command.lstrip("\0") + "!"
            print("command: " + command, flush=True)
            answer(command)
finally:
    os.remove(link)
