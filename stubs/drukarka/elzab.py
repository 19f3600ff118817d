"""Protokół Elzab drukarki zastępczej (stand-in, nie prawdziwe urządzenie).

Moduł dla stubs/drukarka/drukarka.py (--protokol elzab). Odpowiada na polecenia sterownika Elzab
(Elzab.cs) dokładnie w takiej postaci, w jakiej sterownik je wysyła i odczytuje; układ bajtów
wzięto z kodu sterownika, nie z dokumentacji producenta. Każde polecenie zaczyna się od ESC (0x1B):

  F6           typ drukarki          -> ACK, numer modelu (149), wersja (3)
  FF           test połączenia       -> ACK, 44
  D1           stawki VAT            -> ACK, 7 x 2 bajty (128,0 nieaktywna; 64,0 zw; inaczej
                                        wartość*10000 starszym bajtem naprzód), w kolejności A-G
  21           otwarcie paragonu     -> ACK / NAK
  4D           otwarcie faktury      -> ACK / NAK, potem 20 bajtów numeru bez ESC -> 0
  4E + 240     dane nabywcy (6x40)   -> 0;  4F + 13  NIP nabywcy faktury -> 0
  06 20 + 48   pozycja, 06 2D + 48   storno: nazwa 28, znacznik '0'/'1', ilość Int32 + liczba
               miejsc po przecinku, jednostka 4, cena UInt32 w groszach, ESC, symbol stawki,
               wartość UInt32 w groszach; bez odpowiedzi (sterownik czyta potem status)
  18 + 5       rabat (' ' narzut, '-' rabat) na ostatnią pozycję, kwota UInt32; bez odpowiedzi
  17 20 + 9    opakowanie: 'S' sprzedaż / 'Z' zwrot, numer Int16, ilość Int16, cena Int32 -> ACK/NAK
  07 + 4       suma paragonu UInt32; bez odpowiedzi
  09 typ tekst 0A  linia dodatkowa, szerokość tekstu zależna od typu (60 = numer paragonu)
  81 / 82 + 18 wpłata / reszta: 1, 13 spacji, kwota UInt32; bez odpowiedzi
  4B + 42      NIP nabywcy na paragonie -> 0 (inna wartość: znak o kodzie poniżej spacji)
  24           zamknięcie -> ACK / NAK;  23  anulowanie -> ACK / NAK
  9B 94 95 96  bajty statusu (ElzabFlagiEnum: kolejno bity 0-7, 8-15, 16-23, 24-31)
  25           raport dobowy -> ACK / NAK;  57  szuflada -> ACK;  2A  dokończenie wydruku -> ACK/NAK
  90           kod ostatniego błędu (1 bajt)

Symbole stawek: sterownik przypisuje pozycji i odpowiedzi D1 symbol z tablicy {1,2,3,4,6,7,5}, więc
tu A=1, B=2, C=3, D=4, E=6, F=7, G=5. Przełączniki: "brak-papieru" (drukarka.papier) i
"brak-raportu" (niewykonany raport dobowy; raport dobowy usuwa ten plik). Drukarka odpowiada z
własnego stanu: tabeli stawek, otwartego paragonu, sumy bieżącej i kaucji, i zapisuje do logu to,
co by wydrukowała.
"""
import os
from decimal import Decimal, ROUND_HALF_UP

ESC = 0x1B
ACK = 6
NAK = 21
LITERY = "ABCDEFG"
SYMBOLE = [1, 2, 3, 4, 6, 7, 5]
SZEROKOSCI = {48: 28, 49: 31, 50: 22, 51: 27, 52: 30, 53: 26, 54: 26, 55: 30,
              56: 31, 57: 25, 58: 30, 59: 26, 60: 32, 61: 24, 62: 31, 63: 22}
# Długość całego polecenia (z ESC) dla poleceń o stałej długości.
DLUGOSCI = {0xF6: 2, 0xFF: 2, 0xD1: 2, 0x21: 2, 0x4D: 2, 0x4E: 242, 0x4F: 15, 0x06: 51,
            0x18: 7, 0x17: 12, 0x07: 6, 0x81: 20, 0x82: 20, 0x4B: 44, 0x24: 2, 0x23: 2,
            0x9B: 2, 0x94: 2, 0x95: 2, 0x96: 2, 0x25: 2, 0x57: 2, 0x2A: 2, 0x90: 2}
MODEL = 149
WERSJA = 3
ID_DRUKARKI = 44


def kwota(grosze):
    znak = "-" if grosze < 0 else ""
    return "%s%d.%02d" % (znak, abs(grosze) // 100, abs(grosze) % 100)


def tekst(bajty):
    return bytes(bajty).decode("cp852", "replace").rstrip()


def liczba(bajty, ze_znakiem=False):
    return int.from_bytes(bytes(bajty), "little", signed=ze_znakiem)


class Paragon:
    def __init__(self, faktura):
        self.faktura = faktura
        self.suma = 0                 # grosze, pozycje z rabatami i narzutami, bez kaucji
        self.sumy_stawek = {}         # litera -> grosze
        self.kaucje = 0
        self.salda = {}               # (nazwa, litera) -> sprzedana wartość, do kontroli storna
        self.ostatnia = None          # litera ostatniej sprzedanej pozycji (dla rabatu)
        self.podsumowanie = None
        self.stopka = []              # linie drukowane przy zamknięciu, w kolejności nadejścia


class Protokol:
    def __init__(self, drukarka):
        self.d = drukarka
        self.bufor = bytearray()
        self.paragon = None
        self.czeka_na_numer_faktury = False
        self.uniewazniony = False     # bieżący paragon anulowany (bit UniewaznienieParagonu)
        self.zaleglosc = []           # wydruk zatrzymany przez brak papieru
        self.blad = 0
        self.raport = {}              # litera -> grosze od ostatniego raportu dobowego
        self.paragony = 0
        self.anulowane = 0

    # --- wspólne -------------------------------------------------------------------------------

    def odbierz(self, dane):
        self.bufor += dane
        odpowiedz = bytearray()
        while self.bufor:
            if self.czeka_na_numer_faktury:
                if len(self.bufor) < 20:
                    break
                odpowiedz += self.numer_faktury(self.bufor[:20])
                del self.bufor[:20]
                continue
            if self.bufor[0] != ESC:
                self.d.drukuj("?? bajt 0x%02x poza poleceniem" % self.bufor[0])
                self.blad = 49
                del self.bufor[:1]
                continue
            if len(self.bufor) < 2:
                break
            kod = self.bufor[1]
            if kod == 0x09:
                if len(self.bufor) < 3:
                    break
                dlugosc = 3 + SZEROKOSCI.get(self.bufor[2], 0) + 1
            else:
                dlugosc = DLUGOSCI.get(kod)
            if dlugosc is None:
                self.d.drukuj("?? nieznane polecenie ESC 0x%02x" % kod)
                self.blad = 49
                del self.bufor[:2]
                odpowiedz.append(NAK)
                continue
            if len(self.bufor) < dlugosc:
                break
            polecenie = bytes(self.bufor[:dlugosc])
            del self.bufor[:dlugosc]
            odpowiedz += self.wykonaj(kod, polecenie)
        return bytes(odpowiedz)

    def wykonaj(self, kod, p):
        if kod == 0xF6:
            return bytes([ACK, MODEL, WERSJA])
        if kod == 0xFF:
            return bytes([ACK, ID_DRUKARKI])
        if kod == 0xD1:
            return bytes([ACK]) + b"".join(self.bajty_stawki(s) for s in self.d.stawki)
        if kod in (0x9B, 0x94, 0x95, 0x96):
            return bytes([self.status()[[0x9B, 0x94, 0x95, 0x96].index(kod)]])
        if kod == 0x90:
            return bytes([self.blad])
        if kod in (0x21, 0x4D):
            return self.otworz(kod == 0x4D)
        if kod == 0x4E:
            return self.dane_nabywcy(p[2:])
        if kod == 0x4F:
            return self.nip_faktury(p[2:])
        if kod == 0x06:
            self.pozycja(p[2] == 0x2D, p[3:])
            return b""
        if kod == 0x18:
            self.rabat(p[2] == ord(" "), liczba(p[3:7]))
            return b""
        if kod == 0x17:
            return self.opakowanie(p[2:])
        if kod == 0x07:
            if self.paragon:
                self.paragon.podsumowanie = liczba(p[2:6])
            return b""
        if kod == 0x09:
            self.linia_dodatkowa(p[2], p[3:-1])
            return b""
        if kod in (0x81, 0x82):
            if self.paragon:
                self.paragon.stopka.append("%-20s %10s" % ("WPŁATA GOTÓWKA" if kod == 0x81 else "RESZTA", kwota(liczba(p[16:20]))))
            return b""
        if kod == 0x4B:
            return self.nip_nabywcy(p[2:])
        if kod == 0x24:
            return self.zamknij()
        if kod == 0x23:
            return self.anuluj()
        if kod == 0x25:
            return self.raport_dobowy()
        if kod == 0x57:
            self.d.drukuj("[szuflada otwarta]")
            return bytes([ACK])
        if kod == 0x2A:
            return self.dokoncz()
        return bytes([NAK])

    @staticmethod
    def bajty_stawki(stawka):
        if stawka is None:
            return bytes([128, 0])
        if stawka == "zw":
            return bytes([64, 0])
        wartosc = int(round(stawka * 100))
        return bytes([wartosc >> 8, wartosc & 0xFF])

    def opis_stawki(self, litera):
        s = self.d.stawki[LITERY.index(litera)]
        return "%s zw" % litera if s == "zw" else "%s %g%%" % (litera, s)

    def brak_raportu(self):
        return self.d.przelacznik("brak-raportu")

    def status(self):
        b0 = 0x01 | 0x02 | 0x08
        b1 = (0x02 if self.zaleglosc else 0) | (0x08 if self.brak_raportu() else 0)
        b2 = (0x02 if not self.d.papier else 0) | (0x10 if self.uniewazniony else 0) | (0x40 if self.zaleglosc else 0)
        return [b0, b1, b2, 0]

    def odmowa(self, kod):
        self.blad = kod
        return bytes([NAK])

    def uniewaznij(self, kod, powod):
        """Błąd w trakcie paragonu: drukarka anuluje paragon i ustawia bit unieważnienia."""
        self.blad = kod
        self.d.drukuj("!! błąd %d: %s" % (kod, powod))
        if self.paragon:
            self.d.drukuj("*** PARAGON ANULOWANY ***")
            self.anulowane += 1
            self.paragon = None
        self.uniewazniony = True

    # --- dokument ------------------------------------------------------------------------------

    def otworz(self, faktura):
        if not self.d.papier:
            return self.odmowa(0)
        if self.brak_raportu():
            return self.odmowa(0)
        if self.paragon or self.zaleglosc:
            return self.odmowa(51)
        self.paragon = Paragon(faktura)
        self.uniewazniony = False
        self.blad = 0
        if faktura:
            self.czeka_na_numer_faktury = True
        else:
            self.d.drukuj("======== PARAGON FISKALNY ========")
        return bytes([ACK])

    def numer_faktury(self, bajty):
        self.czeka_na_numer_faktury = False
        self.d.drukuj("======== FAKTURA nr %s ========" % tekst(bajty))
        return bytes([1 if any(b < 0x20 for b in bajty) else 0])

    def dane_nabywcy(self, bajty):
        if self.paragon and self.paragon.faktura:
            for i in range(6):
                linia = tekst(bajty[40 * i:40 * (i + 1)])
                if linia:
                    self.d.drukuj("Nabywca: %s" % linia)
        return bytes([1 if any(b < 0x20 for b in bajty) else 0])

    def nip_faktury(self, bajty):
        if self.paragon and self.paragon.faktura and tekst(bajty):
            self.d.drukuj("NIP nabywcy: %s" % tekst(bajty))
        return bytes([1 if any(b < 0x20 for b in bajty) else 0])

    def pozycja(self, storno, d):
        nazwa = tekst(d[0:28])
        ilosc = Decimal(liczba(d[29:33], True)).scaleb(-d[33])
        jednostka = tekst(d[34:38])
        cena = liczba(d[38:42])
        symbol = d[43]
        wartosc = liczba(d[44:48])
        if not self.paragon:
            return self.uniewaznij(51, "pozycja poza paragonem")
        if not self.d.papier:
            return
        if d[42] != ESC:
            return self.uniewaznij(72, "brak sekwencji Esc,ST")
        if symbol not in SYMBOLE or self.d.stawki[SYMBOLE.index(symbol)] is None:
            return self.uniewaznij(73, "stawka o symbolu %d nieaktywna" % symbol)
        if int((ilosc * cena).quantize(Decimal(1), ROUND_HALF_UP)) != wartosc:
            return self.uniewaznij(75, "wartość %s niezgodna z %s x %s" % (kwota(wartosc), ilosc, kwota(cena)))
        if wartosc == 0:
            return self.uniewaznij(82, "zerowa wartość pozycji")
        litera = LITERY[SYMBOLE.index(symbol)]
        klucz = (nazwa, litera)
        if storno:
            if self.paragon.salda.get(klucz, 0) < wartosc:
                return self.uniewaznij(74, "storno ponad sprzedaż: %s" % nazwa)
            self.paragon.salda[klucz] -= wartosc
            wartosc = -wartosc
            self.paragon.ostatnia = None
        else:
            self.paragon.salda[klucz] = self.paragon.salda.get(klucz, 0) + wartosc
            self.paragon.ostatnia = litera
        self.dodaj(litera, wartosc)
        self.d.drukuj("%s%-28s %s %s x %s = %10s %s" % ("STORNO " if storno else "", nazwa, ilosc.normalize(),
                                                        jednostka, kwota(cena), kwota(wartosc), litera))

    def rabat(self, narzut, grosze):
        if not self.paragon:
            return self.uniewaznij(51, "rabat poza paragonem")
        if not self.d.papier:
            return
        if self.paragon.ostatnia is None:
            return self.uniewaznij(87, "rabat / narzut nie po pozycji sprzedaży")
        litera = self.paragon.ostatnia
        if not narzut and grosze >= self.paragon.sumy_stawek[litera]:
            return self.uniewaznij(50, "rabat większy od wartości")
        self.paragon.ostatnia = None
        self.dodaj(litera, grosze if narzut else -grosze)
        self.d.drukuj("  %-34s %10s %s" % ("narzut" if narzut else "rabat", kwota(grosze if narzut else -grosze), litera))

    def dodaj(self, litera, grosze):
        self.paragon.suma += grosze
        self.paragon.sumy_stawek[litera] = self.paragon.sumy_stawek.get(litera, 0) + grosze

    def opakowanie(self, d):
        operacja = chr(d[1])
        numer = liczba(d[2:4], True)
        ilosc = liczba(d[4:6], True)
        cena = liczba(d[6:10], True)
        if not self.paragon:
            return self.odmowa(51)
        if not self.d.papier:
            return self.odmowa(0)
        wartosc = ilosc * cena * (1 if operacja == "S" else -1)
        self.paragon.kaucje += wartosc
        self.d.drukuj("KAUCJA %s nr %d: %d x %s = %10s" % ("POBRANA" if operacja == "S" else "ZWRÓCONA", numer, ilosc,
                                                         kwota(cena), kwota(wartosc)))
        return bytes([ACK])

    def linia_dodatkowa(self, typ, bajty):
        if not self.paragon:
            self.blad = 51
            return
        self.paragon.stopka.append(("Nr: %s" if typ == 60 else "%s") % tekst(bajty))

    def nip_nabywcy(self, bajty):
        if self.paragon:
            self.paragon.stopka.append("NIP NABYWCY: %s" % tekst(bajty))
        return bytes([1 if any(b < 0x20 for b in bajty) else 0])

    def zamknij(self):
        p = self.paragon
        if not p:
            return self.odmowa(51)
        if p.podsumowanie != p.suma:
            self.uniewaznij(55, "suma z komputera %s, wyliczona %s" % (kwota(p.podsumowanie or 0), kwota(p.suma)))
            return bytes([NAK])
        wydruk = ["%-20s %10s" % ("SUMA PTU " + self.opis_stawki(l), kwota(g)) for l, g in sorted(p.sumy_stawek.items())]
        wydruk.append("%-20s %10s" % ("SUMA PLN", kwota(p.suma)))
        if p.kaucje:
            wydruk.append("%-20s %10s" % ("KAUCJE", kwota(p.kaucje)))
        wydruk += p.stopka
        wydruk.append("======== KONIEC %s ========" % ("FAKTURY" if p.faktura else "PARAGONU"))
        for litera, grosze in p.sumy_stawek.items():
            self.raport[litera] = self.raport.get(litera, 0) + grosze
        self.paragony += 1
        self.paragon = None
        if not self.d.papier:
            # Paragon jest już zapisany, ale wydruk stoi do dokończenia (ESC 2A).
            self.zaleglosc = wydruk
            self.d.drukuj("[brak papieru: wydruk zatrzymany]")
            return bytes([NAK])
        for linia in wydruk:
            self.d.drukuj(linia)
        return bytes([ACK])

    def anuluj(self):
        if not self.paragon:
            return self.odmowa(51)
        if not self.d.papier:
            return self.odmowa(0)
        self.czeka_na_numer_faktury = False
        self.d.drukuj("*** PARAGON ANULOWANY ***")
        self.anulowane += 1
        self.paragon = None
        self.uniewazniony = True
        return bytes([ACK])

    def dokoncz(self):
        if self.zaleglosc and not self.d.papier:
            return self.odmowa(0)
        if self.zaleglosc:
            self.d.drukuj("[dokończenie wydruku]")
            for linia in self.zaleglosc:
                self.d.drukuj(linia)
            self.zaleglosc = []
        return bytes([ACK])

    def raport_dobowy(self):
        if not self.d.papier:
            return self.odmowa(0)
        if self.paragon:
            return self.odmowa(51)
        self.d.drukuj("======== RAPORT DOBOWY ========")
        for litera, grosze in sorted(self.raport.items()):
            self.d.drukuj("%-20s %10s" % ("SPRZEDAŻ " + self.opis_stawki(litera), kwota(grosze)))
        self.d.drukuj("%-20s %10s" % ("RAZEM", kwota(sum(self.raport.values()))))
        self.d.drukuj("paragony: %d, anulowane: %d" % (self.paragony, self.anulowane))
        self.raport = {}
        self.paragony = self.anulowane = 0
        if self.brak_raportu():
            os.remove(os.path.join(self.d.katalog_przelacznikow, "brak-raportu"))
        return bytes([ACK])
