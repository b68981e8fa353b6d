#!/usr/bin/python3
"""Generates the placeholder content under Content/. Run from the repo root:
    /usr/bin/python3 tools/make_content.py
Needs python3-pil, fonts-dejavu-core and vorbis-tools (oggenc); output is deterministic.
Writes textures as plain .png (MonoGame loads one when no .xnb exists) and hand-written .xnb
files: SpriteSheet (stubs/SpriteSheet.cs layout; texture <stem>_sheet.png beside it), SpriteFont,
SoundEffect (silent), Song (+ silent .ogg) and Effect (MGFX 10, OpenGL, GLSL pixel shader).
Besides the fixed assets of the code it scans Content/Config/**/*.xml for sprite sheets
(<SpriteSheet file>, <Animation spriteSheet|sprite endFrame>), textures (<CollisionMapSprite>,
layer <BackgroundSprite>, <Tile sprite>, Property PowerupSprite), sounds (Property names ending
in Sound/Sounds) and songs (<Music>); re-run it whenever those files change."""
import colorsys, functools, glob, io, os, shutil, struct, subprocess, wave, zlib
import xml.etree.ElementTree as ET
from PIL import Image, ImageDraw, ImageFont

C = 'Content'
made = {}  # asset name -> 'tex' | 'sheet' | ..., to catch an asset loaded as two types


def out(name, ext, kind):
    name = name.replace('\\', '/')
    if made.setdefault(name, kind) != kind:
        print('WARNING: %s is used both as %s and as %s' % (name, made[name], kind))
    p = os.path.join(C, name + ext)
    os.makedirs(os.path.dirname(p), exist_ok=True)
    return p


@functools.lru_cache(None)
def font(size, bold=True):
    return ImageFont.truetype('/usr/share/fonts/truetype/dejavu/DejaVuSans%s.ttf' % ('-Bold' if bold else ''), size)


def hue(name, v=0.85):
    return tuple(int(c * 255) for c in colorsys.hsv_to_rgb(zlib.crc32(name.encode()) % 360 / 360, 0.6, v))


def dark(col, a=255):
    return tuple(c * 11 // 20 for c in col[:3]) + (a,)


def fit(d, box, s, fill=(255, 255, 255, 255), stroke=0, bold=True, size=120):
    """Draws s (may hold newlines) centred in box = (x, y, w, h), as large as fits."""
    x, y, w, h = box
    while True:
        f = font(size, bold)
        l, t, r, b = d.multiline_textbbox((0, 0), s, font=f, align='center', stroke_width=stroke)
        if size <= 6 or (r - l <= w and b - t <= h):
            break
        size -= 1 if size < 30 else 3
    d.multiline_text((x + (w - r - l) / 2, y + (h - b - t) / 2), s, font=f, fill=fill, align='center',
                     stroke_width=stroke, stroke_fill=(0, 0, 0, 255))


def png(name, im):
    im.save(out(name, '.png', 'tex'))


def tex(name, w, h, label='', col=None, alpha=255):
    """A flat coloured rectangle with a 2px darker border and an optional label."""
    col = col or hue(name)
    im = Image.new('RGBA', (w, h), col + (alpha,))
    d = ImageDraw.Draw(im)
    d.rectangle((0, 0, w - 1, h - 1), outline=dark(col, alpha), width=2)
    if label:
        fit(d, (4, 4, w - 8, h - 8), label, stroke=max(1, min(w, h) // 40))
    png(name, im)


def screen(name, title, body='', tbox=(80, 50, 1120, 100), bbox=(120, 240, 1040, 400)):
    im = Image.new('RGBA', (1280, 720), (24, 28, 48, 255))
    d = ImageDraw.Draw(im)
    d.rectangle((0, 0, 1279, 719), outline=hue(name), width=10)
    fit(d, tbox, title, (255, 220, 80, 255), 3)
    fit(d, bbox, body, stroke=2, size=56)
    return im, d


# ---- XNB container -------------------------------------------------------------------------
def s7(n):
    b = b''
    while n >= 0x80:
        b += bytes([n & 0x7f | 0x80])
        n >>= 7
    return b + bytes([n])


def sstr(s):
    b = s.encode()
    return s7(len(b)) + b


def i32(*v):
    return struct.pack('<%di' % len(v), *v)


def xnb(name, kind, readers, body):
    data = s7(len(readers)) + b''.join(sstr(r) + i32(0) for r in readers) + s7(0) + s7(1) + body
    with open(out(name, '.xnb', kind), 'wb') as f:
        f.write(b'XNBd\x05\x00' + i32(len(data) + 10) + data)


R = 'Microsoft.Xna.Framework.Content.'


def sheet_xnb(name, im, rects):
    stem = name.replace('\\', '/').rsplit('/', 1)[-1] + '_sheet'
    png(os.path.join(os.path.dirname(name), stem), im)
    xnb(name, 'sheet', ['SpriteSheetRuntime.SpriteSheetReader, LADGame'],
        sstr(stem) + i32(len(rects)) + b''.join(i32(*r) for r in rects))


def sheet(name, n, w, h, alpha=255):
    """n frames of w x h, frame i at x = 2i: flat colour, 2px darker border, darker stripes
    that move 2px left per frame so animation stepping is visible."""
    col, W = hue(name), w + 2 * (n - 1)
    im = Image.new('RGBA', (W, h), col + (alpha,))
    d = ImageDraw.Draw(im)
    period = max(16, w // 4 * 2)
    for x in range(w // 2 + n - 1, -period, -period):
        d.rectangle((x, 2, x + 5, h - 3), fill=dark(col, alpha))
    for x in range(w // 2 + n - 1 + period, W, period):
        d.rectangle((x, 2, x + 5, h - 3), fill=dark(col, alpha))
    d.rectangle((0, 0, W - 1, h - 1), outline=dark(col, alpha), width=2)
    sheet_xnb(name, im, [(2 * i, 0, w, h) for i in range(n)])


def spritefont(name, size, bold=True, chars=range(32, 127), special={}):
    f = font(size, bold)
    asc, desc = f.getmetrics()
    line, cells = asc + desc, []
    for c in map(chr, chars):
        if c in special:
            g = special[c]
            cells.append((c, g, 0, g.width, g.width))
            continue
        l, t, r, b = f.getbbox(c, anchor='la')
        l, r = min(l, 0), max(r, l + 1)
        g = Image.new('RGBA', (r - l, line), (255, 255, 255, 0))
        ImageDraw.Draw(g).text((-l, 0), c, font=f, fill=(255, 255, 255, 255), anchor='la')
        cells.append((c, g, l, r - l, round(f.getlength(c))))
    W, x, y, rowh, rects = 1024 if size > 30 else 512, 1, 1, 0, []
    for c, g, *_ in cells:
        if x + g.width + 1 > W:
            x, y, rowh = 1, y + rowh + 1, 0
        rects.append((x, y, g.width, g.height))
        x, rowh = x + g.width + 1, max(rowh, g.height)
    atlas = Image.new('RGBA', (W, y + rowh + 1), (0, 0, 0, 0))
    for (c, g, *_), r in zip(cells, rects):
        atlas.paste(g, r[:2])
    px = atlas.convert('RGBa').tobytes()  # premultiplied alpha
    body = s7(2) + i32(0, atlas.width, atlas.height, 1, len(px)) + px
    body += s7(3) + i32(len(cells)) + b''.join(i32(*r) for r in rects)
    body += s7(3) + i32(len(cells)) + b''.join(i32(0, 0, g.width, max(line, g.height)) for _, g, *_ in cells)
    body += s7(5) + i32(len(cells)) + ''.join(c for c, *_ in cells).encode()
    body += i32(line) + struct.pack('<f', 0) + s7(7) + i32(len(cells))
    body += b''.join(struct.pack('<3f', l, w, adv - l - w) for _, _, l, w, adv in cells) + b'\x01?'
    xnb(name, 'font', [R + 'SpriteFontReader', R + 'Texture2DReader',
                       R + 'ListReader`1[[Microsoft.Xna.Framework.Rectangle]]', R + 'RectangleReader',
                       R + 'ListReader`1[[System.Char]]', R + 'CharReader',
                       R + 'ListReader`1[[Microsoft.Xna.Framework.Vector3]]', R + 'Vector3Reader'], body)


def stem_ok(name):
    if any(ch in name for ch in './\\') or not name:
        print('WARNING: %r cannot be a file stem in Content/Sound' % name)
    return name and not any(ch in name for ch in './\\')


def sound(name, n=2205):  # n frames of silence, 22050 Hz mono 16-bit (default 0.1 s)
    body = i32(18) + struct.pack('<HHIIHHH', 1, 1, 22050, 44100, 2, 16, 0) + i32(2 * n) + bytes(2 * n) + i32(0, n, n // 22)
    xnb('Sound/' + name, 'sound', [R + 'SoundEffectReader'], body)


OGG = []


def song(name):
    if not OGG:  # 1.5 s of silent stereo 44.1 kHz, encoded once with a fixed stream serial
        buf = io.BytesIO()
        with wave.open(buf, 'wb') as w:
            w.setnchannels(2), w.setsampwidth(2), w.setframerate(44100), w.writeframes(bytes(264600))
        OGG.append(subprocess.run(['oggenc', '-Q', '-s', '1', '-o', '-', '-'], input=buf.getvalue(),
                                  stdout=subprocess.PIPE, check=True).stdout)
    with open(out('Sound/Music/' + name, '.ogg', 'song'), 'wb') as f:
        f.write(OGG[0])
    xnb('Sound/Music/' + name, 'song', [R + 'SongReader', R + 'Int32Reader'], sstr(name + '.ogg') + s7(2) + i32(1500))


GLSL = '''#version 130
#extension GL_ARB_shading_language_420pack : enable
uniform sampler2D ps_s0;
varying vec4 vFrontColor;
varying vec4 vTexCoord0;
'''


def effect(name, main):
    """MGFX 10, OpenGL profile: one pixel shader, no parameters, one technique/pass with no vertex
    shader (SpriteBatch keeps its own).  No sampler is listed in the MGFX table: a listed sampler
    makes EffectPass.Apply overwrite GraphicsDevice.Textures[slot] with its (never set) parameter."""
    ps = (GLSL + main).encode()
    body = i32(0, 1) + b'\0' + i32(len(ps)) + ps + b'\0\0\0' + i32(0)
    body += i32(1) + sstr('Main') + i32(0, 1) + sstr('P0') + i32(0, -1, 0) + b'\0\0\0'
    mgfx = b'MGFX\x0a\x00' + i32(zlib.crc32(body) & 0x7fffffff) + body + b'MGFX'
    xnb(name, 'effect', [R + 'EffectReader'], i32(len(mgfx)) + mgfx)


# ---- fixed assets of the code --------------------------------------------------------------
def fixed():
    for n in ('Sprites/UI/Menus/blank', 'Sprites/1x1rect', 'Splash/pixel'):
        png(n, Image.new('RGBA', (1, 1), (255, 255, 255, 255)))
    im = Image.new('RGBA', (300, 90), (0, 0, 0, 0))
    ImageDraw.Draw(im).ellipse((0, 0, 299, 89), fill=(0, 0, 0, 110))
    png('Sprites/Misc/World/blobShadow', im)
    im = Image.new('RGBA', (512, 256), (0, 0, 0, 0))
    fit(ImageDraw.Draw(im), (0, 0, 512, 256), 'POW!', (220, 30, 30, 255), 6)
    png('Splash/powlogo', im)
    im = Image.new('RGBA', (256, 256))
    im.putdata([(g, g, g, 255) for y in range(256) for x in range(256) for g in [(x + y) // 2]])
    png('Extras/FadeGradient', im)

    U = 'Sprites/UI/Menus/Upgrades/'
    for n, w, h in (('top', 302, 23), ('bottom1', 302, 23), ('bottom2', 302, 23), ('left_edge', 24, 24),
                    ('middle_divide', 8, 64), ('widget_scrollbar', 16, 64)):
        tex(U + n, w, h, col=(40, 70, 130))
    tex(U + 'item_select_box', 160, 51, col=(250, 210, 60), alpha=90)

    for i in range(1, 10):
        im = Image.new('RGBA', (128, 128), (0, 0, 0, 0))
        d = ImageDraw.Draw(im)
        d.ellipse((4, 4, 123, 123), outline=(60, 60, 60, 200), width=12)
        d.arc((4, 4, 123, 123), -90, -90 + 40 * i, fill=(80, 200, 255, 255), width=12)
        png('Sprites/UI/HUD/ability_charge_meter_%d' % i, im)
    im = Image.new('RGBA', (300, 34), (0, 0, 0, 0))
    d = ImageDraw.Draw(im)
    for i, x, w in zip(range(10), (5, 37, 60, 90, 118, 148, 179, 208, 236, 266), (28, 21, 27, 29, 30, 30, 30, 27, 30, 30)):
        fit(d, (x, 2, w, 30), str(i), stroke=2, size=26)
    png('Sprites/UI/HUD/ability_charge_meter_numbers', im)

    S = 'Sprites/UI/Screens/'
    png(S + 'LoadingScreen', screen(S + 'LoadingScreen', 'LOADING...', 'placeholder art')[0])
    im, d = screen(S + 'GameOver', 'GAME OVER', 'Enter / Esc: main menu', (300, 260, 680, 150), (300, 450, 680, 60))
    fit(d, (150, 100, 200, 40), 'SCORE:', stroke=2)
    png(S + 'GameOver', im)
    im, d = screen(S + 'GameWon', 'YOU WON!', 'Esc / Start: credits', (300, 360, 680, 150), (300, 550, 680, 60))
    for y, t in ((128, 'TOTAL SCORE'), (197, 'SURVIVAL SCORE'), (262, 'EXECUTION SCORE')):
        fit(d, (330, y, 400, 30), '<- ' + t, stroke=2)
    png(S + 'GameWon', im)
    png(S + 'Credits', screen(S + 'Credits', 'CREDITS', 'LADGame\nthe original XNA team\n'
                             'MonoGame revival\nplaceholder art: tools/make_content.py')[0])
    png(S + 'BOTSTOPPER_TITLE', screen(S, 'MAIN MENU\ntitle art', '', (560, 420, 680, 240))[0])
    tex(S + 'Cutscenes/proceed', 256, 64, 'NEXT >>  (Enter / A)', col=(40, 90, 160))
    for kind, n in (('opening', 6), ('closing', 4)):
        for i in range(1, n + 1):
            png(S + 'Cutscenes/%s_%d' % (kind, i), screen(S + kind, 'Cutscene %s %d/%d' % (kind, i, n),
                                                          'Enter / A: next picture\nEsc / B: skip')[0])
    for i, t in enumerate((
            'Arrows / left stick: move\nA (pad A): punch; two hits then Up: Uppercut,\n'
            'then forward: Flying Knee, then back: Backhand\nS (pad X): ranged   Left Shift (pad B): block',
            'D (pad Y): Shockwave / Sonic Blast\nhold Z (pad LT): Ground Drill / Note Bomb\n'
            'hold X (pad RT): Mugging / Glancing Armor',
            'NumPad 4/8/6/2 (D-pad): use queued powerups\nSafe point: Enter / A opens its menu,\nEsc / B leaves',
            'Esc / Start: pause\nLearn-ability screen: A picks left, S picks right'), 1):
        png(S + 'HelpControls_%d' % i, screen(S + 'Help', 'Help/Controls page %d/4' % i, t)[0])
    for i, (a, b) in enumerate((('Shockwave', 'Sonic Blast'), ('Ground Drill', 'Note Bomb'),
                                ('Mugging', 'Glancing Armor'))):
        im, d = screen('learn', 'Learn a new ability')
        for x, t, k in ((374, a, 'A'), (757, b, 'S')):
            d.rectangle((x, 235, x + 137, 372), fill=hue(t) + (255,), outline=(255, 255, 255, 255), width=3)
            fit(d, (x + 4, 240, 130, 128), t.replace(' ', '\n'), stroke=2)
            fit(d, (x - 60, 390, 258, 60), t, stroke=2)
            fit(d, (x + 29, 460, 80, 80), k, (255, 220, 80, 255), 3)
        png('Sprites/UI/ChooseAbilityScreen/learnability_%d' % i, im)

    M = 'Sprites/UI/Menus/'
    im = Image.new('RGBA', (500, 270), (20, 30, 60, 235))
    d = ImageDraw.Draw(im)
    d.rectangle((0, 0, 499, 269), outline=(120, 160, 255, 255), width=4)
    fit(d, (0, 8, 500, 50), 'PAUSED', (255, 220, 80, 255), 2)
    for i, t in enumerate(('Resume Game', 'Help/Controls', 'Quit Game')):
        fit(d, (125, 74 + 64 * i, 250, 40), t, stroke=2, size=30)
    png(M + 'Pause/PAUSE_simple', im)
    for n, w, h in (('Pause/PAUSE_blue', 270, 56), ('Quit/QUIT_blue', 282, 50)):
        im = Image.new('RGBA', (w, h), (60, 140, 255, 50))
        ImageDraw.Draw(im).rectangle((0, 0, w - 1, h - 1), outline=(60, 160, 255, 255), width=4)
        png(M + n, im)
    for n, t in (('Quit/QUIT', 'Quit to the main menu?'), ('QuitMainMenu/QuitMainMenu', 'Quit the game?')):
        im = Image.new('RGBA', (1280, 720), (0, 0, 0, 0))
        d = ImageDraw.Draw(im)
        d.rectangle((457, 203, 822, 516), fill=(20, 30, 60, 235), outline=(120, 160, 255, 255), width=4)
        fit(d, (470, 230, 340, 120), t.replace(' the', '\nthe'), (255, 220, 80, 255), 2)
        fit(d, (509, 390, 262, 40), 'Yes', stroke=2)
        fit(d, (509, 459, 262, 40), 'No', stroke=2)
        png(M + n, im)

    I = 'Sprites/UI/Icons/'
    for n, t in (('speed', 'SPD'), ('health', '+HP'), ('invincibility', 'INV'), ('clear_screen', 'CLR'),
                 ('icon_deathenergy_1', 'DE'), ('icon_bnn_1', 'SE')):
        tex(I + n, 64, 64, t)
    for n, t in (('bomb', 'NOTE\nBOMB'), ('shockwave', 'SHOCK\nWAVE'), ('sonicblast', 'SONIC\nBLAST'),
                 ('mugging', 'MUG'), ('armor', 'ARMOR'), ('grounddrill', 'DRILL'), ('treble', 'TREBLE'),
                 ('block', 'BLOCK')):
        tex(I + 'icon_' + n, 128, 128, t)
    im = Image.new('RGBA', (40, 40), (0, 0, 0, 0))
    ImageDraw.Draw(im).ellipse((0, 0, 39, 39), fill=(30, 50, 120, 255), outline=(255, 255, 255, 255), width=2)
    png(I + 'number_bubble', im)

    H = 'Sprites/UI/Hud/'
    im = Image.new('RGBA', (290, 300), (0, 0, 0, 0))
    d = ImageDraw.Draw(im)
    for t, r in (('Blocked', (0, 0, 212, 57)), ('Backhand', (0, 66, 287, 49)), ('Uppercut', (0, 128, 261, 48)),
                 ('Flying Knee', (0, 188, 258, 48)), ('Immune', (0, 249, 179, 46))):
        fit(d, r, t.upper(), (255, 200, 40, 255), 3)
    png(H + 'action_text', im)
    tex(H + 'Death meter border', 60, 250, col=(90, 90, 90), alpha=200)
    im = Image.new('RGBA', (60, 250))
    im.putdata([(200 - y // 3, 20, 60 + y // 2, 255) for y in range(250) for x in range(60)])
    png(H + 'Death meter gradient', im)

    im = Image.new('RGBA', (1064, 692), (0, 0, 0, 0))
    d = ImageDraw.Draw(im)
    for i, r in enumerate(((0, 291, 36, 35), (36, 291, 21, 34), (58, 291, 32, 35), (90, 290, 32, 36), (123, 291, 35, 35),
                           (159, 291, 33, 35), (193, 291, 32, 35), (227, 291, 29, 35), (257, 291, 32, 35), (294, 291, 31, 35))):
        fit(d, r, str(i), stroke=2, size=32)
    for y, h, w, col in ((336, 45, 517, (200, 30, 30)), (435, 24, 276, (40, 140, 255))):
        d.rectangle((0, y, w - 1, y + h - 1), fill=(0, 0, 0, 150), outline=(220, 220, 220, 255), width=3)
    d.rectangle((0, 386, 516, 430), fill=(200, 30, 30, 255))  # HP fill; x 517..1033 stays empty
    d.rectangle((0, 462, 254, 471), fill=(40, 140, 255, 255))  # special energy fill; 255..509 empty
    d.ellipse((0, 475, 115, 590), fill=hue('Sprites/Player/Music Man/Idle/MM_idle') + (255,), outline=(255, 255, 255, 255), width=3)
    fit(d, (10, 485, 96, 96), 'MM', stroke=2)
    d.rectangle((0, 595, 420, 688), fill=(0, 0, 0, 150), outline=(220, 220, 220, 255), width=2)
    fit(d, (10, 605, 130, 30), 'SCORE', stroke=2)
    fit(d, (10, 650, 130, 30), 'WAVE', stroke=2)
    for x, y in ((0, 66), (66, 0), (132, 66), (66, 132)):
        d.ellipse((408 + x, 118 + y, 408 + x + 67, 118 + y + 67), outline=(220, 220, 220, 255), width=4)
    fit(d, (84, 240, 84, 33), 'BOSS', (255, 80, 80, 255), 2)
    d.ellipse((158, 158, 215, 215), fill=(140, 40, 200, 255))
    fit(d, (162, 166, 50, 42), 'DE', stroke=1)
    for t, r in (('DEFENSIVE UPGRADES', (562, 37, 381, 38)), ('OFFENSIVE UPGRADES', (562, 77, 381, 38)),
                 ('POWERUPS', (648, 117, 200, 38)), ('ESC / B: LEAVE SAFE POINT', (648, 157, 412, 36)),
                 ('ENTER / A: MENU', (648, 193, 153, 36)), ('ENTER / A: BUY\nESC / B: CLOSE', (648, 231, 347, 70))):
        fit(d, r, t, (255, 220, 80, 255), 2)
    sheet_xnb(H + 'hud', im, [(0, 0, 1064, 692)])

    im = Image.new('RGBA', (1048, 128), (0, 0, 0, 0))
    d = ImageDraw.Draw(im)
    for c, r in zip('0123456789+-()%', ((2, 0, 32, 32), (39, 0, 22, 32), (68, 0, 28, 32), (103, 0, 30, 32), (136, 0, 32, 32),
                                        (173, 0, 32, 32), (207, 0, 32, 32), (243, 0, 27, 32), (275, 0, 32, 32), (310, 0, 28, 32),
                                        (343, 0, 29, 32), (375, 0, 21, 32), (406, 0, 21, 35), (430, 0, 21, 35), (451, 0, 29, 32))):
        fit(d, r, c, (255, 240, 190, 255), 2, size=36)
    xs = (0, 52, 88, 123, 165, 201, 242, 278, 329, 362, 396, 438, 482, 531, 575, 615, 653, 690, 730, 774, 811, 846, 881, 925, 967, 1005)
    ws = (51, 35, 33, 38, 34, 41, 33, 51, 32, 34, 41, 42, 45, 44, 34, 36, 35, 36, 44, 38, 33, 34, 44, 40, 37, 39)
    ys = (83, 83, 83, 82, 81, 81, 82, 80, 91, 81, 81, 81, 81, 81, 81, 81, 81, 80, 82, 82, 81, 82, 82, 82, 82, 82)
    for i, (x, w, y) in enumerate(zip(xs, ws, ys)):
        fit(d, (x, y, w, 32), chr(65 + i), (255, 240, 190, 255), 2, size=36)
    sheet_xnb(H + 'combat_text_font', im, [(0, 0, 1048, 128)])

    im = Image.new('RGBA', (302, 148))
    d = ImageDraw.Draw(im)
    for (y, h), col in zip(((0, 23), (23, 51), (74, 51), (125, 23)), ((40, 70, 130), (20, 30, 60), (90, 80, 20), (40, 70, 130))):
        d.rectangle((0, y, 301, y + h - 1), fill=col + (230,), outline=(150, 170, 220, 255), width=2)
    sheet_xnb('Sprites/UI/Menus/safepointmenu', im, [(0, 0, 302, 148)])
    im = Image.new('RGBA', (980, 450), (235, 235, 215, 240))
    d = ImageDraw.Draw(im)
    d.rectangle((0, 0, 979, 449), outline=(40, 70, 130, 255), width=8)
    fit(d, (20, 12, 940, 56), 'TIP', (40, 70, 130, 255))
    sheet_xnb('Sprites/UI/TipOverlay/tip_overlay', im, [(0, 0, 980, 450)])

    special = {}
    for c, t, col in (('&', 'X', (40, 90, 230)), (')', 'B', (210, 40, 40)), ('(', 'Y', (230, 190, 30)),
                      ('+', 'RT', (90, 90, 90)), (',', 'LT', (90, 90, 90))):
        g = Image.new('RGBA', (96, 96), (0, 0, 0, 0))
        gd = ImageDraw.Draw(g)
        gd.ellipse((2, 2, 93, 93), fill=col + (255,), outline=(255, 255, 255, 255), width=4)
        fit(gd, (16, 16, 64, 64), t, stroke=2)
        special[c] = g
    spritefont('Sprites/Fonts/xboxControllerSpriteFont', 40, special=special)
    spritefont('Fonts/Arial', 14, False, [*range(32, 127), *range(160, 256)])
    spritefont('Fonts/MinstrelPoster2_28pt', 30)
    spritefont('Fonts/MinstrelPoster2_18pt', 20)

    effect('Shaders/Desaturate', '''void main() {
    vec4 c = texture2D(ps_s0, vTexCoord0.xy);
    float g = dot(c.rgb, vec3(0.299, 0.587, 0.114));
    gl_FragColor = vec4(mix(c.rgb, vec3(g), vFrontColor.a) * vFrontColor.rgb, c.a);
}
''')
    effect('Shaders/Disappear', '''#ifdef GL_ARB_shading_language_420pack
layout(binding = 1)
#endif
uniform sampler2D ps_s1;
void main() {
    float g = texture2D(ps_s1, vTexCoord0.xy).r;
    float m = clamp((vFrontColor.a * 1.2 - g) * 5.0, 0.0, 1.0);
    gl_FragColor = texture2D(ps_s0, vTexCoord0.xy) * vec4(vFrontColor.rgb, 1.0) * m;
}
''')


# path|frames[|w|h[|alpha]]: sprite sheets the code loads by literal name
MM = 'Sprites/Player/Music Man/'
SHEETS = [MM + s for s in '''Idle/MM_idle|19
Run/MM_run|23
Flinch/MM_Flinch|15
Attack/MM_punchA|12
Abilities/Uppercut/MM_uppercut|13
Attack/MM_ranged|15
Die/MM_die|41
Abilities/Default Charge/MM_charge_idle|21
Abilities/Shockwave/MM_shockwave|25
Abilities/Note Bomb/MM_notebomb|25
Abilities/Sonic Blast/MM_sonic_blast_cast|15
Abilities/Block/MM_block|18
Abilities/Backhand/MM_backhand|17
Abilities/Tiger Knee/mm_tigerknee|25
Abilities/Mugging/MM_mug_charge|48
Abilities/Mugging/mm_mug_sprint|19
Abilities/Flipkick/MM_flipkick|15
Abilities/Glancing Armor/MM_glancing_armor_charge|48
Abilities/Ground Drill/MM_drill_charge|38
Abilities/Ground Drill/MM_drill_strike|8
Abilities/Ground Drill/MM_drill_disengage|30
Abilities/Block/MM_blockhit|7
Hit/blood_1|6|80|80|200
Abilities/Glancing Armor/MM_glancing_armor_create|10|130|210|110
Abilities/Glancing Armor/MM_glancing_armor_break|25|130|210|110
Abilities/Glancing Armor/MM_glancing_armor1|48|130|210|80
Abilities/Glancing Armor/MM_glancing_armor2|48|130|210|80
Abilities/Glancing Armor/MM_glancing_armor3|48|130|210|80'''.split('\n')] + '''Sprites/Effects/Sand Dig/sand_dig|13|120|60|200
Sprites/Effects/Stun/stun_swirl|8|80|40|200
Sprites/Effects/Electricity/bolt_sizzle|10|80|80|200
Sprites/Enemies/FinalBoss/missile_target/missile_target|4|80|40|200
Sprites/Enemies/MagmaBot/magmabot_lavaball_splatter/magmabot_lavaball_splatter|16|120|40|220
Sprites/World/Robot Factory/Hazards/break_pipe|1|80|160
Sprites/World/Robot Factory/Hazards/electro_floor|1|200|60|220
Sprites/Misc/World/crystal_defense|11|60|120
Sprites/Misc/World/crystal_attack|11|60|120
Sprites/Misc/World/crystal_powerup|11|60|120
Sprites/UI/Icons/icon_ready|7|128|128|60'''.split('\n')

SOUNDS = '''Arcade Action 01|Arcade Action 04|Arcade Alarm 04|Arcade Beep 03|Arcade Beep 04|Arcade Power Up 03|Breath 01
Circular Saw 05|Creature Footstep 02|Creature Footstep 04|Explosion 01|Explosion 03|Grunts Male|Large Power Source Loop
Laser Cannon|Main Menu select Switch|Medicine Cabinet Door Close|Metal Strike 01|Radio Hit 01|Radio Hit Descent 02
Space Gun 05|Strong Magnetic Field Loop|UFO Sweep 01|UFO Sweep 02|Whip 02|Whip 04|Whip 05|Whip 06|attack|backhand
cool sound|electric_zap1|enemy_death1|enemy_death2|enemy_death3|enemy_death4|enemy_death5|finalbosstaunt|footsteps
gameover|gas leak|giant die|giant open|household_metal_door|laser shot|menu-actionconf|player-punch|playerhurt
robot attack|sand drop|see ya|select start|sonic blast|usepowerup'''.replace('\n', '|').split('|')

# minimum frames of enemy animations the AI code waits on, by <Type>.<Animation>
EMIN = dict((k, int(v)) for k, v in (s.split('=') for s in '''Melee.Attack=10 Heavy.Attack=10 SawBot.Attack=10
TortureBot.Attack=10 CorruptedHeavy.Attack=10 Ranged.Attack=6 MagmaBot.Attack=6 ShieldDude.Attack=2
CorruptedHeavy.Drill=16 TortureBot.Flip=30 ShieldDude.Turn=26 FinalBoss.Smash=16 FinalBoss.Chop=16
FinalBoss.Laser=16 FinalBoss.Launch=9 FinalBoss.Open=3 Dropship.Drop=2'''.split()))
ESIZE = {'FinalBoss': (300, 350), 'Heavy': (140, 200), 'CorruptedHeavy': (150, 200), 'Dropship': (260, 140)}


def num(s, default=0):
    try:
        return int(float(s))
    except (TypeError, ValueError):
        return default


def norm(name):
    return name.strip().replace('\\', '/')


def scan(sheets, texs, sounds, songs):
    """Adds what Content/Config/**/*.xml references: sheets[name] = [frames, w, h, alpha],
    texs[name] = (kind, w, h, extra), sounds and songs (sets)."""
    for path in sorted(glob.glob(C + '/Config/**/*.xml', recursive=True)):
        try:
            root = ET.parse(path).getroot()
        except ET.ParseError as e:
            print('WARNING: %s: %s' % (path, e))
            continue
        props = {}
        for parent in root.iter():  # <Property name value/> lists, one block at a time
            local = {e.get('name'): e.get('value') for e in parent if 'name' in e.attrib and 'value' in e.attrib}
            props.update(local)
            for n, v in local.items():
                if n.endswith(('Sound', 'Sounds')) and not n.startswith('Num'):
                    sounds.update(x for x in v.split(',') if x)
            for p in ('HitSound', 'QuickHitSound'):
                k = num(local.get('Num%ss' % p), 1)
                if p in local and k > 1:
                    sounds.update(local[p] + str(i) for i in range(1, k + 1))
        etype = root.findtext('Type', '').strip() if root.tag == 'Enemy' else ''
        bw, bh = num(props.get('BoundingBoxWidth')), num(props.get('BoundingBoxHeight'))  # projectiles
        default = {'Enemy': ESIZE.get(etype, (100, 160)), 'Projectile': (bw, bh) if min(bw, bh) >= 8 else (30, 20)}
        default = default.get(root.tag, (80, 80))
        files = {}
        for e in root.iter('SpriteSheet'):
            if not e.get('file', '').strip():
                continue
            f = files[e.get('name')] = norm(e.get('file'))
            s = sheets.setdefault(f, [1, 0, 0, 255])
            if not s[1]:  # frames drawn at the sheet's scale: keep the on-screen size
                unit = f.startswith(MM) or root.tag == 'Enemy'
                try:
                    sc = min(4, max(0.25, float(e.get('scale', '1'))))
                except ValueError:
                    sc = 1
                w, h = (110, 190) if f.startswith(MM) else default
                if root.tag == 'Projectile' and e.get('name') not in ('Move', 'Fire'):
                    w, h = 80, 80  # hit and explosion effects
                s[1:] = round(w / sc), round(h / sc), 255 if unit else 220
        for a in root.iter('Animation'):
            f = files.get(a.get('spriteSheet')) or norm(a.get('sprite', ''))
            if not f:
                continue
            start, name = num(a.get('startFrame')), a.get('name', '')
            need = max(num(a.get('endFrame')), start) + 1
            need = max(need, start + EMIN.get(etype + '.' + name, 0))
            if name == 'Use':
                need = max(need, start + num(props.get('UseOnFrame')) + 1)
            if props.get('ComboQuickAttackPrefix') and name.startswith(props['ComboQuickAttackPrefix']):
                need = max(need, start + 4)
            s = sheets.setdefault(f, [1, 0, 0, 220])
            s[0] = max(s[0], need)
            fw, fh = num(a.get('frameWidth')), num(a.get('frameHeight'))
            if 8 <= fw <= 512 and 8 <= fh <= 512 and not s[1]:
                s[1:3] = fw, fh
        if props.get('PowerupSprite'):
            texs.setdefault(norm(props['PowerupSprite']), ('icon', 64, 64, None))
        if root.tag != 'Level':
            continue
        lid = root.findtext('Id', '').strip()
        w, h = num(root.findtext('WorldWidth')) or 3840, num(root.findtext('WorldHeight')) or 720
        if root.findtext('Music', '').strip():
            songs.add(root.findtext('Music').strip())
        rect = lambda e: tuple(num(e.get(k)) for k in ('x', 'y', 'width', 'height'))
        wb = rect(root.find('WalkBounds')) if root.find('WalkBounds') is not None else (0, h * 3 // 10, w, h)
        cm = norm(root.findtext('CollisionMapSprite', ''))
        if cm:
            texs[cm] = ('collision', w, h, (wb, [rect(u) for u in root.iter('Unwalkable')]))
        for i, layer in enumerate(root.iter('Layer')):
            bg = norm(layer.findtext('BackgroundSprite', ''))
            if bg:
                texs.setdefault(bg, ('layer', w, h, (i, '%s layer %s' % (lid, layer.get('id', i)), wb[1])))
            for t in layer.iter('Tile'):
                if t.get('sprite', '').strip():
                    texs.setdefault(norm(t.get('sprite')), ('tile', num(t.get('width')) or 256, num(t.get('height')) or 256, None))


def data_tex(name, kind, w, h, extra):
    if kind == 'collision':  # black = blocked: walkable inside WalkBounds, minus the Unwalkables
        im = Image.new('RGBA', (w, h), (0, 0, 0, 255))
        d = ImageDraw.Draw(im)
        (x, y, rw, rh), unwalk = extra
        d.rectangle((x, y, x + rw - 1, y + rh - 1), fill=(255, 255, 255, 255))
        for x, y, rw, rh in unwalk:
            d.rectangle((x, y, x + rw - 1, y + rh - 1), fill=(0, 0, 0, 255))
        return png(name, im)
    if kind != 'layer':
        return tex(name, w, h, name.replace('\\', '/').rsplit('/', 1)[-1].split('_')[-1])
    idx, label, floor = extra  # layer 0: opaque backdrop, floor from the walk bounds; later layers see-through
    col = hue(name, 0.45 if idx == 0 else 0.7)
    im = Image.new('RGBA', (w, h), col + (255 if idx == 0 else 50,))
    d = ImageDraw.Draw(im)
    if idx == 0:
        d.rectangle((0, floor, w, h), fill=dark(col))
        for x in range(0, w, 128):
            d.line((x, floor, x, h), fill=col + (255,), width=2)
    else:
        for x in range(idx * 150, w, 640):
            d.rectangle((x, 40 + 30 * idx, x + 120, 40 + 30 * idx + 90), fill=col + (170,), outline=dark(col), width=3)
    for x in range(0, w, 640):
        fit(d, (x + 20, h - 40 - 34 * idx, 600, 30), '%s  x=%d' % (label, x), stroke=2)
    png(name, im)


def main():
    os.chdir(os.path.dirname(os.path.dirname(os.path.abspath(__file__))))  # the repo root
    shutil.rmtree(os.path.join(C, 'Sound'), ignore_errors=True)  # the game loads every file there
    fixed()
    sheets = {}
    for line in SHEETS:
        p = line.split('|')
        sheets[p[0]] = [int(p[1])] + [int(v) for v in p[2:]] + [110, 190, 255][len(p) - 2:]
    texs, sounds, songs = {}, set(SOUNDS), {'The Airhunter-allpowerallthetimeeee'}
    scan(sheets, texs, sounds, songs)
    for name, (n, w, h, alpha) in sorted(sheets.items()):
        sheet(name, n, w or 80, h or 80, alpha)
    for name, t in sorted(texs.items()):
        if made.get(name) != 'tex':
            data_tex(name, *t)
    for s in sorted(filter(stem_ok, sounds)):
        sound(s)
    sound('Splash/splashaudio', 22050)
    for s in sorted(filter(stem_ok, songs)):
        song(s)
    print('%d sheets (%d from config), %d data textures, %d sounds, %d songs' % (
        len(sheets), len(sheets) - len(SHEETS), len(texs), len(sounds), len(songs)))


if __name__ == '__main__':
    main()
