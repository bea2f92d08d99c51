/*
 * Converts between nucleotide model positions and screen pixels, for points and for lengths, all
 * in integers.
 */
namespace Garvanor.Forms.BlastRun
{
    public interface ICoordTransformer
    {
        int ModelToScreen(int nucs);
        int ScreenToModel(int pix);
        int ModelLengthToScreen(int lengthNucs);
        int ScreenLengthToModel(int lengthPix);
    }
}
