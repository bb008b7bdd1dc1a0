/*
 * Serializable data holder pairing a symbol and code string with a public integer array.
 */
namespace Cydera.Lab.Entity
{
    using System;
    [Serializable]
    public class SymbolLib
    {
        public int[] _hisogram;
        public string Symbol { get; set; }
        public string CharacteristicCode { get; set; }
    }
}
