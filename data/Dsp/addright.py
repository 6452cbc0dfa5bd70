#!/usr/bin/env python3
"""Adds the right channel to the front-end simulator's recordings (data/Dsp/BasicEnv/*.SIM).

A recording is the DSP result stream as the splitters read it: little-endian 16-bit words in
(id, value) pairs, the id in the low 7 bits of the first word. Ids 0-31 are the left broadband
results (L1, L2), 32-63 the right ones (R1, R2), 64-70 the left CPB spectra and 71-77 the right CPB
spectra (in SI the right CPB ids carry the intensity, bit 7 of the id word its sign); 124/125 are the
header/footer of each timer frame (the pair after a header belongs to it). The recordings were made with the left channel
only, the one that the SLM, CPB, logging and NMT templates measure; building acoustics reads the right one (dual-channel
BA both). This script copies every left result within its frame to the matching right id (id + 32 for the
broadband, id + 7 for the CPB spectra) with the level lowered by 3 dB (flags, 0, and "no value", -32768, stay), so that a second channel and
an intensity spectrum (pressure 3 dB above intensity, flowing away from the probe) are replayed. The calibrator recordings (*CALIB)
get the right channel at the left's level: a calibration runs on one channel with the front end stacked on it, both halves
measuring the calibrator's microphone, and building acoustics reads the stacked channel from the right ids.
Run from the repository root on the left-only recordings (those of commit 47335ce); a recording that already holds
right-channel ids is left as it is.
"""
import glob, struct

DROP = 300  # dB/100

for path in sorted(glob.glob("data/Dsp/BasicEnv/BZ7222[1-4]*.SIM")):
    if "_" in path.rsplit("/", 1)[1]:
        continue  # FFT recordings have their own layout
    drop = 0 if path.endswith("CALIB.SIM") else DROP
    data = open(path, "rb").read()
    words = list(struct.unpack("<%dh" % (len(data) // 2), data))
    pairs = [(words[i], words[i + 1]) for i in range(0, len(words) - 1, 2)]
    if any(32 <= (w & 0x7F) <= 63 or 71 <= (w & 0x7F) <= 77 for w, _ in pairs):
        continue
    out, right, afterHeader = [], [], False
    for w, v in pairs:
        mid = w & 0x7F
        if afterHeader:  # the pair after a header belongs to the header
            afterHeader = False
            out.append((w, v))
            continue
        afterHeader = mid == 124
        if mid == 125:  # footer: the frame's right results go just before it
            out.extend(right)
            right = []
        out.append((w, v))
        if mid < 32:
            right.append(((w & ~0x7F) | (mid + 32), v if v in (0, -32768) else v - drop))
        elif 64 <= mid <= 70:
            right.append(((w & ~0x7F) | (mid + 7), v if v in (0, -32768) else v - drop))
    out.extend(right)
    flat = [x for p in out for x in p]
    open(path, "wb").write(struct.pack("<%dh" % len(flat), *flat))
    print(path, len(pairs), "->", len(out), "pairs")
