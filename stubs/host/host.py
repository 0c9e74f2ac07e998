#!/usr/bin/env python3
# Stand-in for the launcher's content host (LauncherConfig.HOST_URL): lays out a host folder with sample
# content (game list, game and launcher manifests with their files, news, placeholder pictures) and serves
# it as static files on 127.0.0.1, with Range requests, as the launcher reads it.
#   python3 stubs/host/host.py [serve] [--port 8765] [--root host]   lay out the host folder and serve it
#   python3 stubs/host/host.py publish-update [--root host]          publish the game's version 1.0.1
import argparse, hashlib, json, os, random, re, shutil, struct, zlib
from http.server import SimpleHTTPRequestHandler, ThreadingHTTPServer
from xml.sax.saxutils import quoteattr

REPO = os.path.dirname(os.path.dirname(os.path.dirname(os.path.abspath(__file__))))
GAME = "StarfallRaiders"
LAUNCHER_VERSION = "1.0.1"

GAME_SH = """#!/bin/sh
# Stand-in for the game's executable: writes the arguments it got to launch_args.txt beside it, then runs a while.
cd "$(dirname "$0")"
{ date; for a in "$@"; do printf '%s\\n' "$a"; done; } > launch_args.txt
sleep 30
"""


def png(width, height, rgb):
    """A blank PNG of one colour."""
    def chunk(kind, data):
        return struct.pack(">I", len(data)) + kind + data + struct.pack(">I", zlib.crc32(kind + data))
    rows = (b"\x00" + bytes(rgb) * width) * height
    return (b"\x89PNG\r\n\x1a\n" + chunk(b"IHDR", struct.pack(">IIBBBBB", width, height, 8, 2, 0, 0, 0))
            + chunk(b"IDAT", zlib.compress(rows, 9)) + chunk(b"IEND", b""))


def write(path, data):
    os.makedirs(os.path.dirname(path), exist_ok=True)
    with open(path, "wb") as f:
        f.write(data.encode() if isinstance(data, str) else data)


def manifest(folder, name, version, files, ignored):
    """Writes the files into folder, then VersionInfo.info with sizes and MD5s computed from the written files."""
    for rel, data in files.items():
        write(os.path.join(folder, rel), data)
        if rel.endswith(".sh"):
            os.chmod(os.path.join(folder, rel), 0o755)
    lines = ['<?xml version="1.0" encoding="utf-8"?>', "<VersionInfo>", f"  <Name>{name}</Name>",
             f"  <Version>{version}</Version>", "  <IgnoredPaths>"]
    lines += [f"    <Path>{p}</Path>" for p in ignored]
    lines += ["  </IgnoredPaths>", "  <Files>"]
    for rel in sorted(files):
        with open(os.path.join(folder, rel), "rb") as f:
            data = f.read()
        lines.append(f'    <File Path={quoteattr(rel)} FileSize="{len(data)}" Md5Hash="{hashlib.md5(data).hexdigest()}" />')
    lines += ["  </Files>", "</VersionInfo>", ""]
    write(os.path.join(folder, "VersionInfo.info"), "\n".join(lines))


def game_files(version):
    return {"Game.sh": GAME_SH,
            "Data/levels.dat": f"Starfall Raiders level table, version {version}\n" + "sector,enemies\n" * 40,
            "Data/textures.pak": random.Random(7).randbytes(3 * 1024 * 1024)}


def publish_game(root, version):
    folder = os.path.join(root, "App", GAME, "Alpha")
    shutil.rmtree(folder, ignore_errors=True)
    manifest(folder, "App", version, game_files(version), ["Saves/", "launch_args.txt"])


def news(root, url, root_name, title, lang):
    es = lang == "es_MX"
    items = []
    for i, (head, colour) in enumerate([("Season 3", (200, 60, 60)), ("Patch 1.0.1", (60, 160, 90)),
                                        ("Community", (60, 90, 200)), ("Esports", (200, 150, 40)),
                                        ("Dev diary", (130, 70, 180))], 1):
        write(os.path.join(root, "Images", f"{root_name}_news{i}.png"), png(640, 360, colour))
        items.append({"header": head.upper(),
                      "title": (f"{title}: noticia {i}" if es else f"{title}: news {i}"),
                      "subtitle": ("Lo nuevo esta semana" if es else "What is new this week"),
                      "date": f"2026-12-0{i}",
                      "content": ("Texto de ejemplo de la noticia." if es else "Sample text of the news item."),
                      "imageURL": f"{url}Images/{root_name}_news{i}.png",
                      "interactionURL": f"https://www.example.com/{root_name.lower()}/news/{i}",
                      "buttonText": ("Leer mas" if es else "Read more")})
    return {"MyAccountURL": "https://www.example.com/account",
            "WebpageURL": f"https://www.example.com/{root_name.lower()}",
            "PatchNotesURL": f"https://www.example.com/{root_name.lower()}/patch-notes",
            "ReportBugURL": "https://www.example.com/report-bug",
            "Alerts": [{"text": ("Mantenimiento del servidor el sabado." if es else "Server maintenance on Saturday."),
                        "interactionURL": "https://www.example.com/status"}],
            "News": items}


def layout(root, url):
    shutil.rmtree(root, ignore_errors=True)
    games = [  # (Id, DisplayTitle, Subtitle, RootName, colour, extra fields)
        (1, "Starfall Raiders", "Space action", GAME, (51, 102, 255),
         dict(LinkOnly=False, Show=True, IsFavorite=True, IsMultiplayer=True, IsMobile=False, IsMacOS=True, IsFreeToPlay=True)),
        (2, "Ember Tactics", "Strategy on the web store", "EmberTactics", (230, 110, 30),
         dict(LinkOnly=True, Show=True, IsFavorite=False, IsMultiplayer=False, IsMobile=True, IsMacOS=False, IsFreeToPlay=False)),
        (3, "Hidden Prototype", "Not shown", "HiddenPrototype", (120, 120, 120),
         dict(LinkOnly=False, Show=False, IsFavorite=False, IsMultiplayer=True, IsMobile=False, IsMacOS=False, IsFreeToPlay=True))]
    entries = []
    for gid, title, sub, name, rgb, extra in games:
        for kind, size, shade in (("cover", (300, 400), 1.0), ("icon", (64, 64), 0.7), ("logo", (480, 140), 0.4)):
            write(os.path.join(root, "Images", f"{name}_{kind}.png"),
                  png(*size, tuple(int(c * shade + 255 * (1 - shade)) for c in rgb)))
        entries.append(dict(Id=gid, DisplayTitle=title, Subtitle=sub, RootName=name, ExecutableName="Game.sh",
                            CoverURL=f"{url}Images/{name}_cover.png", IconURL=f"{url}Images/{name}_icon.png",
                            LogoURL=f"{url}Images/{name}_logo.png", ColorHEX="#%02X%02X%02X" % rgb,
                            DefaultLaunchArgs="-windowed -region=eu", IsWindows=True, **extra))
        if extra["Show"]:
            for lang in ("en_US", "es_MX"):
                write(os.path.join(root, "News", name, f"{lang}.json"),
                      json.dumps(news(root, url, name, title, lang), indent=2))
    write(os.path.join(root, "Config", "GameList.json"), json.dumps({"Games": entries}, indent=2))
    publish_game(root, "1.0.0")
    manifest(os.path.join(root, "Launcher"), "Launcher", LAUNCHER_VERSION,
             {"ReleaseNotes.txt": f"Launcher {LAUNCHER_VERSION}\n- Faster downloads\n- New library view\n",
              "Resources/whatsnew.txt": f"What is new in launcher {LAUNCHER_VERSION}\n"}, ["LauncherData/"])


class Handler(SimpleHTTPRequestHandler):
    """Static files; translate_path drops ?query. Adds single Range requests (206 + Content-Range)."""
    remaining = None

    def end_headers(self):
        self.send_header("Accept-Ranges", "bytes")
        self.send_header("Cache-Control", "no-store")
        super().end_headers()

    def send_head(self):
        self.remaining = None
        path = self.translate_path(self.path)
        m = re.fullmatch(r"bytes=(\d*)-(\d*)", self.headers.get("Range", "").strip())
        if not m or m.groups() == ("", "") or not os.path.isfile(path):
            return super().send_head()
        size = os.path.getsize(path)
        first, last = m.groups()
        start = int(first) if first else max(0, size - int(last))
        end = min(int(last), size - 1) if first and last else size - 1
        if start >= size or start > end:
            self.send_response(416)
            self.send_header("Content-Range", f"bytes */{size}")
            self.send_header("Content-Length", "0")
            self.end_headers()
            return None
        f = open(path, "rb")
        f.seek(start)
        self.send_response(206)
        self.send_header("Content-Type", self.guess_type(path))
        self.send_header("Content-Range", f"bytes {start}-{end}/{size}")
        self.send_header("Content-Length", str(end - start + 1))
        self.end_headers()
        self.remaining = end - start + 1
        return f

    def copyfile(self, source, outputfile):
        if self.remaining is None:
            return super().copyfile(source, outputfile)
        while self.remaining > 0:
            data = source.read(min(64 * 1024, self.remaining))
            if not data:
                break
            outputfile.write(data)
            self.remaining -= len(data)


def main():
    p = argparse.ArgumentParser(description="Stand-in content host for the launcher.")
    p.add_argument("command", nargs="?", default="serve", choices=["serve", "layout", "publish-update"])
    p.add_argument("--port", type=int, default=int(os.environ.get("STUB_HOST_PORT", "8765")))
    p.add_argument("--root", default=os.path.join(REPO, "host"))
    a = p.parse_args()
    root = os.path.abspath(a.root)
    if a.command == "publish-update":
        publish_game(root, "1.0.1")
        print(f"Published {GAME} 1.0.1 (Data/levels.dat changed) in {root}")
        return
    if a.command == "layout":
        return layout(root, f"http://127.0.0.1:{a.port}/")
    server = ThreadingHTTPServer(("127.0.0.1", a.port), lambda *h: Handler(*h, directory=root))
    layout(root, f"http://127.0.0.1:{a.port}/")  # after the bind, so a second host on a busy port leaves it alone
    print(f"Serving {root} on http://127.0.0.1:{a.port}/", flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main()
