namespace ObvoLin.Lipsync {
    public static class LipsyncLookupTable {
        /// <summary>
        /// Mouth shape code, the same byte as TimeStampLips.LipID. 255 is reserved for "none".
        /// </summary>
        public enum Lips : byte {
        }
    }
}
