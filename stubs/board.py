#!/usr/bin/env python3
"""Stand-in for the board's USB serial bootloader: a pty whose far end is linked under a serial-port name.
It asks for line 0, once a second until a line comes back, then for 1, 2, ...; each line received is appended
to the output file. On END it removes the link, prints how many lines it received and exits.
Usage: board.py OUTPUT [PORT], PORT by default /dev/ttyACM0."""
import os, select, sys, tty

output = sys.argv[1]
port = sys.argv[2] if len(sys.argv) > 2 else '/dev/ttyACM0'
master, slave = os.openpty()
tty.setraw(master)
if os.path.islink(port):
    os.remove(port)
os.symlink(os.ttyname(slave), port)
print('board on', port, flush=True)
count = 0
with open(output, 'ab') as out:
    while True:
        os.write(master, str(count).encode())
        line = b''
        while not line.endswith(b'\r\n'):
            if not select.select([master], [], [], 1)[0]:
                if count == 0 and not line:
                    os.write(master, b'0')
                continue
            line += os.read(master, 1)
        if line == b'END\r\n':
            break
        out.write(line)
        out.flush()
        count += 1
os.remove(port)
print('lines received:', count)
