/*
 * Lookup tables of 256 flags, one per character code, with true only at the separator character.
 * They are used to split byte lines such as SamRecord's tab-separated columns.
 */
namespace NorveRel.Bam
{
    public static class SeparatorsData
    {
        public const char LINE_SEPARATOR = '\n';
        public const char COLON_SEPARATOR = ':';
        public const char TAB_SEPARATOR = '\t';
        public const char SAMPLE_TEMP_SEPARATOR = '#';

        public static readonly bool[] ColonSepa;
        public static readonly bool[] LinesSepa;
        public static readonly bool[] SampleTempSepa;
        public static readonly bool[] TabSepa;

        static SeparatorsData()
        {
            // Each array has a single true entry, for example TabSepa[9].
            ColonSepa = new bool[256];
            ColonSepa[COLON_SEPARATOR] = true;
            SampleTempSepa = new bool[256];
            SampleTempSepa[SAMPLE_TEMP_SEPARATOR] = true;
            LinesSepa = new bool[256];
            LinesSepa[LINE_SEPARATOR] = true;
            TabSepa = new bool[256];
            TabSepa[TAB_SEPARATOR] = true;
        }
    }
}
