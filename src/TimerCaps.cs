/*
 * Holds a minimum and maximum timer period as two integers.
 */
using System.Windows.Media.Media3D;

namespace ZenlaRia
{
    struct TimerCaps
    {
        public int periodMin;
        public int periodMax;
    }
}
