/*
 * Delegate for a callback that takes a fiscal document and receipt identifier.
 */
namespace Welvaza.Fiskalizacja.Wspolne
{
    public delegate void AkcjaWithParam(DokumentFiskalny dokument,int idParagonu);
}
