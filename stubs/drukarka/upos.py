"""Protokół UPOS drukarki zastępczej (stand-in, nie prawdziwa drukarka) dla sterownika UPOS.

Napisany z kodu sterownika (UPOS.cs: co wysyła i co odczytuje). Ramka polecenia to
ESC MFB <kod> dane ESC MFE, pola danych dzielą ESC MFB1 i ESC MFB2; status rozszerzony to
ESC '+' 0x0c. Na każdą ramkę drukarka odpowiada ACK albo NAK, a na autotest, pytanie o stawki
VAT i status - odpowiedzią ESC 'r' 0x00 <długość> dane. Odpowiada z własnego stanu: tabeli stawek
(drukarka.stawki), otwartego paragonu lub faktury z sumą bieżącą, listy opakowań, wydruku
niefiskalnego, sum dobowych i przełącznika papieru (drukarka.papier). Do logu trafia to, co
drukarka by wydrukowała, z wyliczonymi przez nią sumami, wpłatą i resztą.
"""
from decimal import Decimal, InvalidOperation, ROUND_HALF_UP

ESC, MFB, MFB1, MFB2, MFE, LF = 0x1b, 0x80, 0x81, 0x82, 0x83, 0x0a
ACK, NAK = b"\x06", b"\x15"
KODOWANIE = "cp852"
LITERY = "ABCDEFG"
GROSZ = Decimal("0.01")


def kwota(tekst):
    """'12,30' lub '12.30' -> Decimal; None, gdy to nie liczba."""
    try:
        return Decimal(tekst.strip().replace(",", "."))
    except InvalidOperation:
        return None


def zl(wartosc):
    return "%.2f" % wartosc


def pola(dane):
    """Dzieli dane ramki po ESC MFB1 / ESC MFB2: [pole0, pole po MFB1, pole po MFB2]."""
    wynik = [bytearray()]
    i = 0
    while i < len(dane):
        if dane[i] == ESC and i + 1 < len(dane) and dane[i + 1] in (MFB1, MFB2):
            wynik.append(bytearray())
            i += 2
            continue
        wynik[-1].append(dane[i])
        i += 1
    return [bytes(p) for p in wynik]


class Dokument:
    """Otwarty paragon albo faktura (nr faktury nie jest None)."""

    def __init__(self, nr_faktury):
        self.nr_faktury = nr_faktury
        self.pozycje = []        # słowniki: nazwa, stawka, wartosc, rabat (ze znakiem), storno
        self.podsumowany = False
        self.wplata = None
        self.opakowania = Decimal(0)
        self.nip = None

    @property
    def suma(self):
        return sum((p["wartosc"] for p in self.pozycje if not p["storno"]), Decimal(0)) + \
            sum((p["rabat"] for p in self.pozycje), Decimal(0))

    def sumy_stawek(self):
        sumy = {}
        for p in self.pozycje:
            sumy[p["stawka"]] = sumy.get(p["stawka"], Decimal(0)) + (0 if p["storno"] else p["wartosc"]) + p["rabat"]
        return {litera: brutto for litera, brutto in sumy.items() if brutto}


class Protokol:
    def __init__(self, drukarka):
        self.d = drukarka
        self.bufor = bytearray()
        self.dokument = None
        self.niefiskalny = False
        self.zajeta = 0                 # ile kolejnych statusów zgłosi przetwarzanie rozkazu
        self.numer = 0
        self.dobowe = {}                # litera stawki -> sprzedaż brutto od ostatniego raportu
        self.dokumentow = 0
        self.anulowanych = 0

    # --- odbiór ramek ---

    def odbierz(self, dane):
        self.bufor += dane
        odpowiedz = b""
        while True:
            while self.bufor and self.bufor[0] != ESC:
                del self.bufor[0]
            if len(self.bufor) < 3:
                break
            if self.bufor[1] == ord("+"):
                kod = self.bufor[2]
                del self.bufor[:3]
                odpowiedz += self.status() if kod == 0x0c else self.blad("nieznane zapytanie o status %02x" % kod)
            elif self.bufor[1] == MFB:
                koniec = self.bufor.find(bytes([ESC, MFE]), 2)
                if koniec < 0:
                    break
                ramka = bytes(self.bufor[2:koniec])
                del self.bufor[:koniec + 2]
                odpowiedz += self.polecenie(ramka)
            else:
                del self.bufor[0]
        return odpowiedz

    def blad(self, powod):
        self.d.drukuj("[NAK: %s]" % powod)
        return NAK

    def stawka(self, litera):
        """Tekst stawki do wydruku albo None, gdy litera nie jest aktywną stawką."""
        if len(litera) != 1 or chr(litera[0]) not in LITERY:
            return None
        s = self.d.stawki[LITERY.index(chr(litera[0]))]
        return None if s is None else ("zw." if s == "zw" else "%g%%" % s)

    # --- odpowiedzi z danymi ---

    def status(self):
        """12 bajtów: ESC 'r' 0x00 0x08 i 8 bajtów statusu w układzie FP-T260FVA."""
        s = bytearray(8)
        if self.dokument and self.dokument.podsumowany:
            s[0] |= 0x02                # paragon podsumowany
        if self.zajeta:
            self.zajeta -= 1
            s[1] |= 0x01                # przetwarzanie rozkazu w trakcie
        if not self.d.papier:
            s[2] |= 0x03                # koniec papieru oryginału i kopii
        if self.dokument:
            s[4] |= 0x04                # otwarty paragon
        return bytes([ESC, ord("r"), 0x00, 0x08]) + bytes(s)

    def stawki_vat(self):
        """33 bajty: ESC 'r' 0x00 0x1d '7' i po 4 znaki na stawkę A-G (setne części procentu)."""
        tekst = ""
        for s in self.d.stawki:
            tekst += "????" if s is None else "====" if s == "zw" else "%04d" % round(s * 100)
        return bytes([ESC, ord("r"), 0x00, 0x1d, ord("7")]) + tekst.encode("ascii")

    # --- polecenia ---

    def polecenie(self, ramka):
        kod, dane = chr(ramka[0]) if ramka else "", ramka[1:]
        if kod == "L" and dane == b"A":
            # Sterownik czyta 8 bajtów i sprawdza 4 bajty nagłówka.
            return bytes([ESC, ord("r"), 0x00, 0x05]) + b"LAOK"
        if kod == "L" and dane == b"N":
            return self.stawki_vat()
        if kod == "X":
            self.d.drukuj("[szuflada otwarta]")
            return ACK
        if kod == "G":
            return ACK                  # czyszczenie wyświetlacza klienta, nic się nie drukuje
        obsluga = {"C": self.rozpocznij, "D": self.pozycja, "d": self.rabat, "T": self.podsumowanie,
                   "R": self.informacja, "i": self.nabywca, "j": self.nip, "E": self.zakoncz,
                   "r": self.opakowanie, "e": self.zakoncz_z_opakowaniami, "Z": self.linia_niefiskalna,
                   "N": self.koniec_niefiskalnego, "B": self.raport_dobowy}.get(kod)
        if obsluga is None:
            return self.blad("nieznane polecenie %r" % ramka[:8])
        if not self.d.papier:
            return self.blad("brak papieru")
        return obsluga(dane)

    def rozpocznij(self, dane):
        if self.dokument or self.niefiskalny:
            return self.blad("dokument już otwarty")
        nr = dane.decode(KODOWANIE) if dane else None
        if nr is not None and len(nr) > 20:
            return self.blad("numer faktury dłuższy niż 20 znaków")
        self.dokument = Dokument(nr)
        self.d.drukuj("PARAGON FISKALNY" if nr is None else "FAKTURA VAT nr %s" % nr)
        return ACK

    def otwarty(self):
        return self.dokument is not None and not self.dokument.podsumowany

    def pozycja(self, dane):
        p = pola(dane)
        if not self.otwarty():
            return self.blad("pozycja bez otwartego paragonu")
        if len(p) != 3 or b"\0" not in p[0] or not p[1]:
            return self.blad("zła ramka pozycji")
        nazwa, _, komentarz = (x.decode(KODOWANIE) for x in p[0].partition(b"\0"))
        tryb, wartosc, stawka = chr(p[1][0]), kwota(p[1][1:].decode(KODOWANIE)), self.stawka(p[2])
        if stawka is None:
            return self.blad("nieaktywna stawka %r" % p[2])
        if not nazwa or len(nazwa) > 40 or wartosc is None:
            return self.blad("zła nazwa lub wartość pozycji")
        ilosc, _, cena = komentarz.partition(" * ")
        ilosc, cena = kwota(ilosc.split(" ")[0]), kwota(cena)
        if ilosc is None or cena is None or (ilosc * cena).quantize(GROSZ, ROUND_HALF_UP) != abs(wartosc):
            return self.blad("wartość %s nie zgadza się z %s" % (wartosc, komentarz))
        litera = chr(p[2][0])
        if tryb == "a" and wartosc > 0:
            self.dokument.pozycje.append({"nazwa": nazwa, "stawka": litera, "wartosc": wartosc, "rabat": Decimal(0), "storno": False})
            self.d.drukuj("%-40s %s" % (nazwa, komentarz))
            self.d.drukuj("%40s %10s %s" % ("", zl(wartosc), litera))
            return ACK
        if tryb == "c" and wartosc < 0:
            for poz in reversed(self.dokument.pozycje):
                if not poz["storno"] and poz["nazwa"] == nazwa and poz["stawka"] == litera and poz["wartosc"] == -wartosc:
                    poz["storno"] = True
                    self.d.drukuj("STORNO %-33s %10s %s" % (nazwa, zl(wartosc), litera))
                    return ACK
            return self.blad("storno pozycji, której nie sprzedano: %s %s" % (nazwa, wartosc))
        return self.blad("zły tryb pozycji")

    def rabat(self, dane):
        p = pola(dane)
        if not self.otwarty():
            return self.blad("rabat bez otwartego paragonu")
        if len(p) != 3 or not p[0].endswith((b"\0a", b"\0c")) or not p[1] or chr(p[1][0]) not in "AU":
            return self.blad("zła ramka rabatu")
        nazwa, tryb = p[0][:-2].decode(KODOWANIE), chr(p[0][-1])
        narzut, kwota_rabatu, litera = p[1][0] == ord("U"), kwota(p[1][1:].decode(KODOWANIE)), chr(p[2][0]) if p[2] else ""
        if kwota_rabatu is None or kwota_rabatu <= 0:
            return self.blad("zła kwota rabatu")
        zmiana = kwota_rabatu if narzut else -kwota_rabatu
        opis = "narzut" if narzut else "rabat"
        for poz in reversed(self.dokument.pozycje):
            if poz["nazwa"] != nazwa or poz["stawka"] != litera:
                continue
            if tryb == "a" and not poz["storno"] and poz["rabat"] == 0:
                if not narzut and kwota_rabatu >= poz["wartosc"]:
                    return self.blad("rabat nie mniejszy niż wartość pozycji")
                poz["rabat"] = zmiana
                self.d.drukuj("   %-37s %10s %s" % (opis, zl(zmiana), litera))
                return ACK
            if tryb == "c" and poz["rabat"] == zmiana:
                poz["rabat"] = Decimal(0)
                self.d.drukuj("   anulowano %-28s %10s %s" % (opis, zl(-zmiana), litera))
                return ACK
        return self.blad("%s do pozycji, której nie ma: %s" % (opis, nazwa))

    def podsumowanie(self, dane):
        p = pola(dane)
        if len(p) != 2 or not p[1]:
            return self.blad("zła ramka podsumowania")
        if p[1] == b"c":
            if not self.dokument:
                return self.blad("anulowanie bez otwartego paragonu")
            self.d.drukuj("*** %s ANULOWANY ***" % ("PARAGON" if self.dokument.nr_faktury is None else "DOKUMENT"))
            self.dokument = None
            self.anulowanych += 1
            return ACK
        suma = kwota(p[1][1:].decode(KODOWANIE))
        if not self.otwarty() or p[1][0] != ord("a"):
            return self.blad("podsumowanie bez otwartego paragonu")
        if self.dokument.suma <= 0 or suma != self.dokument.suma:
            return self.blad("suma %s, a drukarka naliczyła %s" % (suma, self.dokument.suma))
        self.d.drukuj("-" * 56)
        podatek = Decimal(0)
        for litera, brutto in sorted(self.dokument.sumy_stawek().items()):
            s = self.d.stawki[LITERY.index(litera)]
            self.d.drukuj("SPRZEDAŻ OPODATKOWANA %s %-8s %22s" % (litera, self.stawka(litera.encode()), zl(brutto)))
            if s != "zw":
                ptu = (brutto * Decimal(str(s)) / (100 + Decimal(str(s)))).quantize(GROSZ, ROUND_HALF_UP)
                podatek += ptu
                self.d.drukuj("PTU %s %-8s %40s" % (litera, self.stawka(litera.encode()), zl(ptu)))
        self.d.drukuj("SUMA PTU %47s" % zl(podatek))
        self.d.drukuj("SUMA PLN %47s" % zl(suma))
        self.dokument.podsumowany = True
        return ACK

    def informacja(self, dane):
        if not self.dokument or not self.dokument.podsumowany or not dane:
            return self.blad("informacja dodatkowa przed podsumowaniem")
        typ, tekst = chr(dane[0]), dane[1:].decode(KODOWANIE)
        if typ == "R":
            if len(tekst) > 24:
                return self.blad("numer systemowy dłuższy niż 24 znaki")
            self.d.drukuj("NR SYSTEMOWY: %s" % tekst)
        elif typ == "h":
            self.d.drukuj(tekst)
        elif typ == "a" and self.dokument.nr_faktury is not None:
            self.d.drukuj("FORMA PŁATNOŚCI: %s" % tekst.rstrip())
        elif typ == "A" and kwota(tekst) is not None:
            self.dokument.wplata = kwota(tekst)
            self.d.drukuj("WPŁATA GOTÓWKA %41s" % zl(self.dokument.wplata))
        elif typ == "B" and kwota(tekst) is not None and self.dokument.wplata is not None:
            reszta = self.dokument.wplata - self.dokument.suma
            if kwota(tekst) != reszta:
                return self.blad("reszta %s, a z wpłaty wychodzi %s" % (tekst, zl(reszta)))
            self.d.drukuj("RESZTA %49s" % zl(reszta))
        else:
            return self.blad("zła informacja dodatkowa %r" % dane[:8])
        return ACK

    def nabywca(self, dane):
        if not self.dokument or self.dokument.nr_faktury is None:
            return self.blad("dane nabywcy poza fakturą")
        for linia in dane.decode(KODOWANIE).split("\n")[:-1]:
            if len(linia) > 40:
                return self.blad("linia nabywcy dłuższa niż 40 znaków")
            self.d.drukuj("NABYWCA: %s" % linia.rstrip())
        return ACK

    def nip(self, dane):
        if not self.dokument or self.dokument.nr_faktury is None or len(dane) > 13:
            return self.blad("NIP nabywcy poza fakturą lub za długi")
        self.dokument.nip = dane.decode(KODOWANIE).strip()
        self.d.drukuj("NIP NABYWCY: %s" % self.dokument.nip)
        return ACK

    def zamknij(self):
        dok = self.dokument
        for litera, brutto in dok.sumy_stawek().items():
            self.dobowe[litera] = self.dobowe.get(litera, Decimal(0)) + brutto
        self.numer += 1
        self.dokumentow += 1
        self.d.drukuj("%s nr %d" % ("PARAGON FISKALNY" if dok.nr_faktury is None else "FAKTURA %s" % dok.nr_faktury, self.numer))
        self.d.drukuj("=" * 56)
        self.dokument = None
        return ACK

    def zakoncz(self, dane):
        if not self.dokument or not self.dokument.podsumowany:
            return self.blad("zakończenie bez podsumowania")
        if self.dokument.nr_faktury is not None and self.dokument.nip is None:
            return self.blad("faktura bez NIP-u nabywcy")
        return self.zamknij()

    def opakowanie(self, dane):
        p = pola(dane)
        if not self.dokument or not self.dokument.podsumowany:
            return self.blad("opakowanie przed podsumowaniem")
        if len(p) != 3 or p[0] not in (b"a", b"c"):
            return self.blad("zła ramka opakowania")
        opis, wartosc = p[1].decode(KODOWANIE), kwota(p[2].decode(KODOWANIE))
        ilosc, _, cena = opis.partition(" * ")
        if wartosc is None or not ilosc.strip().isdigit() or kwota(cena) is None \
                or (int(ilosc) * kwota(cena)).quantize(GROSZ, ROUND_HALF_UP) != wartosc:
            return self.blad("wartość opakowania %s nie zgadza się z %s" % (p[2], opis))
        znak = 1 if p[0] == b"a" else -1
        self.dokument.opakowania += znak * wartosc
        self.d.drukuj("%-40s %s" % ("OPAKOWANIE ZWROTNE" if znak > 0 else "ZWROT OPAKOWANIA", opis))
        self.d.drukuj("%40s %10s" % ("", zl(znak * wartosc)))
        return ACK

    def zakoncz_z_opakowaniami(self, dane):
        if not self.dokument or not self.dokument.podsumowany:
            return self.blad("zakończenie bez podsumowania")
        wplata = kwota(dane.decode(KODOWANIE))
        do_zaplaty = self.dokument.suma + self.dokument.opakowania
        if wplata is None or wplata < do_zaplaty:
            return self.blad("wpłata %s mniejsza niż do zapłaty %s" % (wplata, zl(do_zaplaty)))
        self.d.drukuj("OPAKOWANIA RAZEM %39s" % zl(self.dokument.opakowania))
        self.d.drukuj("RAZEM DO ZAPŁATY %39s" % zl(do_zaplaty))
        self.d.drukuj("WPŁATA GOTÓWKA %41s" % zl(wplata))
        self.d.drukuj("RESZTA %49s" % zl(wplata - do_zaplaty))
        return self.zamknij()

    def linia_niefiskalna(self, dane):
        tekst = dane.decode(KODOWANIE)
        if self.dokument:
            return self.blad("wydruk niefiskalny przy otwartym paragonie")
        if tekst == "4101":
            if self.niefiskalny:
                return self.blad("wydruk niefiskalny już otwarty")
            self.niefiskalny = True
            self.d.drukuj("------------- WYDRUK NIEFISKALNY -------------")
            return ACK
        if not self.niefiskalny or not tekst.startswith("41"):
            return self.blad("linia niefiskalna bez otwartego wydruku")
        if tekst[2:4] == "--":
            self.d.drukuj("-" * 46)
        elif tekst[2:4] in ("10", "11"):
            self.d.drukuj(tekst[4:] if tekst[2:4] == "10" else tekst[4:].upper())
        else:
            return self.blad("nieznana linia niefiskalna %r" % tekst)
        return ACK

    def koniec_niefiskalnego(self, dane):
        if not self.niefiskalny:
            return self.blad("koniec wydruku niefiskalnego, który nie był otwarty")
        self.niefiskalny = False
        self.d.drukuj("------------- NIEFISKALNY KONIEC -------------")
        return ACK

    def raport_dobowy(self, dane):
        if self.dokument or self.niefiskalny:
            return self.blad("raport dobowy przy otwartym dokumencie")
        self.d.drukuj("RAPORT FISKALNY DOBOWY")
        razem = Decimal(0)
        for litera in LITERY:
            if litera in self.dobowe:
                self.d.drukuj("SPRZEDAŻ %s %-8s %36s" % (litera, self.stawka(litera.encode()), zl(self.dobowe[litera])))
                razem += self.dobowe[litera]
        self.d.drukuj("RAZEM SPRZEDAŻ %41s" % zl(razem))
        self.d.drukuj("DOKUMENTY FISKALNE %d, ANULOWANE %d" % (self.dokumentow, self.anulowanych))
        self.d.drukuj("=" * 56)
        self.dobowe, self.dokumentow, self.anulowanych = {}, 0, 0
        self.zajeta = 1                 # drukowanie raportu trwa jeszcze przy pierwszym statusie
        return ACK
