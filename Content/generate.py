#!/usr/bin/env python3
"""Writes Fitba's blank placeholder content that MonoGame's content builder can't make on Linux.

    python3 Content/generate.py        (from anywhere; writes beside this file)

Written, and committed with this script:
  Generated/Shaders/*.xnb   effects: MGFX for OpenGL (MonoGame 3.8.3 reads MGFX version 10, profile 0),
                            each with the parameters and techniques the game sets and GLSL that draws nothing
  Generated/Gfx/**.xnb      models: one bone, one mesh of one degenerate triangle (16-bit indices, BasicEffect
                            without texture); the skinned ones carry a SkinningData tag ("Default Take", 11 bones)
  Generated/Audio/*         XACT: XActProjectFile.xgs, FrontEndSounds.xwb, InGameSounds.xwb, FrontEndBank.xsb,
                            InGameBank.xsb; every cue the game asks for, playing silent 16-bit PCM
  Textures/*.bmp            the blank (white) sources that Content.mgcb builds into every texture name

The formats follow what MonoGame 3.8.3's readers expect: the XNB container (ContentManager/ContentReader),
EffectReader + Effect.ReadEffect + Shader (GLSL), ModelReader with VertexBuffer/IndexBuffer/BasicEffect shared
resources, the game's SkinnedModel.SkinningDataReader (src/SkinnedModel/SkinningData.cs), and the XACT readers
AudioEngine, WaveBank and SoundBank. Python standard library only; the output is the same on every run.
"""
import os
import struct
import zlib

HERE = os.path.dirname(os.path.abspath(__file__))
GEN = os.path.join(HERE, 'Generated')


def write(rel, data, root=GEN):
    path = os.path.join(root, rel)
    os.makedirs(os.path.dirname(path), exist_ok=True)
    with open(path, 'wb') as f:
        f.write(data)


# ---------------------------------------------------------------- binary helpers (little endian, .NET BinaryWriter)

def u8(v): return struct.pack('<B', v)
def i16(v): return struct.pack('<h', v)
def u16(v): return struct.pack('<H', v)
def i32(v): return struct.pack('<i', v)
def u32(v): return struct.pack('<I', v)
def i64(v): return struct.pack('<q', v)
def f32(*v): return struct.pack('<%df' % len(v), *v)
def boolean(v): return b'\x01' if v else b'\x00'


def varint(n):
    """7-bit encoded int, as BinaryReader.Read7BitEncodedInt reads it."""
    out = b''
    while n >= 0x80:
        out += u8((n & 0x7f) | 0x80)
        n >>= 7
    return out + u8(n)


def string(s):
    """BinaryWriter.Write(string): 7-bit length, then UTF-8."""
    b = s.encode('utf-8')
    return varint(len(b)) + b


IDENTITY = (1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1)


def matrix(m=IDENTITY):
    return f32(*m)


def translation(x, y, z):
    return (1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, x, y, z, 1)


# ---------------------------------------------------------------- XNB container

READER = 'Microsoft.Xna.Framework.Content.%s, MonoGame.Framework'


def xnb(readers, primary, shared=()):
    """readers: type reader names (type id i+1); primary/shared: bytes of objects that start with their type id."""
    body = varint(len(readers))
    for r in readers:
        body += string(r) + i32(0)
    body += varint(len(shared)) + primary + b''.join(shared)
    # 'XNB', platform 'd' (DesktopGL), version 5, flags 0 (not compressed, Reach)
    return b'XNBd' + u8(5) + u8(0) + u32(10 + len(body)) + body


# ---------------------------------------------------------------- effects (MGFX for OpenGL)

MGFX = b'MGFX'
MGFX_VERSION = 10
PROFILE_OPENGL = 0

# EffectParameterClass / EffectParameterType
SCALAR, VECTOR, MATRIX, OBJECT = 0, 1, 2, 3
T_INT32, T_SINGLE, T_TEXTURE2D = 2, 3, 7

# GLSL (no #version, as MonoGame's own OpenGL shaders): the vertex lands outside the clip volume and the
# fragment is discarded, so nothing is ever drawn. No attributes, uniforms or samplers are needed.
VS_GLSL = b'void main()\n{\n\tgl_Position = vec4(0.0, 0.0, 2.0, 1.0);\n}\n'
PS_GLSL = b'void main()\n{\n\tdiscard;\n}\n'


def shader(is_vertex, glsl):
    # stage, code, 0 samplers, 0 constant buffers, 0 vertex attributes
    return boolean(is_vertex) + i32(len(glsl)) + glsl + u8(0) + u8(0) + u8(0)


def param_header(cls, typ, name, rows, cols):
    return u8(cls) + u8(typ) + string(name) + string('') + i32(0) + u8(rows) + u8(cols)


def param_value(cls, typ, name, rows, cols, data):
    # no elements, no struct members, then rows*cols floats (OpenGL keeps int and bool as float)
    return param_header(cls, typ, name, rows, cols) + i32(0) + i32(0) + f32(*data)


def param(kind, name, count=0):
    """kind: matrix, vector4, vector2, float, int, texture. count > 0 makes an array of that many."""
    if kind == 'texture':
        assert count == 0
        return param_header(OBJECT, T_TEXTURE2D, name, 0, 0) + i32(0) + i32(0)
    cls, typ, rows, cols, init = {
        'matrix': (MATRIX, T_SINGLE, 4, 4, IDENTITY),
        'vector4': (VECTOR, T_SINGLE, 1, 4, (0, 0, 0, 0)),
        'vector2': (VECTOR, T_SINGLE, 1, 2, (0, 0)),
        'float': (SCALAR, T_SINGLE, 1, 1, (0,)),
        'int': (SCALAR, T_INT32, 1, 1, (0,)),
    }[kind]
    if count == 0:
        return param_value(cls, typ, name, rows, cols, init)
    elements = b''.join(param_value(cls, typ, '', rows, cols, init) for _ in range(count))
    return param_header(cls, typ, name, rows, cols) + i32(count) + elements + i32(0)


def effect(name, params, techniques):
    body = i32(0)                                            # constant buffers
    body += i32(2) + shader(True, VS_GLSL) + shader(False, PS_GLSL)
    body += i32(len(params)) + b''.join(param(*p) for p in params)
    body += i32(len(techniques))
    for t in techniques:
        # one pass: vertex shader 0, pixel shader 1, no blend/depth/rasterizer state of its own
        body += string(t) + i32(0) + i32(1) + string('P0') + i32(0) + i32(0) + i32(1)
        body += boolean(False) + boolean(False) + boolean(False)
    body += MGFX
    # EffectKey: MonoGame caches effects per device by this key, so each effect gets its own
    key = zlib.crc32(name.encode() + body) & 0x7fffffff
    mgfx = MGFX + u8(MGFX_VERSION) + u8(PROFILE_OPENGL) + i32(key) + body
    return xnb([READER % 'EffectReader'], varint(1) + i32(len(mgfx)) + mgfx)


# What the game sets (grep Parameters[" and Techniques[" in src/; sizes from the arrays it passes).
BASE = [('matrix', 'ViewProj'), ('matrix', 'World'), ('matrix', 'TexMat'), ('vector4', 'TintColor'),
        ('texture', 'UserTexture'),
        ('vector4', 'Light1Direction'), ('vector4', 'Light1Color'), ('vector4', 'AmbientColor')]
VFETCH = [('int', 'VertexCount'), ('matrix', 'InstanceTransforms', 58)]   # Renderer.maxInstances
PALETTE = [('vector4', 'Color', 2)]
CROWD = [('texture', 'UserTexture2'), ('matrix', 'TexMat2')]
SKINNED = [('matrix', 'Bones', 11), ('texture', 'Texture'), ('vector4', 'Color', 5), ('float', 'ZOffset')]
ONE = ['Technique1']

EFFECTS = {
    'Basic': (BASE, ONE),
    'BasicLit': (BASE, ONE),
    'BasicNoZ': (BASE, ONE),
    'BasicNoZVCol': (BASE, ONE),
    'BasicPalletizer': (BASE + PALETTE, ONE),
    'BasicPalletizerLit': (BASE + PALETTE, ONE),
    'BasicDepth': (BASE + [('float', 'depthscale')], ONE),
    'Pitch': (BASE + [('texture', 'UserTexture2'), ('texture', 'UserTexture3'), ('matrix', 'TexMat2'),
                      ('matrix', 'TexMat3'), ('vector4', 'DirtBlend')], ONE),
    'CrowdCull': (BASE + CROWD, ONE),
    'BasicVFetch': (BASE + VFETCH, ONE),
    'BasicLitVFetch': (BASE + VFETCH, ONE),
    'BasicNoZVFetch': (BASE + VFETCH, ONE),
    'BasicPalletizerLitVFetch': (BASE + VFETCH + PALETTE, ONE),
    'CrowdCullVFetch': (BASE + VFETCH + CROWD + [('vector4', 'InstanceParams', 44)], ONE),
    'SkinnedModelAll': (BASE + SKINNED, ['SkinnedModelPalTechnique1', 'SkinnedModelPalTechnique2',
                                         'SkinnedModelLitTechniqueCol4', 'SkinnedModelLitTechnique']),
    'SkinnedModelLit': (BASE + SKINNED, ONE),
    'SkinnedModelPalletizerLit': (BASE + SKINNED, ONE),
    'SkinnedModelNormalDepthPalletizer': (BASE + SKINNED, ONE),
    # PlayerRenderer.RenderAnimChars: 5 instances x 11 bones
    'SkinnedModelNormalDepthPalletizerV': (BASE + [('matrix', 'Bones', 55), ('matrix', 'WorldInsts', 5),
                                                   ('int', 'VertexCount'), ('texture', 'Texture'),
                                                   ('vector4', 'Color', 5), ('float', 'ZOffset')], ONE),
    'EdgeDetect': ([('vector2', 'EdgeWidthByRes'), ('texture', 'NormalDepthTexture')], ONE),
    'Basic2DPalletizer': ([('vector4', 'Color', 2)], ['TransformTechnique']),
}


# ---------------------------------------------------------------- models

MODEL_READERS = [READER % r for r in ('ModelReader', 'StringReader', 'VertexBufferReader',
                                      'VertexDeclarationReader', 'IndexBufferReader', 'BasicEffectReader')]
SKINNING_READER = 'SkinnedModel.SkinningDataReader, Fitba'
T_MODEL, T_STRING, T_VB, T_VDECL, T_IB, T_BASICEFFECT, T_SKINNING = 1, 2, 3, 4, 5, 6, 7

# VertexElementFormat / VertexElementUsage
F_VECTOR2, F_VECTOR3, F_VECTOR4, F_BYTE4 = 1, 2, 3, 5
U_POSITION, U_TEXCOORD, U_NORMAL, U_BLENDINDICES, U_BLENDWEIGHT = 0, 2, 3, 6, 7

STATIC_ELEMENTS = [(0, F_VECTOR3, U_POSITION), (12, F_VECTOR3, U_NORMAL), (24, F_VECTOR2, U_TEXCOORD)]
SKINNED_ELEMENTS = STATIC_ELEMENTS + [(32, F_BYTE4, U_BLENDINDICES), (36, F_VECTOR4, U_BLENDWEIGHT)]

# The player skeleton (Z up, metres): every clip animates these 11 bones (PlayerRenderer: NumBonesInModel = 11);
# the referee's card hangs on bone 3 (Code/Game.cs: GetWorldTransforms()[3]).
BONES = [  # (name, parent, offset from parent)
    ('Root', -1, (0, 0, 0)),
    ('Pelvis', 0, (0, 0, 1.0)),
    ('Spine', 1, (0, 0, 0.35)),
    ('RightHand', 2, (0.45, 0, 0.1)),
    ('LeftHand', 2, (-0.45, 0, 0.1)),
    ('Head', 2, (0, 0, 0.3)),
    ('LeftThigh', 1, (-0.12, 0, -0.05)),
    ('LeftShin', 6, (0, 0, -0.45)),
    ('RightThigh', 1, (0.12, 0, -0.05)),
    ('RightShin', 8, (0, 0, -0.45)),
    ('Neck', 2, (0, 0, 0.2)),
]

# Clip lengths in seconds (placeholders: the real animations aren't there)
CLIPS = {
    'Gfx/Players/AnimSkel': 1.0,
    'Gfx/Players/Anims/AnimRun': 0.7,
    'Gfx/Players/Anims/Slide': 0.8,
    'Gfx/Players/Anims/AnimDecked': 1.5,
    'Gfx/Players/Anims/AnimHeader': 0.8,
    'Gfx/Players/Anims/AnimOverHeadKick': 0.9,
    'Gfx/Players/Anims/KeeperDiveLeft': 1.2,
    'Gfx/Players/Anims/KeeperDiveRight': 1.2,
    'Gfx/Players/Anims/animrefcardproxy': 2.0,
}
SKINNED_MESHES = ['AnimBody', 'AnimFeet', 'AnimShorts', 'AnimWhole', 'PlayerWholeFull', 'AnimSocks',
                  'AnimShirtBack', 'AnimHead', 'Hair1', 'Hair2', 'Hair3', 'Hair4', 'Hair5']
STATIC_MODELS = ['Gfx/Ball/Ball2', 'Gfx/Pitch/Tunnel', 'Gfx/Pitch/Skydome', 'Gfx/Pitch/Ground',
                 'Gfx/Pitch/CityScape', 'Gfx/Pitch/CornerFlag', 'Gfx/Pitch/Nets', 'Gfx/Players/RefCard']


def skinning_data(seconds):
    ticks = int(round(seconds * 10_000_000))
    absolute = []
    for name, parent, (x, y, z) in BONES:
        px, py, pz = absolute[parent] if parent >= 0 else (0, 0, 0)
        absolute.append((px + x, py + y, pz + z))
    out = i32(1) + string('Default Take') + i64(ticks)
    # one key per bone at the start and at the end: the bind pose held for the whole clip
    keys = [(b, t) for t in (0, ticks) for b in range(len(BONES))]
    out += i32(len(keys))
    for b, t in keys:
        out += i32(b) + i64(t) + matrix(translation(*BONES[b][2]))
    out += i32(len(BONES)) + b''.join(matrix(translation(*b[2])) for b in BONES)              # bind pose
    out += i32(len(BONES)) + b''.join(matrix(translation(-x, -y, -z)) for x, y, z in absolute)  # inverse
    out += i32(len(BONES)) + b''.join(i32(b[1]) for b in BONES)                              # parents
    return varint(T_SKINNING) + out


def model(skinned, tag_seconds=None):
    elements = SKINNED_ELEMENTS if skinned else STATIC_ELEMENTS
    stride = 52 if skinned else 32
    # one degenerate triangle at the origin: three identical vertices (normal up, bone 0 with full weight)
    vertex = f32(0, 0, 0, 0, 0, 1, 0, 0)
    if skinned:
        vertex += bytes((0, 0, 0, 0)) + f32(1, 0, 0, 0)
    assert len(vertex) == stride

    m = u32(1)                                               # bones
    m += varint(T_STRING) + string('Root') + matrix()
    m += u8(0) + u32(0)                                      # no parent, no children
    m += i32(1)                                              # meshes
    m += varint(T_STRING) + string('Mesh') + u8(1)           # name, parent bone 0
    m += f32(0, 0, 0, 1)                                     # bounding sphere
    m += varint(0)                                           # mesh tag
    m += i32(1)                                              # parts
    m += i32(0) + i32(3) + i32(0) + i32(1)                   # vertex offset, vertices, start index, primitives
    m += varint(0)                                           # part tag
    m += varint(1) + varint(2) + varint(3)                   # shared: vertex buffer, index buffer, effect
    m += u8(1)                                               # root bone 0
    m += skinning_data(tag_seconds) if tag_seconds is not None else varint(0)

    vb = varint(T_VB) + i32(stride) + i32(len(elements))
    for offset, fmt, usage in elements:
        vb += i32(offset) + i32(fmt) + i32(usage) + i32(0)
    vb += u32(3) + vertex * 3
    ib = varint(T_IB) + boolean(True) + i32(6) + u16(0) + u16(1) + u16(2)
    fx = varint(T_BASICEFFECT) + string('')                  # no texture
    fx += f32(1, 1, 1) + f32(0, 0, 0) + f32(0, 0, 0) + f32(16, 1) + boolean(False)

    readers = MODEL_READERS + ([SKINNING_READER] if tag_seconds is not None else [])
    return xnb(readers, varint(T_MODEL) + m, [vb, ib, fx])


# ---------------------------------------------------------------- XACT

SAMPLE_RATE = 8000


def silence(seconds):
    return bytes(int(SAMPLE_RATE * seconds) * 2)            # mono 16-bit


def xgs(categories, variables):
    """AudioEngine settings: categories (name) and variables (name, flags, init, min, max); no RPC, no DSP."""
    header_size = 77
    cats = b''.join(u8(0xff) + u16(0) + u16(0) + u8(0) + u16(0) + u8(0xb4) + u8(0) for _ in categories)
    vars_ = b''.join(u8(f) + f32(i, lo, hi) for _, f, i, lo, hi in variables)
    cat_names = b''.join(c.encode() + b'\0' for c in categories)
    var_names = b''.join(v[0].encode() + b'\0' for v in variables)
    cats_off = header_size
    vars_off = cats_off + len(cats)
    cat_names_off = vars_off + len(vars_)
    var_names_off = cat_names_off + len(cat_names)
    h = b'XGSF' + u16(46) + u16(42) + u16(0) + u32(0) + u32(0) + u8(1)
    h += u16(len(categories)) + u16(len(variables)) + u16(0) + u16(0) + u16(0) + u16(0) + u16(0)
    h += u32(cats_off) + u32(vars_off) + u32(0) + u32(0) + u32(0) + u32(0)
    h += u32(cat_names_off) + u32(var_names_off) + u32(0) + u32(0) + u32(0)
    assert len(h) == header_size
    return h + cats + vars_ + cat_names + var_names


def xwb(bank_name, waves):
    """Wave bank (version 46): PCM entries with 24-byte metadata; the play region holds the samples."""
    version, header_version = 46, 44
    header_size = 4 + 4 + 4 + 5 * 8
    bank_data = u32(0) + u32(len(waves)) + bank_name.encode().ljust(64, b'\0') + u32(24) + u32(64) + u32(4)
    meta_off = header_size + len(bank_data)
    meta = b''
    play = b''
    for pcm in waves:
        fmt = 0 | (1 << 2) | (SAMPLE_RATE << 5) | (2 << 23) | (1 << 31)   # PCM, mono, rate, align 2, 16-bit
        samples = len(pcm) // 2
        meta += u32(samples << 4) + u32(fmt) + u32(len(play)) + u32(len(pcm)) + u32(0) + u32(0)
        play += pcm
    play_off = meta_off + len(meta)
    segments = [(header_size, len(bank_data)), (meta_off, len(meta)), (0, 0), (0, 0), (play_off, len(play))]
    h = b'WBND' + u32(version) + u32(header_version) + b''.join(u32(o) + u32(n) for o, n in segments)
    assert len(h) == header_size
    return h + bank_data + meta + play


def xsb(wave_bank, cues, category):
    """Sound bank: one simple cue per (name, track), each playing that track of the one wave bank."""
    header_size = 4 + 2 + 2 + 2 + 4 + 4 + 1 + 2 * 4 + 1 + 2 * 3 + 4 * 10
    names = b''.join(n.encode() + b'\0' for n, _ in cues)
    simple_off = header_size
    sounds_off = simple_off + 5 * len(cues)
    sound_size = 12
    names_off = sounds_off + sound_size * len(cues)
    banks_off = names_off + len(names)
    simple = b''.join(u8(0) + u32(sounds_off + sound_size * i) for i in range(len(cues)))
    # simple sound: flags 0, category, volume 0 dB, pitch 0, priority, filter, track, wave bank 0
    sounds = b''.join(u8(0) + u16(category) + u8(0xb4) + i16(0) + u8(0) + u16(0) + u16(t) + u8(0)
                      for _, t in cues)
    h = b'SDBK' + u16(46) + u16(43) + u16(0) + u32(0) + u32(0) + u8(1)
    h += u16(len(cues)) + u16(0) + u16(0) + u16(len(cues)) + u8(1) + u16(len(cues)) + u16(len(names)) + u16(0)
    h += u32(simple_off) + u32(0) + u32(names_off) + u32(0) + u32(0) + u32(0) + u32(banks_off)
    h += u32(0) + u32(0) + u32(sounds_off)
    assert len(h) == header_size
    return h + simple + sounds + names + wave_bank.encode().ljust(64, b'\0')


# Every cue the game gets (grep GetCue/PlayCue in src/). Track 0 is short, track 1 long.
INGAME_CUES = ['Bounce', 'CloseShot', 'CrowdAmbient', 'CrowdAmbientFE', 'CrowdComeOn', 'CrowdGoalCeleb',
               'CrowdGoodTackle', 'CrowdMinorClap', 'CrowdOooh', 'CrowdOppFoul', 'DodgyKeeperChant',
               'FullTimeWhistle', 'HalfTimeWhistle', 'HitNet', 'HitPost', 'HitRef', 'Kick', 'MenuBack',
               'MenuChange', 'OppRedCard', 'OppYellowCard', 'OurSubMade', 'OurSubRunningOff', 'ShotSaved',
               'TimeUpShout', 'Whistle']
LONG_CUES = {'CrowdAmbient', 'CrowdAmbientFE'}
PUBLIC_CUE_VAR, RESERVED_CUE_VAR, GLOBAL_PUBLIC = 0x05, 0x0d, 0x01
XACT_VARIABLES = [
    ('SpeedOfSound', GLOBAL_PUBLIC, 343.5, 0.0, 1e6),
    ('Distance', RESERVED_CUE_VAR, 0.0, 0.0, 3.4e38),          # Cue.Apply3D sets these two
    ('OrientationAngle', RESERVED_CUE_VAR, 0.0, -180.0, 180.0),
    ('KickStrength', PUBLIC_CUE_VAR, 0.0, 0.0, 1e6),           # Player, Network: Kick
    ('BounceStrength', PUBLIC_CUE_VAR, 0.0, -1e6, 1e6),        # Ball: Bounce
]


# ---------------------------------------------------------------- blank textures (sources for Content.mgcb)

def bmp_white(w, h):
    """1-bit BMP, every pixel white: the smallest file StbImageSharp (MonoGame's BMP importer) reads."""
    row = ((w + 31) // 32) * 4
    pixels = b'\xff' * (row * h)
    palette = bytes((255, 255, 255, 0)) * 2
    offset = 14 + 40 + len(palette)
    return (b'BM' + u32(offset + len(pixels)) + u16(0) + u16(0) + u32(offset)
            + u32(40) + i32(w) + i32(h) + u16(1) + u16(1) + u32(0) + u32(len(pixels))
            + i32(2835) + i32(2835) + u32(2) + u32(2) + palette + pixels)


def main():
    for name, (params, techniques) in EFFECTS.items():
        write('Shaders/%s.xnb' % name, effect(name, params, techniques))
    for name in STATIC_MODELS:
        write(name + '.xnb', model(False))
    for name in SKINNED_MESHES:
        write('Gfx/Players/%s.xnb' % name, model(True))
    for name, seconds in CLIPS.items():
        write(name + '.xnb', model(True, seconds))

    write('Audio/XActProjectFile.xgs', xgs(['Global', 'Default', 'Music'], XACT_VARIABLES))
    # the intro waits for GardeRaTyped to be seen playing, so it lasts a while
    write('Audio/FrontEndSounds.xwb', xwb('FrontEndSounds', [silence(3.0)]))
    write('Audio/FrontEndBank.xsb', xsb('FrontEndSounds', [('GardeRaTyped', 0)], 1))
    write('Audio/InGameSounds.xwb', xwb('InGameSounds', [silence(0.25), silence(2.0)]))
    write('Audio/InGameBank.xsb', xsb('InGameSounds', [(c, 1 if c in LONG_CUES else 0) for c in INGAME_CUES], 1))

    textures = os.path.join(HERE, 'Textures')
    write('Blank.bmp', bmp_white(4, 4), textures)
    write('TitleText.bmp', bmp_white(1024, 128), textures)     # MenuManager.RenderIntro assumes 1024 wide
    write('MenuBack.bmp', bmp_white(512, 512), textures)       # the menu frame is sized from Gfx/FE/Back


if __name__ == '__main__':
    main()
