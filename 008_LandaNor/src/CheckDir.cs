/*
 * Three direction values: Up, Down and UpDown.
 */
namespace LandaNor {
    public enum CheckDir
    {
        Up, Down, UpDown
    }
}
