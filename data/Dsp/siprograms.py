#!/usr/bin/env python3
"""Makes the front-end simulator's recordings of the sound intensity programs (data/Dsp/BasicEnv/BZ7233*.SIM).

The SI programs send, per CPB id, the bands of the SI range plus the extra bands the SI front end receives
(FrontendSI: bands + 3 in third octaves, bands + 1 in octaves), highest band first: 30 values for the 27
third octaves from 25 Hz, 10 for the 9 octaves from 31.5 Hz. They are made from the CPB recordings of
BZ72223 (33 third octaves) and BZ72221 (11 octaves), with the right channel (addright.py), by keeping the first
30 (10) values of each CPB run; the 1 kHz tone stays at its place from the top. Run from the repository root.
"""
import struct

for source, target, keep in (("BZ72223", "BZ72333", 30), ("BZ72221", "BZ72331", 10)):
    for variant in ("", "CALIB"):
        data = open("data/Dsp/BasicEnv/%s%s.SIM" % (source, variant), "rb").read()
        words = struct.unpack("<%dh" % (len(data) // 2), data)
        out, run, last = [], 0, None
        for i in range(0, len(words) - 1, 2):
            mid = words[i] & 0x7F
            run = run + 1 if mid == last else 1
            last = mid
            if 64 <= mid <= 77 and run > keep:
                continue
            out += words[i:i + 2]
        open("data/Dsp/BasicEnv/%s%s.SIM" % (target, variant), "wb").write(struct.pack("<%dh" % len(out), *out))
        print(target + variant, len(words) // 2, "->", len(out) // 2, "pairs")
