/*
 * Defines two int-backed enums for Posnet device status and printing-mechanism status, each member
 * pinned to an explicit number.
 */
namespace Fiskalizacja.SterownikiUF.Posnet
{
    #region Enumy Posnet

    /// <summary>
    /// Stan urządzenia
    /// </summary>
    public enum StatusUrzadzeniaEnum : int
    {
        /// <summary>
        /// Explicit values keep each name's integer fixed even if members are reordered.
        /// </summary>
        Gotowosc = 0,
        WMenu = 1,
        OczekiwanieNaKlawisz = 2,
        OczekiwanieNaReakcjeUzytkownika = 3
    }

    /// <summary>
    /// Stan mechanizmu drukującego
    /// </summary>
    public enum StatusMechanizmuEnum : int
    {
        /// <summary>
        /// Zero is the default for an unset field of this enum, so it reads as this first member.
        /// </summary>
        BrakBledu = 0,
        PodniesionaDzwignia = 1,
        BrakDostepuDoMechanizmu = 2,
        PodniesionaPokrywa = 3,
        BrakPapieruKopia = 4,
        BrakPapieruOryginal = 5,
        NieodpowiedniaTemperaturaZasilanie = 6,
        ChwilowyZanikZasilania = 7,
        BladObcinacza = 8,
        BladZasilacza = 9,
        PodniesionaPokrywaPrzyObcinaniu = 10
    }

    #endregion
}
