/*
 * Bit flags, each a distinct power of two, with Dynamic as zero meaning no bit set.
 */
namespace zaltania.StandbyHelper
{
    public enum CDS
    {
        Dynamic = 0,
        UpdateRegistry = 0x00000001,
        Test = 0x00000002,
        FullScreen = 0x00000004,
        Global = 0x00000008,
        SetPrimary = 0x00000010,
        VideoParameters = 0x00000020
    }
}
