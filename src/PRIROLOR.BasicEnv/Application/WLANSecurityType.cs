
/*
 * Declares wireless security and encryption types and a struct holding access point settings.
 * Security values skip 6 and set Unknown to -1. Encryption values are 0, 1, 4 and 6, so casting
 * any other integer gives an unnamed value.
 */
namespace PRIROLOR.BasicEnv.Application {
        public enum WLANSecurityType {
                Open = 0,
                Shared = 1,
                AutoSwitch = 2,
                WPA = 3,
                WPAPSK = 4,
                WPAAdHoc = 5,
                WPA2PSK = 7,
                Unknown = -1,
            }
        public enum WLANEncryptionType {
                WEPEnabled = 0,
                WEPDisabled = 1,
                TKIPEnabled = 4,
                AESEnabled = 6
            }
        /// <summary>
        /// The struct is copied by value, and in a default instance both string fields are null.
        /// </summary>
        public struct WirelessAdapterSettings{
            public string accessPointName;
            public WLANSecurityType securityType;
            public WLANEncryptionType encryptionType;
            public string encryptionKey;
        }
}
