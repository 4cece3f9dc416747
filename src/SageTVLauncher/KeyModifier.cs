using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Net.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace zaltania.SageTVLauncher
{
    /// <summary>
    /// Distinct bits, so modifiers combine with OR; None means no modifier.
    /// </summary>
    public enum KeyModifier
    {
        None = 0,
        Control = 1,
        Shift = 2,
        Alt = 4,
        Windows = 8
    }
}
