/*
 * Carries the alpha, 255 by default, that GdiFilter scales colors by.
 */
namespace Qualara.GUI
{
    public class FilterParameters
    {
        public int Alpha = 255;
    }
}
