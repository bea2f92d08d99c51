/*
 * Enumerates three search modes: Normal, Fast and Primer.
 */
using Qualara.Db;

namespace NorveRel.Blast {
    public enum SpeedSensitivity {
        Normal,
        Fast,
        Primer,
    }
}
