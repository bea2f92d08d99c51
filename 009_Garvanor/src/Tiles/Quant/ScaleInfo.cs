/*
 * Pairs the control and treatment scales returned together by the expression provider's local
 * scale lookup.
 */
using NorveRel.QuantModels;

namespace Garvanor.Tiles.Quant
{
    public class ScaleInfo
    {
        public readonly NormScale ControlScale;
        public readonly NormScale TreatmentScale;

        public ScaleInfo(NormScale controlScale, NormScale treatmentScale)
        {
            ControlScale = controlScale;
            TreatmentScale = treatmentScale;
        }
    }
}
