/*
 * Callback signature that receives one OcdnaAlignment and returns nothing.
 */
namespace Qualara.Blast
{
    public delegate void OcdnaHandler(OcdnaAlignment alignment);
}
