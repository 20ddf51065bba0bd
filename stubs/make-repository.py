#!/usr/bin/env python3
# Stand-in for the maker's download site: builds the sample repository (update catalog, ISV
# catalog, update packages, driver-pack catalog, driver library) from the text sources in
# stubs/repository/source into a folder that `python3 -m http.server --bind 127.0.0.1 PORT`
# serves. Binary files (packages, cab files) are made here, never committed.
#
#   make-repository.py [--port 8765] [--standin UpdatePackage.exe] [--collector InventoryCollector.exe] [OUT]
#
# OUT defaults to stubs/repository. Packages are copies of the update package stand-in made with
# stubs/UpdatePackage/make-package.sh (identities in source/packages.txt); the collector component
# is a copy of the inventory collector stand-in. The catalogs get each file's size and MD5 and a
# baseLocation on http://127.0.0.1:PORT; each is written as XML and packed into a cab (gcab).
# Made in OUT:
#   TorritixClientCatalog.xml/.cab      update catalog (packages under drivers/, bios/, applications/)
#   TorritixClientIsvCatalog.xml/.cab   ISV catalog (isv/)
#   collector/InventoryCollector.exe    inventory collector named by the catalog
#   DriverLibraryCatalog.xml, TorritixDriverLibraryCatalog.cab   driver-pack catalog
#   driverlibrary/<name>.cab            driver libraries (one per folder of source/driverlibrary)
import argparse
import hashlib
import os
import re
import shlex
import shutil
import subprocess
import sys

HERE = os.path.dirname(os.path.abspath(__file__))
SOURCE = os.path.join(HERE, "repository", "source")


def first_existing(*paths):
    for path in paths:
        if os.path.isfile(path):
            return path
    return None


def file_facts(path):
    with open(path, "rb") as f:
        data = f.read()
    return len(data), hashlib.md5(data).hexdigest()


def make_cab(cab, folder, files):
    """Packs files (relative to folder) into cab with gcab."""
    if os.path.exists(cab):
        os.remove(cab)
    subprocess.run(["gcab", "-c", "-z", os.path.abspath(cab)] + files, cwd=folder, check=True)


def fill(text, facts, port):
    """Sets size and hashMD5 of the entries whose path is in facts, and the port of baseLocation."""
    def entry(match):
        tag = match.group(0)
        path = re.search(r'\spath="([^"]*)"', tag)
        if path and path.group(1) in facts:
            size, md5 = facts[path.group(1)]
            tag = re.sub(r'\ssize="[^"]*"', ' size="%d"' % size, tag)
            tag = re.sub(r'\shashMD5="[^"]*"', ' hashMD5="%s"' % md5, tag)
        return tag
    text = re.sub(r'<(?:SoftwareComponent|InventoryComponent|DriverPackage)\b[^>]*>', entry, text)
    return re.sub(r'(baseLocation="http://127\.0\.0\.1):\d+', r'\g<1>:%d' % port, text)


def write_catalog(out, source_name, target_name, cab_name, facts, port):
    with open(os.path.join(SOURCE, source_name), encoding="utf-8") as f:
        text = fill(f.read(), facts, port)
    with open(os.path.join(out, target_name), "w", encoding="utf-8") as f:
        f.write(text)
    make_cab(os.path.join(out, cab_name), out, [target_name])


def main():
    parser = argparse.ArgumentParser(description="Builds the sample repository.")
    parser.add_argument("--port", type=int, default=8765)
    parser.add_argument("--standin", help="UpdatePackage.exe (default: stubs/UpdatePackage/bin/*/net48)")
    parser.add_argument("--collector", help="InventoryCollector.exe (default: stubs/InventoryCollector/bin/*/net48)")
    parser.add_argument("out", nargs="?", default=os.path.join(HERE, "repository"))
    args = parser.parse_args()

    standin = args.standin or first_existing(
        *[os.path.join(HERE, "UpdatePackage", "bin", c, "net48", "UpdatePackage.exe") for c in ("Release", "Debug")])
    collector = args.collector or first_existing(
        *[os.path.join(HERE, "InventoryCollector", "bin", c, "net48", "InventoryCollector.exe") for c in ("Release", "Debug")])
    if not standin or not collector:
        sys.exit("build the stand-ins first (dotnet build TorritixCommandUpdate.slnx), or pass --standin and --collector")
    out = os.path.abspath(args.out)
    os.makedirs(out, exist_ok=True)
    facts = {}

    # Update packages.
    with open(os.path.join(SOURCE, "packages.txt"), encoding="utf-8") as f:
        for line in f:
            if not line.strip() or line.startswith("#"):
                continue
            words = shlex.split(line)
            target = os.path.join(out, words[0])
            subprocess.run(["bash", os.path.join(HERE, "UpdatePackage", "make-package.sh"), "--standin", standin, target] + words[1:],
                           check=True, stdout=subprocess.DEVNULL)
            facts[words[0]] = file_facts(target)

    # Inventory collector.
    target = os.path.join(out, "collector", "InventoryCollector.exe")
    os.makedirs(os.path.dirname(target), exist_ok=True)
    shutil.copyfile(collector, target)
    facts["collector/InventoryCollector.exe"] = file_facts(target)

    write_catalog(out, "TorritixClientCatalog.xml", "TorritixClientCatalog.xml", "TorritixClientCatalog.cab", facts, args.port)
    write_catalog(out, "TorritixClientIsvCatalog.xml", "TorritixClientIsvCatalog.xml", "TorritixClientIsvCatalog.cab", facts, args.port)

    # Driver libraries, then the driver-pack catalog that lists them.
    libraries = os.path.join(SOURCE, "driverlibrary")
    os.makedirs(os.path.join(out, "driverlibrary"), exist_ok=True)
    for name in sorted(os.listdir(libraries)):
        folder = os.path.join(libraries, name)
        files = sorted(os.path.relpath(os.path.join(d, f), folder) for d, _, fs in os.walk(folder) for f in fs)
        cab = os.path.join(out, "driverlibrary", name + ".cab")
        make_cab(cab, folder, files)
        facts[name + ".cab"] = file_facts(cab)
    write_catalog(out, "DriverLibraryCatalog.xml", "DriverLibraryCatalog.xml", "TorritixDriverLibraryCatalog.cab", facts, args.port)

    print("repository made in %s; serve it with: cd %s && python3 -m http.server --bind 127.0.0.1 %d" % (out, out, args.port))


if __name__ == "__main__":
    main()
