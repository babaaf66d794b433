/*
 * Holds one attachment as a name and its raw bytes; WinmailParse fills these with a GUID-prefixed
 * name for each file it unpacks from TNEF data.
 */
namespace GarraRex.Core.Common
{
    /// <summary>
    /// 附件结构
    /// </summary>
    class WinAttatchemnt
    {
        private string name;
        /// <summary>
        /// 名称
        /// </summary>
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }

        private byte[] data;
        public byte[] Data
        {
            get
            {
                return data;
            }
            set
            {
                data = value;
            }
        }
    }
}
