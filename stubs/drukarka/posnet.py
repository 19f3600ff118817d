"""Moduł protokołu POSNET drukarki zastępczej (stand-in, nie prawdziwe urządzenie).

Odpowiada na każde polecenie, które wysyła sterownik Posnet (Posnet.cs, PosnetTools.cs), w jego
ramkach: STX, mnemonik polecenia, TAB, pola "xxWARTOŚĆ" zakończone TAB, '#', CRC-16 (wielomian
0x1021, start 0) z mnemonika i pól jako 4 cyfry szesnastkowe, ETX; tekst w cp1250. Odpowiedź ma tę
samą budowę: mnemonik, pola odpowiedzi, a w razie błędu "?" i 4 cyfry kodu przed '#'. Status
asynchroniczny (!sdev, !sprn) odpowiada w układzie statusu zwykłego (sdev, sprn), bo tak go
sterownik czyta. Błąd samej ramki (złe CRC, nieznane polecenie, za długi numer faktury) daje ramkę
"ERR". Faktura drukuje się dłużej: odpowiedź na jej zakończenie (trend) przychodzi dopiero po
odpowiedzi na następne polecenie (sterownik w tym czasie odpytuje status !sdev). Przy włączonym
przełączniku "konczy-sie-papier" rolka kończy się w trakcie wydruku faktury: dopóki plik jest, wydruk
stoi (odpowiedź na trend nie przychodzi), a status urządzenia to 3 (oczekiwanie na reakcję użytkownika).

Odpowiada z własnego stanu: tabela stawek VAT z drukarka.stawki, otwarty paragon / faktura z sumą
liczoną przez siebie (kwoty w groszach, rabat zmniejsza wartość linii, narzut ją zwiększa),
opakowania, wpłata i reszta, NIP nabywcy, linie stopki, wydruk niefiskalny (lista opłat),
totalizery do raportu dobowego, szuflada, papier (drukarka.papier: bez papieru mechanizm zgłasza
status 5). Przy zakończeniu sprawdza sumy podane przez sterownik ze swoimi i odrzuca niezgodne.
Co wydrukowałaby, zapisuje w logu (drukarka.drukuj).
"""

STX, ETX, TAB, HASH = 0x02, 0x03, 0x09, 0x23
LITERY = "ABCDEFG"


def crc16(dane):
    crc = 0
    for b in dane:
        crc ^= b << 8
        for _ in range(8):
            crc = ((crc << 1) ^ 0x1021) if crc & 0x8000 else (crc << 1)
            crc &= 0xFFFF
    return "%04X" % crc


def zl(grosze):
    return "%.2f" % (grosze / 100.0)


class Blad(Exception):
    """Kod błędu zwracany jako ?NNNN; pole != None daje ramkę ERR."""

    def __init__(self, kod, pole=None):
        super().__init__(kod)
        self.kod = kod
        self.pole = pole


class Protokol:
    def __init__(self, drukarka):
        self.d = drukarka
        self.bufor = bytearray()
        self.dok = None          # otwarty dokument (paragon, faktura, same opakowania)
        self.stopka = False      # po trend, do trftrend / trcancel
        self.formatka = None     # numer otwartego wydruku niefiskalnego
        self.totalizery = [0] * 7
        self.nr_paragonu = 0
        self.druk_faktury = False
        self.zalegla = b""       # odpowiedź na trend faktury, wysyłana po następnej odpowiedzi

    # --- ramki ---

    def odbierz(self, dane):
        self.bufor += dane
        odpowiedz = b""
        while True:
            poczatek = self.bufor.find(bytes([STX]))
            if poczatek < 0:
                self.bufor.clear()
                break
            koniec = self.bufor.find(bytes([ETX]), poczatek)
            if koniec < 0:
                del self.bufor[:poczatek]
                break
            ramka = bytes(self.bufor[poczatek + 1:koniec])
            del self.bufor[:koniec + 1]
            odpowiedz += self.obsluz(ramka)
        return odpowiedz

    @staticmethod
    def ramka(tresc):
        dane = tresc.encode("cp1250", "replace")
        return bytes([STX]) + dane + b"#" + crc16(dane).encode() + bytes([ETX])

    def obsluz(self, ramka):
        odpowiedz = self.ramka(self.wykonaj(ramka))
        if self.druk_faktury:
            self.druk_faktury, self.zalegla = False, odpowiedz
            return b""
        if self.wydruk_stoi():
            return odpowiedz
        odpowiedz, self.zalegla = odpowiedz + self.zalegla, b""
        return odpowiedz

    def wykonaj(self, ramka):
        """Treść odpowiedzi (bez STX, '#', CRC, ETX) na jedną ramkę polecenia."""
        tresc, crc = ramka[:-5], ramka[-4:]
        if len(ramka) < 5 or ramka[-5] != HASH or crc16(tresc).encode() != crc.upper():
            return "ERR\t?\t?0001"
        pola = tresc.decode("cp1250").split("\t")
        mnemonik = pola[0]
        parametry = {p[:2]: p[2:] for p in pola[1:] if len(p) >= 2}
        metoda = getattr(self, "p_" + mnemonik.replace("!", "async_"), None)
        if metoda is None:
            return "ERR\t%s\t?0001" % mnemonik
        try:
            wynik = metoda(parametry) or []
        except (KeyError, ValueError):
            return "ERR\t%s\t?0002" % mnemonik
        except Blad as b:
            if b.pole:
                return "ERR\t%s\t%s\t?%04d" % (mnemonik, b.pole, b.kod)
            return "%s\t?%04d" % (mnemonik.lstrip("!"), b.kod)
        return mnemonik.lstrip("!") + "\t" + "".join("%s%s\t" % p for p in wynik)

    # --- pomocnicze ---

    @staticmethod
    def liczba(tekst):
        return float(tekst.replace(",", "."))

    def drukuj(self, tekst):
        self.d.drukuj(tekst)

    def wymagaj_dokumentu(self):
        if self.dok is None:
            raise Blad(2064)

    def otworz(self, rodzaj, **inne):
        if self.dok is not None:
            raise Blad(2038)
        self.stopka = False
        self.dok = dict(rodzaj=rodzaj, linie=[], suma=0, wydane=0, przyjete=0, wplaty=0, reszta=0,
                        stawki=[0] * 7, nip=None, **inne)

    def do_zaplaty(self):
        return self.dok["suma"] + self.dok["wydane"] - self.dok["przyjete"]

    # --- status ---

    def p_scomm(self, p):
        return [("fs", "t"), ("tz", "t" if not any(self.totalizery) else "n"),
                ("ts", "1" if self.dok is not None else "0"), ("hr", "t"), ("nu", "00000000001")]

    def wydruk_stoi(self):
        return bool(self.zalegla) and self.d.przelacznik("konczy-sie-papier")

    def p_sdev(self, p):
        return [("ds", "3" if self.wydruk_stoi() else "0"), ("cp", "n"), ("qe", "t"), ("pe", "n" if self.d.papier else "t")]

    def p_sprn(self, p):
        # 5: brak papieru oryginału
        return [("pr", "0" if self.d.papier else "5")]

    p_async_sdev = p_sdev
    p_async_sprn = p_sprn

    def p_sid(self, p):
        return [("nm", "ZASTEPCZA"), ("vr", "0.01")]

    def p_vatget(self, p):
        wynik = []
        for i, s in enumerate(self.d.stawki):
            if s is not None:
                wynik.append(("v" + LITERY[i].lower(), "100.00" if s == "zw" else "%.2f" % s))
        return wynik

    # --- paragon i faktura ---

    def p_trinit(self, p):
        self.otworz("paragon")
        self.drukuj("PARAGON FISKALNY - początek")

    def p_trfvinit(self, p):
        if len(p.get("nb", "")) > 15:
            raise Blad(2063, "nb")
        if not p.get("ni", "").strip():
            raise Blad(2031)
        self.otworz("faktura")
        self.drukuj("FAKTURA VAT nr %s - początek" % p["nb"])
        self.drukuj("  NIP nabywcy: %s" % p["ni"])
        for linia in p.get("na", "").split("\n"):
            if linia.strip():
                self.drukuj("  Nabywca: %s" % linia)
        self.drukuj("  Termin płatności: %s, forma płatności: %s" % (p.get("pd", ""), p.get("pt", "")))

    def p_trpackinit(self, p):
        self.otworz("opakowania")
        self.drukuj("PARAGON OPAKOWAŃ ZWROTNYCH - początek")

    def p_trline(self, p):
        self.wymagaj_dokumentu()
        slot = int(p["vt"])
        if not 0 <= slot < 7 or self.d.stawki[slot] is None:
            raise Blad(2102)
        cena, wartosc, ilosc = int(p["pr"]), int(p["wa"]), self.liczba(p["il"])
        if cena <= 0:
            raise Blad(2006)
        if ilosc <= 0:
            raise Blad(2007)
        if round(cena * ilosc) != wartosc:
            raise Blad(2802)
        rabat = int(p.get("rw", "0")) if "rd" in p else 0
        znak = -1 if p.get("rd") == "0" else 1
        po_rabacie = wartosc + znak * rabat
        klucz = (p["na"].strip(), slot, cena, ilosc, p.get("rd"), rabat)
        if p.get("st") == "1":
            for linia in self.dok["linie"]:
                if linia["klucz"] == klucz and not linia["storno"]:
                    linia["storno"] = True
                    break
            else:
                raise Blad(2852)
            po_rabacie = -po_rabacie
            self.drukuj("  STORNO %s %g x %s = -%s %s" % (klucz[0], ilosc, zl(cena), zl(wartosc), LITERY[slot]))
        else:
            self.dok["linie"].append(dict(klucz=klucz, storno=False))
            self.drukuj("  %s %g %s x %s = %s %s" % (klucz[0], ilosc, p.get("jm", "").strip(), zl(cena), zl(wartosc), LITERY[slot]))
        if rabat:
            self.drukuj("    %s %s%s" % ("rabat" if znak < 0 else "narzut", "-" if znak < 0 else "+", zl(rabat)))
        self.dok["suma"] += po_rabacie
        self.dok["stawki"][slot] += po_rabacie

    def p_trpack(self, p):
        self.wymagaj_dokumentu()
        cena, wartosc, ilosc = int(p["pr"]), int(p["wa"]), self.liczba(p["il"])
        if round(cena * ilosc) != wartosc:
            raise Blad(2803)
        wydane = p.get("ne") == "0"
        self.dok["wydane" if wydane else "przyjete"] += wartosc
        self.drukuj("  Opakowanie %s %s %g x %s = %s%s" % (p["na"], "wydane" if wydane else "zwrócone", ilosc,
                                                         zl(cena), "" if wydane else "-", zl(wartosc)))

    def p_trpackprnend(self, p):
        if not self.stopka:
            raise Blad(2064)
        self.drukuj("  (stopka) opakowanie %s %s %s x %s" % (p["na"], "wydane" if p.get("ne") == "0" else "zwrócone",
                                                            p["il"], zl(int(p["pr"]))))

    def p_trpayment(self, p):
        self.wymagaj_dokumentu()
        kwota = int(p["wa"])
        if p.get("re") == "1":
            wlasna = self.dok["wplaty"] - self.do_zaplaty()
            if kwota != wlasna:
                self.drukuj("  (odrzucono resztę %s, według drukarki reszta %s)" % (zl(kwota), zl(wlasna)))
                raise Blad(2809)
            self.dok["reszta"] += kwota
        else:
            self.dok["wplaty"] += kwota

    def p_trnipset(self, p):
        self.wymagaj_dokumentu()
        self.dok["nip"] = p.get("ni", "")

    def p_showsubtotal(self, p):
        self.wymagaj_dokumentu()
        self.drukuj("  Podsuma: %s" % zl(self.dok["suma"]))

    def p_trend(self, p):
        self.wymagaj_dokumentu()
        dok = self.dok
        if int(p.get("to", "0")) != dok["suma"]:
            self.drukuj("  (odrzucono zakończenie: suma od sterownika %s, według drukarki %s)" % (zl(int(p.get("to", "0"))), zl(dok["suma"])))
            raise Blad(2805)
        if int(p.get("op", "0")) != dok["wydane"]:
            raise Blad(2806)
        if int(p.get("om", "0")) != dok["przyjete"]:
            raise Blad(2807)
        if "fp" in p and int(p["fp"]) != dok["wplaty"]:
            raise Blad(2808)
        if dok["wplaty"] > 0:
            if dok["wplaty"] < self.do_zaplaty():
                raise Blad(2054)
            if int(p.get("re", "0")) != dok["wplaty"] - self.do_zaplaty():
                raise Blad(2809)
        if dok["rodzaj"] != "opakowania" and dok["suma"] <= 0 and not dok["wydane"] and not dok["przyjete"]:
            raise Blad(2041)
        for i, w in enumerate(dok["stawki"]):
            if w:
                s = self.d.stawki[i]
                self.drukuj("  Sprzedaż opodatkowana %s (%s): %s" % (LITERY[i], "zw" if s == "zw" else "%g%%" % s, zl(w)))
                self.totalizery[i] += w
        self.drukuj("  SUMA PLN %s" % zl(dok["suma"]))
        if dok["wydane"] or dok["przyjete"]:
            self.drukuj("  Opakowania wydane %s, zwrócone -%s" % (zl(dok["wydane"]), zl(dok["przyjete"])))
            self.drukuj("  Razem do zapłaty %s" % zl(self.do_zaplaty()))
        if dok["wplaty"]:
            self.drukuj("  Gotówka %s" % zl(dok["wplaty"]))
            self.drukuj("  Reszta %s" % zl(dok["reszta"]))
        if dok["nip"]:
            self.drukuj("  NIP nabywcy: %s" % dok["nip"])
        self.nr_paragonu += 1
        self.drukuj("%s nr %d - koniec części fiskalnej" % ("FAKTURA VAT" if dok["rodzaj"] == "faktura" else "PARAGON FISKALNY", self.nr_paragonu))
        self.dok = None
        self.stopka = dok["rodzaj"] != "faktura"
        self.druk_faktury = dok["rodzaj"] == "faktura"

    def p_trftrln(self, p):
        if not self.stopka and self.dok is None:
            raise Blad(2064)
        self.drukuj("  %s%s" % ("Nr systemowy: " if p.get("id") == "0" else "", p.get("na", "").rstrip()))

    def p_trftrend(self, p):
        if not self.stopka:
            raise Blad(2064)
        self.stopka = False
        self.drukuj("--- koniec wydruku ---")

    def p_trcancel(self, p):
        self.stopka = False
        self.drukuj("--- koniec paragonu opakowań ---")

    def p_prncancel(self, p):
        if self.dok is not None:
            self.drukuj("DOKUMENT ANULOWANY")
        self.dok, self.stopka, self.formatka = None, False, None

    # --- wydruk niefiskalny ---

    def p_formstart(self, p):
        if self.dok is not None:
            raise Blad(2038)
        self.formatka = p.get("fn")
        self.drukuj("WYDRUK NIEFISKALNY (formatka %s)" % self.formatka)

    def p_formline(self, p):
        if self.formatka is None or p.get("fn") != self.formatka:
            raise Blad(2064)
        self.drukuj("  %s%s" % ("Razem do zapłaty: " if p.get("fl") == "16" else "", p.get("s1", "")))

    def p_formend(self, p):
        if self.formatka is None or p.get("fn") != self.formatka:
            raise Blad(2064)
        self.formatka = None
        self.drukuj("--- koniec wydruku niefiskalnego ---")

    # --- raport, szuflada ---

    def p_dailyrep(self, p):
        if self.dok is not None:
            raise Blad(2038)
        self.drukuj("RAPORT DOBOWY")
        for i, w in enumerate(self.totalizery):
            if self.d.stawki[i] is not None:
                self.drukuj("  Sprzedaż %s: %s" % (LITERY[i], zl(w)))
        self.drukuj("  Razem: %s" % zl(sum(self.totalizery)))
        self.totalizery = [0] * 7

    def p_opendrwr(self, p):
        self.drukuj("Otwarcie szuflady")
