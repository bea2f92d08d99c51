/*
 * Enumerates display layouts, including automatic, stacked variants, flat, heat map, bars and XY.
 */
namespace NorveRel.CommonModels {
    public enum DisplayMode {
        AUTO,
        STACKED,
        STACKED_STAGGERED,
        STACKED_CONDENSED,
        FLAT,
        HEAT_MAP,
        CABINET,
        DEFAULT,
        BARS,
        XY
    }
}
