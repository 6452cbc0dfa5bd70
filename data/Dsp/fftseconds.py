#!/usr/bin/env python3
"""Gives the FFT recordings of the front-end simulator (data/Dsp/BasicEnv/BZ72221_*.SIM) one timer3 a second.

An FFT recording is a loop of frames: timer frames (header 124, results, footer 125) and FFT frames (0xF9,
its length, time, block number, spectrum number, ..., the spectrum), then the stop footer. The FFT front end
(059) sets timer2 to 100 ms, timer3 and the FFT frames to 1000 ms; SplitterFFT reads bit 0x4000 of a header
or footer as timer2 and 0x8000 as timer3 (the one-second timer that the FFT's Leq averager and so its elapsed
time count, and on which the calibration reads the ten 100 ms Leqs of the second). The FFT simulator
sleeps 100 ms for each frame it hands out and changes its state after a timer3 footer or an FFT frame. This
script lays each recording out anew from its first timer frame and its first FFT frame: five seconds, each
ten timer frames (timer2 in each, timer3 in the tenth) and an FFT frame numbered with the second (1 to 5),
then the stop footer, marked stopped (2) as the simulator hands it out at a stop. Run from the repository
root; running it again gives the same files.
"""
import glob, struct

SECONDS, TIMERS = 5, 10  # 10 x 100 ms a second

for path in sorted(glob.glob("data/Dsp/BasicEnv/BZ72221_*.SIM")):
    data = open(path, "rb").read()
    words = list(struct.unpack("<%dH" % (len(data) // 2), data))
    i, footer = 0, None
    while words[i] != 0xF9:  # the first timer frame, up to its FFT frame
        if words[i] & 0x7F == 125 and footer is None:
            footer = i
        i += 4 if words[i] & 0x7F == 124 else 2
    fft = i
    end = fft + ((((words[fft + 3] & 0xFF) << 8) | words[fft + 2]) << 1) + 4
    stop = [words[-2], 2]
    out = []
    for k in range(1, SECONDS + 1):
        for t in range(1, TIMERS + 1):
            timer = words[:footer + 2]
            bits = 0xC000 if t == TIMERS else 0x4000
            for at in (1, footer + 1):
                timer[at] = (timer[at] & ~0xF000) | bits
            out += timer
        frame = words[fft:end]
        frame[6] = frame[8] = k  # block and spectrum number
        out += frame
    out += stop
    open(path, "wb").write(struct.pack("<%dH" % len(out), *out))
