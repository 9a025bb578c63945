/*
 * Holds one Intel HEX record; the constructor sets address, type and length, and fills each of the
 * size data bytes with 0xFF.
 */
namespace CydeRix {
    class IHexRecord {
        public ushort address;
        public byte[] data;
        public int dataLen;
        public int type;
        public byte checksum;

        public IHexRecord(ushort addr, int t, int size) {
	    address = addr;
            type = t;
	    dataLen = size;
            data = new byte[size];
            for (var i = 0; i <= data.Length - 1; i++) {
                data[i] = 0xFF;
            }
        }
    }
}
