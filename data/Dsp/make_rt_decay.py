#!/usr/bin/env python3
"""Writes BasicEnv/<program><type>.SIM: the front-end simulator's replays of the reverberation time
program (BZ72223 third octaves, 36 bands received; BZ72221 octaves, 12 bands received) for each
SimulationTypeRT, in the format FrontendSimulator reads (16-bit little-endian words; header 0x7c +
timer bits + 2 words, data id + level, footer 0x7d + timer bits). As the other recordings, made with
timer 1 the fast timer and timer 3 the one-second timer, which the simulator trades for the program's
(timer 3 every 5 ms frame, timer 1 every second); timer 0 every 100 ms, timer 2 every 200 ms. Levels are dB/100 before the front end's
correction of 145.15 dB: 1 s at 40 dB, a step to 90 dB, a straight decay of 60 dB per second down to
40 dB, then 2 s at 40 dB (T20 = T30 = 1 s). The simulator stamps the run state into the low byte of
each header and footer word, so the noise generator flag cannot be replayed: both types hold the same
levels. addright.py then adds the right channel (building acoustics measures on it)."""
import os, struct

CORRECTION = 14515
T0, T1, T2, T3 = 0x1000, 0x2000, 0x4000, 0x8000

def level(frame):
    if frame < 200:
        return 4000
    return max(9000 - 30 * (frame - 200), 4000)

def recording(bands):
    words = []
    for frame in range(1000):
        timers = T1 | (T0 if frame % 20 == 0 else 0) | (T2 if frame % 40 == 0 else 0) | (T3 if frame % 200 == 0 else 0)
        value = level(frame) - CORRECTION
        words += [0x7c, timers, 0, 0]
        words += [70, value] * bands             # LeqCPB left, every 5 ms
        if timers & T0:
            words += [64, value] * bands         # InstCPB fast left
            words += [0, value]                  # broadband LInst fast left
        words += [0x7d, timers]
    words += [0x7d, 0x0002]                      # stop footer closing the file, as in the other recordings
    return struct.pack("<%dH" % len(words), *[w & 0xffff for w in words])

folder = os.path.join(os.path.dirname(os.path.abspath(__file__)), "BasicEnv")
for program, bands in (("BZ72223", 36), ("BZ72221", 12)):
    for kind in ("T2Impulse", "T2InterruptedNoise"):
        with open(os.path.join(folder, program + kind + ".SIM"), "wb") as f:
            f.write(recording(bands))
