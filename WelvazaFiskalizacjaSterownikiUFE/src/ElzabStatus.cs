/*
 * Decodes a raw printer status reply into ElzabFlagiEnum flags. The constructor reads the first
 * four bytes as the flag value, FlagaUstawiona tests flags against it, and ToString names every
 * set flag.
 */
using System;
using System.Collections.Generic;

namespace Welvaza.Fiskalizacja.SterownikiUF.Elzab
{
    public class ElzabStatus
    {
        public static byte[] KomendyOdczytuStatusu
        {
            get { return komendyOdczytuStatusu; }
        }

        /// <summary>
        /// Poprawna sekwencja komend (9B 94 95 96)
        /// </summary>
        private static readonly byte[] komendyOdczytuStatusu = new byte[]{ 0x9B, 0x94, 0x95, 0x96 };
        private readonly byte[] statusByte;
        private ElzabFlagiEnum flagi;

        /// <summary>
        /// Bufor odpowiedzi
        /// </summary>
        public byte[] StatusByte
        {
            get { return statusByte; }
        }

        public ElzabFlagiEnum Flagi
        {
            get { return flagi; }
        }

        public bool FlagaUstawiona(ElzabFlagiEnum flaga)
        {
            // Nieznany is zero, and masking with zero always matches, so it counts as set only
            // when no bit is set at all.
            if (flaga == ElzabFlagiEnum.Nieznany)
                return flagi == flaga;
            return (flagi & flaga) == flaga;
        }

        public ElzabStatus(byte[] statusByte)
        {
            this.statusByte = statusByte;
            // The buffer needs at least four bytes. Byte order follows the machine.
            flagi = (ElzabFlagiEnum)BitConverter.ToInt32(statusByte, 0);
        }

        public override string ToString()
        {
            List<string> result = new List<string>();
            // For example, flagi 0x00000009 gives "WpisaneDaneOProducencie |
            // ModulWTrybieFiskalnym", and a zero status gives "Nieznany".
            foreach (ElzabFlagiEnum flaga in Enum.GetValues(typeof(ElzabFlagiEnum)))
            {
                if (FlagaUstawiona(flaga))
                {
                   result.Add(flaga.ToString());
                }
            }
            return String.Join(" | ", result.ToArray());
        }
    }
}
