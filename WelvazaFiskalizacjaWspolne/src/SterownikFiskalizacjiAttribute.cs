using System;

namespace Welvaza.Fiskalizacja.Wspolne
{
    /// <summary>
    /// Atrybut taguje wszystkie sterowniki klas fiskalizacji, umożliwiając oszczędne odnajdowanie ich przez reflection
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public class SterownikFiskalizacjiAttribute: Attribute
    {
        /// <summary>
        /// Set only by the constructor, so the attribute is read-only after creation.
        /// </summary>
        private string nazwa;

        /// <summary>
        /// Nazwa widoczna w UI
        /// </summary>
        public string Nazwa
        {
            get
            {
                return this.nazwa;
            }
        }

        /// <summary>
        /// The given name is shown in the UI in place of the driver class name.
        /// </summary>
        public SterownikFiskalizacjiAttribute(string nazwa)
        {
            this.nazwa = nazwa;
        }
    }
}
