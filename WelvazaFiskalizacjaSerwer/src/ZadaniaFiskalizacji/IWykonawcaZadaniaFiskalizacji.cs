namespace Welvaza.Fiskalizacja.Serwer.ZadaniaFiskalizacji
{
    /// <summary>
    /// Abstrakcyjny interfejs należący do wzorca projektowego Polecenie.
    /// Zadania wykonywane przez drukarkę fiskalną powinny implementować poniższy interfejs.
    /// </summary>
    public interface IWykonawcaZadaniaFiskalizacji
    {
        /// <summary>
        /// Receives the device to run on. Jobs that keep a status set it during this call.
        /// </summary>
        void Wykonaj(IUrzadzenieFiskalne urzadzenie);
    }
}
