#!/usr/bin/env python3
# Stand-in for the GeIdea card terminal, a device that is not rebuilt here. It opens a
# pseudo-terminal, links its serial end at the path given (the port Config Port saves) and
# answers each request line {"Amount": "..."} with one JSON line until it is ended.
import json, os, pty, sys, tty

master, slave = pty.openpty()
tty.setraw(slave)
os.symlink(os.ttyname(slave), sys.argv[1])
print("terminal ready on " + sys.argv[1], flush=True)
pending = b""
while True:
    pending += os.read(master, 1024)
    while b"\n" in pending:
        line, pending = pending.split(b"\n", 1)
        amount = json.loads(line)["Amount"]
        try:
            approved = float(amount) > 0
        except ValueError:
            approved = False
        answer = {"approved": approved, "reason": "Approved" if approved else "Invalid amount", "amount": amount}
        os.write(master, json.dumps(answer).encode() + b"\n")
