/*
 * Three exclusive output modes numbered 0 to 2: default, stretch and center.
 */
namespace zaltania.StandbyHelper
{
    public enum DisplayFixedOutput
    {
        Default = 0,
        Stretch = 1,
        Center = 2,
    }
}
