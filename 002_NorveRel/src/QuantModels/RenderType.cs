/*
 * Tells apart rendering with one value per point from rendering with two.
 */
namespace NorveRel.QuantModels
{
    public enum RenderType
    {
        ONE_VALUED,
        TWO_VALUED,
    }
}
