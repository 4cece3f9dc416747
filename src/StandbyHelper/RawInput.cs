/*
 * Named numeric button codes; the values are neither sequential nor bit flags, so a received code
 * is matched by equality against one member.
 */
namespace zaltania.StandbyHelper
{
    // from http://download.microsoft.com/download/2/5/b/25b4c167-ad3c-4eef-bbdf-12a0f4b17356/HID_clients_supported_in_Windows.doc
    public enum RawInput
    {
        /// <summary>
        /// DETAILS is the only code above 0xFF, so these codes do not all fit in a byte.
        /// </summary>
        DETAILS =	0x209, // end MCE details
        GUIDE = 	0x08D, // end MCE guide
        TVJUMP = 	0x025, // end TV
        STANDBY = 	0x082,
        OEM1 =		0x080,
        OEM2 =		0x081,
        MYTV =		0x046,
        MYVIDEOS =	0x04A,
        MYPICTURES =0x049,
        MYMUSIC =	0x047,
        RECORDEDTV =0x048,
        DVDANGLE =	0x04B,
        DVDAUDIO =	0x04C,
        DVDMENU =	0x024,
        DVDSUBTITLE =0x04D,
        INFO =	    0x009, // more
        GREEN =     0x00D  // order
    }
}
