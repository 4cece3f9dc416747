/*
 * Bit flags for modifier keys; the distinct powers of two combine with OR.
 */
namespace zaltania.SageTVLauncher
{
    public enum KeyModifier
    {
        None = 0,
        Control = 1,
        Shift = 2,
        Alt = 4,
        Windows = 8
    }
}
