namespace Welvaza.Fiskalizacja.Serwer.ZadaniaFiskalizacji
{
    /// <summary>
    /// Zadanie w kolejce urządzenia, które jednocześnie podaje swój stan.
    /// </summary>
    public interface IZadanieFiskalizacji : IDostawcaStanuZadaniaFiskalizacji, IWykonawcaZadaniaFiskalizacji
    {
    }
}
