#!/usr/bin/env python3
"""Gives the FFT recordings of the front-end simulator (data/Dsp/BasicEnv/BZ72221_*.SIM) one timer3 a second.

An FFT recording is a loop of frames: a timer frame (header 124, results, footer 125) followed by an FFT
frame (0xF9, its length, time, block number, spectrum number, ..., the spectrum), then the stop footer. The
FFT simulator (060) sleeps 100 ms for each frame it hands out, so one timer frame and its FFT frame take
200 ms. SplitterFFT reads bit 0x4000 of a header or footer as timer2 and 0x8000 as timer3 (the one-second
timer that the FFT's Leq averager and so its elapsed time count). This script lays each recording out anew
from its first timer and FFT frame: five of them (one second), numbered 1 to 5, timer2 in each and timer3
in the fifth only, then the stop footer, marked stopped (2) as the simulator hands it out at a stop. Run from the
repository root; running it again gives the same files.
"""
import glob, struct

CYCLES = 5  # 5 x 200 ms

for path in sorted(glob.glob("data/Dsp/BasicEnv/BZ72221_*.SIM")):
    data = open(path, "rb").read()
    words = list(struct.unpack("<%dH" % (len(data) // 2), data))
    i, footer = 0, None
    while words[i] != 0xF9:  # the first timer frame, up to its FFT frame
        if words[i] & 0x7F == 125:
            footer = i
        i += 4 if words[i] & 0x7F == 124 else 2
    fft = i
    end = fft + ((((words[fft + 3] & 0xFF) << 8) | words[fft + 2]) << 1) + 4
    stop = [words[-2], 2]
    out = []
    for k in range(1, CYCLES + 1):
        cycle = words[:end]
        bits = 0xC000 if k == CYCLES else 0x4000
        for at in (1, footer + 1):
            cycle[at] = (cycle[at] & ~0xF000) | bits
        cycle[fft + 6] = cycle[fft + 8] = k  # block and spectrum number
        out += cycle
    out += stop
    open(path, "wb").write(struct.pack("<%dH" % len(out), *out))
