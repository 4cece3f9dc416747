/*
 * A point held as two signed 32-bit coordinates, x and y.
 */
namespace zaltania.StandbyHelper
{
    public struct POINTL
    {
        public int x;
        public int y;
    }
}
