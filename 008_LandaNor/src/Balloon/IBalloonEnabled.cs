/*
 * Lets an object build a Balloon for a mouse location, optionally starting from an existing one.
 */
using System.Drawing;

namespace LandaNor.Balloon
{
    public interface IBalloonEnabled
    {
        Balloon CreateBalloon(Point mouseLocation, Balloon balloon = null);
    }
}
