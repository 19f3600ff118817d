namespace Welvaza.Fiskalizacja.Wspolne
{
    /// <summary>
    /// Reprezentuje akcję bez wartości zwracanej i parametrów;
    /// </summary>
    public delegate void Akcja();
}
