namespace Welvaza.Fiskalizacja.Wspolne
{
    /// <summary>
    /// Reprezentuje akcję bez parametrów zwracającą wartość logiczną
    /// </summary>
    public delegate bool AkcjaBool();
}
