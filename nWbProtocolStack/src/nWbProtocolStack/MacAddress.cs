/*
 * Represents a six-byte hardware address as a byte array, built from six bytes, from an existing
 * array, or from text parsed two hex digits at a time. The == operator compares the addresses byte
 * by byte, and Equals and GetAddressType both rely on it. GetHashCode sums the byte hashes, so
 * equal addresses hash equally. The two static instances serve as the reference values for
 * classifying addresses.
 */
using System;


namespace nWbProtocolStack {
    /// <summary>
    ///     Helper class that represents a six octet MAC address; rolls over all the different
    ///     little formats into a managable construct; Provides a basic hashing rule that
    ///     just sums the octets together [not very interesting]
    /// </summary>
    public class MacAddress {
        public enum AddrType {
            BROADCAST,
            MULTICAST,
            UNICAST
        }

        public static readonly MacAddress BROADCAST = new MacAddress(0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF);

        /// <summary>
        /// GetAddressType reports MULTICAST only for an exact match with this one value; every
        /// address other than the two statics is classed as UNICAST.
        /// </summary>
        public static readonly MacAddress MULTICAST = new MacAddress(0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFE);

        public static UInt16 Length => 6;

        private byte[] address = new byte[Length];

        public byte[] Address => address;

        public MacAddress() { }

        public MacAddress(byte b1, byte b2, byte b3, byte b4, byte b5, byte b6) {
            address[0] = b1;
            address[1] = b2;
            address[2] = b3;
            address[3] = b4;
            address[4] = b5;
            address[5] = b6;
        }

        public MacAddress(byte[] address) {
            if (address.Length == Length) {
                // The array is stored, not copied, so later writes to the caller's array change
                // this address, and Address hands out that same array.
                this.address = address;
            } else {
                throw new Exception("Invalid address length");
            }
        }

        public override Boolean Equals(Object o) {
            // The exact type check means an instance of a derived class never equals a MacAddress.
            if (o is null || o.GetType() != typeof(MacAddress)) {
                return false;
            }
            return (this == (MacAddress) o);
        }

        public override int GetHashCode() {
            var sum = 0;
            for (var h = 0; h < Length; h++) {
                // Summing makes the hash order-blind, so 00-00-00-00-00-01 and 01-00-00-00-00-00
                // hash the same.
                sum += address[h].GetHashCode();
            }
            return sum;
        }

        public static AddrType GetAddressType(MacAddress macAdress) {
            var t = AddrType.UNICAST;

            if (BROADCAST == macAdress) {
                t = AddrType.BROADCAST;
            } else if (MULTICAST == macAdress) {
                t = AddrType.MULTICAST;
            }
            return t;
        }

        /// <summary>
        /// Two nulls compare equal. A null on only one side, or a right operand whose type isn't
        /// exactly MacAddress, compares unequal.
        /// </summary>
        public static Boolean operator ==(MacAddress address1, Object address2) {
            if (address1 is null && address2 is null) {
                return true;
            }
            if (!(address1 is null)
             && !(address2 is null)
             && typeof(MacAddress) == address2.GetType()) {
                for (int i = 0; i < Length; i++) {
                    if (address1.address[i] != ((MacAddress)address2).address[i]) {
                        return false;
                    }
                }
                return true;
            }
            return false;
        }

        public static Boolean operator !=(MacAddress address1, Object address2) {
            return !(address1 == address2);
        }

        public static MacAddress Parse(String address) {
            int i = 0;
            var b = new Byte[6];

            try {
                for (int j = 0; b.Length > j; j++) {
                    // Reads two characters at offsets 0, 3, 6, 9, 12 and 15, skipping one
                    // separator of any kind between them, so "0A-1B-2C-3D-4E-5F" yields 0x0A
                    // through 0x5F.
                    b[j] = Byte.Parse(address.Substring(i, 2), System.Globalization.NumberStyles.HexNumber);
                    i += 3;
                }

                return new MacAddress(b);
            } catch (Exception ) {
                // Null input, input that is too short, or non-hex digits make the parsing throw,
                // and that becomes a null result instead of an exception.
                return null ;
            }
        }

        public override string ToString() {
            // Produces uppercase hyphen-separated hex such as "FF-FF-FF-FF-FF-FF", which Parse
            // accepts back.
            return BitConverter.ToString(address);
        }
    }
}
