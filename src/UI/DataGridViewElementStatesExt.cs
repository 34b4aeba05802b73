/*
 * Returns true when keys shares any bit with flag, even if not all of flag's bits are set.
 */
using System.Windows.Forms;

namespace UI
{
    public static class DataGridViewElementStatesExt
    {
        public static bool HasFlag(this DataGridViewElementStates keys, DataGridViewElementStates flag)
        {
            return (keys & flag) != 0;
        }
    }
}
