#!/usr/bin/env python3
# Makes the binary sample content of the stand-in phones (stand-ins for a real phone's photos,
# music, videos and installed APKs): tiny images, sounds and a video by ffmpeg's test sources, and
# minimal APKs (a zip holding a binary AndroidManifest.xml). Run from the repository root:
#     python3 stubs/phones/make-samples.py
# The XML content files (device.xml, contacts.xml, ...) are written by hand; media.xml is written
# by the stand-in phone when it first scans the sdcard folder.
import os, struct, subprocess, zipfile

HERE = os.path.dirname(os.path.abspath(__file__))


def ffmpeg(*args):
    out = args[-1]
    os.makedirs(os.path.dirname(out), exist_ok=True)
    subprocess.run(["ffmpeg", "-v", "error", "-y", *args], check=True)


def image(out, source, size):
    args = ["-f", "lavfi", "-i", "%s=size=%s" % (source, size), "-frames:v", "1"]
    if out.endswith(".jpg"):
        args += ["-q:v", "20"]
    ffmpeg(*args, out)


def sound(out, freq, secs, title, artist, album):
    args = ["-f", "lavfi", "-i", "sine=frequency=%d:duration=%s:sample_rate=8000" % (freq, secs), "-ac", "1"]
    if out.endswith(".mp3"):
        args += ["-b:a", "8k", "-metadata", "title=" + title, "-metadata", "artist=" + artist,
                 "-metadata", "album=" + album, "-metadata", "date=2014", "-id3v2_version", "3"]
    else:
        args += ["-c:a", "pcm_u8"]
    ffmpeg(*args, out)


def video(out):
    ffmpeg("-f", "lavfi", "-i", "testsrc=size=64x48:rate=10:duration=1", "-c:v", "libx264",
           "-pix_fmt", "yuv420p", "-crf", "40", "-movflags", "+faststart", out)


# --- binary XML (AXML) for AndroidManifest.xml --------------------------------------------------

ANDROID_NS = "http://schemas.android.com/apk/res/android"
RES_IDS = {"label": 0x01010001, "minSdkVersion": 0x0101020c, "versionCode": 0x0101021b, "versionName": 0x0101021c}
TYPE_STRING, TYPE_INT_DEC = 0x03, 0x10


def chunk(ctype, header, body):
    return struct.pack("<HHI", ctype, 8 + len(header), 8 + len(header) + len(body)) + header + body


def manifest(package, version_code, version_name, label):
    strings = list(RES_IDS)  # attribute names with resource ids come first, in resource-map order
    for s in ["android", ANDROID_NS, "package", "manifest", "uses-sdk", "application", package, version_name, label]:
        if s not in strings:
            strings.append(s)
    idx = strings.index

    data = b""
    offsets = []
    for s in strings:
        offsets.append(len(data))
        enc = s.encode("utf-16-le")
        data += struct.pack("<H", len(s)) + enc + b"\0\0"
    while len(data) % 4:
        data += b"\0"
    header = struct.pack("<IIIII", len(strings), 0, 0, 8 + 20 + 4 * len(strings), 0)
    pool = chunk(0x0001, header, b"".join(struct.pack("<I", o) for o in offsets) + data)
    resmap = chunk(0x0180, b"", b"".join(struct.pack("<I", RES_IDS[s]) for s in RES_IDS))

    def node_header(line=1):
        return struct.pack("<Ii", line, -1)

    def attr(ns, name, value):
        if isinstance(value, int):
            return struct.pack("<iiiHBBi", ns, idx(name), -1, 8, 0, TYPE_INT_DEC, value)
        return struct.pack("<iiiHBBi", ns, idx(name), idx(value), 8, 0, TYPE_STRING, idx(value))

    def start(name, attrs):
        body = struct.pack("<iiHHHHHH", -1, idx(name), 20, 20, len(attrs), 0, 0, 0) + b"".join(attrs)
        return chunk(0x0102, node_header(), body)

    def end(name):
        return chunk(0x0103, node_header(), struct.pack("<ii", -1, idx(name)))

    a = idx(ANDROID_NS)
    ns_body = struct.pack("<ii", idx("android"), a)
    xml = (chunk(0x0100, node_header(), ns_body)
           + start("manifest", [attr(a, "versionCode", version_code), attr(a, "versionName", version_name),
                                attr(-1, "package", package)])
           + start("uses-sdk", [attr(a, "minSdkVersion", 9)]) + end("uses-sdk")
           + start("application", [attr(a, "label", label)]) + end("application")
           + end("manifest")
           + chunk(0x0101, node_header(), ns_body))
    return chunk(0x0003, b"", pool + resmap + xml)


def apk(out, package, version_code, version_name, label):
    os.makedirs(os.path.dirname(out), exist_ok=True)
    with zipfile.ZipFile(out, "w", zipfile.ZIP_DEFLATED) as z:
        z.writestr(zipfile.ZipInfo("AndroidManifest.xml", (2015, 4, 17, 0, 0, 0)),
                   manifest(package, version_code, version_name, label))
        z.writestr(zipfile.ZipInfo("classes.dex", (2015, 4, 17, 0, 0, 0)), b"dex\n035\0")


def main():
    a = os.path.join(HERE, "alice")
    b = os.path.join(HERE, "bob")
    daemon = ("com.syromex.mobilego", 330, "3.3.0", "Daemon")

    image(a + "/sdcard/DCIM/Camera/IMG_20150410_101500.jpg", "testsrc", "48x36")
    image(a + "/sdcard/DCIM/Camera/IMG_20150411_183000.jpg", "smptebars", "48x36")
    image(a + "/sdcard/Pictures/Screenshots/Screenshot_20150412.png", "rgbtestsrc", "24x16")
    image(a + "/contact-photo.jpg", "mandelbrot", "24x24")
    sound(a + "/sdcard/Music/Morning Tune.mp3", 440, "1.5", "Morning Tune", "The Testers", "Sample Songs")
    sound(a + "/sdcard/Music/Doorbell.wav", 660, "0.5", "", "", "")
    video(a + "/sdcard/DCIM/Camera/VID_20150410_102000.mp4")
    apk(a + "/apps/com.syromex.mobilego.apk", *daemon)
    apk(a + "/apps/com.example.notes.apk", "com.example.notes", 12, "1.2", "Notes")
    apk(a + "/apps/com.example.weather.apk", "com.example.weather", 40, "4.0.1", "Weather")

    image(b + "/sdcard/DCIM/Camera/IMG_20150301_090000.jpg", "testsrc2", "48x36")
    image(b + "/sdcard/Pictures/Holiday/beach.png", "rgbtestsrc", "24x16")
    image(b + "/contact-photo.jpg", "cellauto", "24x24")
    sound(b + "/sdcard/Music/Evening Tune.mp3", 330, "1", "Evening Tune", "The Testers", "Sample Songs")
    sound(b + "/sdcard/Music/Alarm.wav", 880, "0.5", "", "", "")
    video(b + "/sdcard/Movies/clip.mp4")
    apk(b + "/apps/com.syromex.mobilego.apk", *daemon)
    apk(b + "/apps/com.example.chess.apk", "com.example.chess", 7, "0.7", "Chess")


if __name__ == "__main__":
    main()
