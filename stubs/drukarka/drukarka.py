#!/usr/bin/env python3
"""Drukarka zastępcza (stand-in): udaje drukarkę fiskalną na jednym końcu pseudoterminala.

Urządzenia nie ma w tym środowisku, więc ten program odpowiada na polecenia sterowników w ich
protokole (moduły posnet.py, elzab.py, upos.py obok), z własnego stanu: tabeli stawek VAT,
otwartego paragonu i przełączników (np. brak papieru). To, co drukarka by wydrukowała, trafia do
logu. Drugi koniec pseudoterminala jest dowiązany pod nazwą portu podaną w --port (np. /dev/ttyUSB0,
którą SerialPort.GetPortNames pokazuje).

Przełącznik X jest włączony, gdy w katalogu --przelaczniki istnieje plik o nazwie X
(np. "brak-papieru").

  python3 drukarka.py --port /tmp/ttyDRUK --protokol posnet --log /tmp/druk.log \
      --stawki A=23,B=8,C=5,D=0,E=zw --przelaczniki /tmp/druk.sw
"""
import argparse
import importlib
import os
import select
import signal
import sys
import time
import tty

TUTAJ = os.path.dirname(os.path.abspath(__file__))


class Drukarka:
    """Stan wspólny dla protokołów: stawki VAT (7 pozycji A-G), przełączniki i log wydruku."""

    def __init__(self, stawki, przelaczniki, log):
        self.stawki = stawki
        self.katalog_przelacznikow = przelaczniki
        self.plik_logu = log

    def przelacznik(self, nazwa):
        return bool(self.katalog_przelacznikow) and os.path.exists(os.path.join(self.katalog_przelacznikow, nazwa))

    @property
    def papier(self):
        return not self.przelacznik("brak-papieru")

    def drukuj(self, tekst):
        with open(self.plik_logu, "a", encoding="utf-8") as f:
            f.write(time.strftime("%H:%M:%S ") + tekst + "\n")


def parsuj_stawki(tekst):
    """'A=23,B=8,E=zw' -> [23.0, 8.0, None, None, 'zw', None, None]; brak wpisu = stawka nieaktywna."""
    stawki = [None] * 7
    for wpis in filter(None, (tekst or "").split(",")):
        litera, _, wartosc = wpis.partition("=")
        stawki["ABCDEFG".index(litera.strip().upper())] = "zw" if wartosc.strip().lower() == "zw" else float(wartosc)
    return stawki


def main():
    p = argparse.ArgumentParser()
    p.add_argument("--port", required=True)
    p.add_argument("--protokol", required=True, choices=["posnet", "elzab", "upos"])
    p.add_argument("--log", required=True)
    p.add_argument("--stawki", default="A=23,B=8,C=5,D=0,E=zw")
    p.add_argument("--przelaczniki", default="")
    a = p.parse_args()

    sys.path.insert(0, TUTAJ)
    drukarka = Drukarka(parsuj_stawki(a.stawki), a.przelaczniki, a.log)
    protokol = importlib.import_module(a.protokol).Protokol(drukarka)

    # Drukarka trzyma własny deskryptor końca podrzędnego, więc zamknięcie portu przez sterownik
    # nie kończy pseudoterminala i port można otwierać wielokrotnie.
    glowny, podrzedny = os.openpty()
    tty.setraw(podrzedny)
    if os.path.lexists(a.port):
        os.remove(a.port)
    os.symlink(os.ttyname(podrzedny), a.port)
    signal.signal(signal.SIGTERM, lambda *_: sys.exit(0))
    drukarka.drukuj("START %s na %s" % (a.protokol, a.port))
    try:
        while True:
            gotowe, _, _ = select.select([glowny], [], [], 1.0)
            if not gotowe:
                continue
            try:
                dane = os.read(glowny, 4096)
            except OSError:
                time.sleep(0.05)
                continue
            odpowiedz = protokol.odbierz(dane)
            if odpowiedz:
                os.write(glowny, odpowiedz)
    finally:
        if os.path.islink(a.port):
            os.remove(a.port)


if __name__ == "__main__":
    main()
