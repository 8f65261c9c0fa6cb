#!/usr/bin/env python3
"""Stand-in for last.fm's web service (ws.audioscrobbler.com), which these machines cannot reach.

A small HTTP server on 127.0.0.1 that the program reaches through http_proxy, so its own URLs stay
as they are. It answers artist and album look-ups from data.json beside it: the old
/2.0/artist/<name>/info.xml path and /2.0/?method=artist.getinfo|album.getinfo, as XML, or as JSON
wrapped in the callback when the request says format=json&callback=... Names are matched without
regard to case; an unknown artist or album gets last.fm's failure answer. The images it names are
plain coloured PNGs that it draws itself under /serve/<size>/. Any other host gets a 404.
Every request is logged on stdout.

usage: lastfm.py [port]      (else $LASTFM_PORT, else 8642)
"""
import hashlib, json, os, struct, sys, zlib
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, quote_plus, unquote_plus, urlsplit
from xml.sax.saxutils import escape

HOST = "ws.audioscrobbler.com"
SIZES = [("small", 34), ("medium", 64), ("large", 126), ("extralarge", 300)]

with open(os.path.join(os.path.dirname(os.path.abspath(__file__)), "data.json"), encoding="utf-8") as f:
    ARTISTS = json.load(f)["artists"]


def same(a, b):
    norm = lambda s: " ".join(s.lower().replace(" & ", " and ").split())
    return norm(a) == norm(b)


def images(name):
    slug = hashlib.md5(name.lower().encode("utf-8")).hexdigest()[:12]
    return [(size, "http://%s/serve/%d/%s.png" % (HOST, px, slug)) for size, px in SIZES]


def find_artist(name):
    return next((a for a in ARTISTS if same(a["name"], name)), None)


def artist_info(name):
    a = find_artist(name)
    if a is None:
        return None
    return {"name": a["name"], "url": "http://www.last.fm/music/" + quote_plus(a["name"]),
            "image": images(a["name"]), "text": {"summary": a["summary"], "content": a["content"]}}


def album_info(artist, album):
    a = find_artist(artist)
    b = next((b for b in a["albums"] if same(b["name"], album)), None) if a else None
    if b is None:
        return None
    return {"name": b["name"], "artist": a["name"],
            "url": "http://www.last.fm/music/%s/%s" % (quote_plus(a["name"]), quote_plus(b["name"])),
            "image": images(a["name"] + "/" + b["name"]), "text": {"summary": b["summary"], "content": b["content"]}}


def as_xml(kind, info):
    text_tag = "bio" if kind == "artist" else "wiki"
    fields = "".join("<%s>%s</%s>" % (k, escape(info[k]), k) for k in ("name", "artist", "url") if k in info)
    imgs = "".join('<image size="%s">%s</image>' % (size, escape(url)) for size, url in info["image"])
    text = "<%s><summary>%s</summary><content>%s</content></%s>" % (
        text_tag, escape(info["text"]["summary"]), escape(info["text"]["content"]), text_tag)
    return '<?xml version="1.0" encoding="utf-8"?>\n<lfm status="ok"><%s>%s%s%s</%s></lfm>' % (kind, fields, imgs, text, kind)


def as_json(kind, info):
    body = {k: info[k] for k in ("name", "artist", "url") if k in info}
    body["image"] = [{"#text": url, "size": size} for size, url in info["image"]]
    body["bio" if kind == "artist" else "wiki"] = info["text"]
    return {kind: body}


def png(px, seed):
    rgb = bytes(bytearray(hashlib.md5(seed.encode("utf-8")).digest()[:3]))
    raw = b"".join(b"\x00" + rgb * px for _ in range(px))
    chunk = lambda t, d: struct.pack(">I", len(d)) + t + d + struct.pack(">I", zlib.crc32(t + d) & 0xffffffff)
    return (b"\x89PNG\r\n\x1a\n" + chunk(b"IHDR", struct.pack(">IIBBBBB", px, px, 8, 2, 0, 0, 0))
            + chunk(b"IDAT", zlib.compress(raw)) + chunk(b"IEND", b""))


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        url = urlsplit(self.path)
        host = (url.hostname or self.headers.get("Host", "").split(":")[0]).lower()
        parts = [p for p in url.path.split("/") if p]
        query = {k: v[0] for k, v in parse_qs(url.query).items()}
        if host != HOST:
            return self.send(404, "text/plain", b"not found")
        if len(parts) == 3 and parts[0] == "serve" and parts[2].endswith(".png"):
            return self.send(200, "image/png", png(min(int(parts[1]), 600), parts[2]))
        if len(parts) == 4 and parts[:2] == ["2.0", "artist"] and parts[3] == "info.xml":
            kind, info = "artist", artist_info(unquote_plus(parts[2]))
        elif parts == ["2.0"] and query.get("method", "").lower() == "artist.getinfo":
            kind, info = "artist", artist_info(query.get("artist", ""))
        elif parts == ["2.0"] and query.get("method", "").lower() == "album.getinfo":
            kind, info = "album", album_info(query.get("artist", ""), query.get("album", ""))
        else:
            return self.send(404, "text/plain", b"not found")
        message = "The %s you supplied could not be found" % kind
        if query.get("format") == "json":
            body = json.dumps(as_json(kind, info) if info else {"error": 6, "message": message})
            if "callback" in query:
                body = "%s(%s);" % (query["callback"], body)
            return self.send(200, "application/javascript", body.encode("utf-8"))
        if info is None:
            fail = '<?xml version="1.0" encoding="utf-8"?>\n<lfm status="failed"><error code="6">%s</error></lfm>' % message
            return self.send(400, "text/xml; charset=utf-8", fail.encode("utf-8"))
        self.send(200, "text/xml; charset=utf-8", as_xml(kind, info).encode("utf-8"))

    def do_CONNECT(self):
        self.send(404, "text/plain", b"not found")

    do_POST = do_CONNECT

    def send(self, status, ctype, body):
        self.send_response(status)
        self.send_header("Content-Type", ctype)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def log_message(self, fmt, *args):
        sys.stdout.write("%s\n" % (fmt % args))
        sys.stdout.flush()


if __name__ == "__main__":
    port = int(sys.argv[1] if len(sys.argv) > 1 else os.environ.get("LASTFM_PORT", "8642"))
    ThreadingHTTPServer(("127.0.0.1", port), Handler).serve_forever()
