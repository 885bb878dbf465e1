# Stand-in for the Windows-only content tools: the effect compiler (the GLSL files beside this
# script wrapped as MonoGame OpenGL MGFX), the XACT authoring tool (Rotor.xgs, Wave Bank.xwb and
# Sound Bank.xsb for the cues in cues.txt, all silent) and the video pipeline (DirtySplash.xnb for
# the Video stand-in's reader). Usage: generate.py <output Content folder>
import math, os, struct, sys

HERE = os.path.dirname(os.path.abspath(__file__))
OUT = sys.argv[1]
FX = {'BloomExtract': [('BloomThreshold', 1, 0), ('TextureSampler', 0, 0)],
      'GaussianBlur': [('SampleWeights', 1, 15), ('SampleOffsets', 2, 15), ('TextureSampler', 0, 0)],
      'BloomCombine': [('BloomIntensity', 1, 0), ('BaseIntensity', 1, 0), ('BloomSaturation', 1, 0),
                       ('BaseSaturation', 1, 0), ('BloomSampler', 0, 0), ('BaseSampler', 0, 0)]}


def s7(n):
    b = b''
    while n > 127:
        b += bytes([n & 127 | 128])
        n >>= 7
    return b + bytes([n])


def bstr(s):
    return s7(len(s)) + s.encode()


def write(name, data):
    os.makedirs(os.path.dirname(os.path.join(OUT, name)), exist_ok=True)
    with open(os.path.join(OUT, name), 'wb') as f:
        f.write(data)


def xnb(name, reader, payload):
    body = s7(1) + bstr(reader) + struct.pack('<i', 0) + s7(0) + s7(1) + payload
    write(name, b'XNBd\5\0' + struct.pack('<i', 10 + len(body)) + body)


def mghash(data):
    # MonoGame's Hash.ComputeHash: keys the effect cache and (OR-ed) the linked program cache.
    s32 = lambda h: (h & 0xFFFFFFFF) - ((h >> 31 & 1) << 32)
    h = 2166136261
    for c in data:
        h = (h ^ c) * 16777619 & 0xFFFFFFFF
    h = s32(h + (h << 13))
    h = s32(h ^ (h >> 7))
    h = s32(h + (h << 3))
    h = s32(h ^ (h >> 17))
    return s32(h + (h << 5))


def param(name, cols, n=0):
    if not cols:
        return b'\3\7' + bstr(name) + b'\0' + struct.pack('<iBBii', 0, 0, 0, 0, 0)
    head = struct.pack('<BB', cols > 1, 3) + bstr(name) + b'\0' + struct.pack('<iBB', 0, 1, cols)
    if n:
        return head + struct.pack('<i', n) + param('', cols) * n + struct.pack('<i', 0)
    return head + struct.pack('<ii', 0, 0) + bytes(4 * cols)


# MonoGame keys linked programs by VS hash | PS hash; SpriteBatch's VS and PS hashes are below. A
# clash with them or between these shaders would silently reuse the wrong program.
keys = {0x124FF0E4 | 0xE937EA62}
for fx, params in FX.items():
    glsl = open(os.path.join(HERE, fx + '.glsl'), 'rb').read()
    key = (mghash(glsl) & 0xFFFFFFFF) | 0xE937EA62
    assert key not in keys, fx + '.glsl: program key clash, change the text'
    keys.add(key)
    cb, samplers, ps, size, slot = b'', b'', b'', 0, 0
    for i, (name, cols, n) in enumerate(params):
        ps += param(name, cols, n)
        if cols:
            cb += struct.pack('<iH', i, size)
            size += 16 * max(n, 1)
        else:
            samplers += struct.pack('<4B', 0, slot, slot, 0) + bstr('ps_s%d' % slot) + bytes([i])
            slot += 1
    body = (struct.pack('<i', 1) + bstr('ps_uniforms_vec4') + struct.pack('<hi', size, len(cb) // 6) + cb
            + struct.pack('<iBi', 1, 0, len(glsl)) + glsl + bytes([slot]) + samplers
            + b'\1\0\0' + struct.pack('<i', len(params)) + ps
            + struct.pack('<i', 1) + bstr(fx) + struct.pack('<ii', 0, 1) + bstr('Pass1')
            + struct.pack('<iii', 0, -1, 0) + b'\0\0\0')
    mgfx = b'MGFX\12\0' + struct.pack('<i', mghash(body)) + body + b'MGFX'
    xnb('Shaders/%s.xnb' % fx, 'Microsoft.Xna.Framework.Content.EffectReader, MonoGame.Framework',
        struct.pack('<i', len(mgfx)) + mgfx)

# XACT. Global settings: categories, variables (7 standard, then the game's per-cue ones), and the
# RPC curves Volume (gain = value, in 1/100 dB) and EnginePitch (MonoGame: y/1000 octaves).
cats = ['Global', 'Default', 'Music']
var = [('NumCueInstances', 15, 0, 0, 1024), ('AttackTime', 15, 0, 0, 15000), ('ReleaseTime', 15, 0, 0, 15000),
       ('OrientationAngle', 13, 0, -180, 180), ('DopplerPitchScalar', 13, 1, 0, 4),
       ('SpeedOfSound', 9, 343.5, 0, 1e6), ('Distance', 13, 0, 0, 1e6), ('Volume', 5, 1, 0, 1),
       ('EnginePitch', 5, 0, 0, 1)]
vol = [0, .01, .02, .05] + [i / 10 for i in range(1, 11)]
curves = [(7, 0, [(x, -9600 if x == 0 else 2000 * math.log10(x)) for x in vol]),
          (8, 1, [(0, 0), (1, 1000)])]


def names(items, off):
    text = b''.join(s.encode() + b'\0' for s in items)
    index, o = b'', off + 6 * len(items)
    for s in items:
        index += struct.pack('<IH', o, 0xFFFF)
        o += len(s) + 1
    return index + text


catrec = b''.join(struct.pack('<BHHBHBB', 255, 0, 0, 0, 0xFFFF if i == 0 else 0, 0xB4, 2 + (c == 'Music'))
                  for i, c in enumerate(cats))
varrec = b''.join(struct.pack('<Bfff', f, v, lo, hi) for _, f, v, lo, hi in var)
rpc = b''.join(struct.pack('<HBH', v, len(p), t) + b''.join(struct.pack('<ffB', x, y, 0) for x, y in p)
               for v, t, p in curves)
rpcoff = 77 + len(catrec) + len(varrec)
rpccodes = struct.pack('<II', rpcoff, rpcoff + 5 + 9 * len(curves[0][2]))
catidx = rpcoff + len(rpc)
catblock = names(cats, catidx)
varidx = catidx + len(catblock)
write('Audio/Rotor.xgs', struct.pack('<4sHHHQBHHHHHHHIIIIIIIIIII', b'XGSF', 46, 42, 0, 0, 3, len(cats), len(var),
                                     0, 0, len(curves), 0, 0, 77, 77 + len(catrec), catidx, catidx, varidx,
                                     varidx, catidx + 6 * len(cats), varidx + 6 * len(var), rpcoff,
                                     0xFFFFFFFF, 0xFFFFFFFF)
      + catrec + varrec + rpc + catblock + names([v[0] for v in var], varidx))

# Wave bank: two silent 16-bit mono 8 kHz waves, 0.5 s for one-shot cues (0) and 1 s for looping cues (1).
rate, waves = 8000, [bytes(8000), bytes(16000)]
entries = b''.join(struct.pack('<6I', len(w) // 2 << 4, 1 << 31 | 2 << 23 | rate << 5 | 1 << 2,
                               sum(map(len, waves[:i])), len(w), 0, 0) for i, w in enumerate(waves))
end = 148 + len(entries)
bank = struct.pack('<2I64s4IQ', 0, len(waves), b'Wave Bank', 24, 64, 4, 0, 0)
write('Audio/Wave Bank.xwb', struct.pack('<4s12I', b'WBND', 46, 44, 52, 96, 148, len(entries), end, 0, end, 0,
                                         end, sum(map(len, waves))) + bank + entries + b''.join(waves))

# Sound bank: a simple sound per one-shot cue; a looping cue is a complex sound with one track
# whose PlayWave event has loop count 255 (infinite). Every sound carries both RPC curves.
cues = []
for line in open(os.path.join(HERE, 'cues.txt')):
    cat, mode, *items = line.split()
    cues += [(n, cats.index(cat), mode == 'loop') for n in items]
sounds, offsets = b'', []
for name, cat, loop in cues:
    off = 202 + len(sounds)
    offsets.append(off)
    rpcs = struct.pack('<HB', 11, 2) + rpccodes
    if loop:
        sounds += (struct.pack('<BHBhBHB', 3, cat, 0xB4, 0, 0, 47, 1) + rpcs + struct.pack('<BIHH', 0xB4, off + 30, 0, 0)
                   + struct.pack('<BIHBBHBBHH', 1, 1, 0, 0xFF, 0, 1, 0, 255, 0, 0))
    else:
        sounds += struct.pack('<BHBhBHHB', 2, cat, 0xB4, 0, 0, 23, 0, 0) + rpcs
simple = 202 + len(sounds)
cuenames = b''.join(n.encode() + b'\0' for n, _, _ in cues)
write('Audio/Sound Bank.xsb', struct.pack('<4sHHHQBHHHHBHHHIIIIIIIIII64s64s', b'SDBK', 46, 43, 0, 0, 1, len(cues),
                                          0, 0, len(cues), 1, len(cues), len(cuenames), 0, simple, 0xFFFFFFFF,
                                          simple + 5 * len(cues), 0xFFFFFFFF, 0xFFFFFFFF, 0xFFFFFFFF, 138,
                                          0xFFFFFFFF, 0xFFFFFFFF, 202, b'Sound Bank', b'Wave Bank')
      + sounds + b''.join(struct.pack('<BI', 4, o) for o in offsets) + cuenames)

# Intro video: the Video stand-in's reader reads width, height and duration in seconds.
xnb('DirtySplash.xnb', 'Microsoft.Xna.Framework.Media.VideoReader, RotorStubs', struct.pack('<iif', 1280, 720, 2.0))
