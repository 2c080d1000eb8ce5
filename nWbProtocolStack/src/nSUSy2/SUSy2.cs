/*
 * Holds the fixed constants of the SUSy 2.0 protocol: identifier, name, version, block size and
 * timeout.
 */
using System;

namespace nSUSy2
{
    public class SUSy2
    {
        public const UInt16 PROTOCOL_ID = 0x4045;
        public const string PROTOCOL_NAME = "SUSy 2.0";
        public const int PROTOCOL_VERSION = 2;

        public const int BLOCK_SIZE = 1360;
        public const int SUSy_TIMEOUT = 60000;
    }
}
