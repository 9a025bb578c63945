/*
 * Tests IHEXParser's Intel HEX routines: reading a text line into a record, building a record from
 * address, type and hex data text, and writing it back as one line. The same record,
 * :0300300002337A1E, is used throughout, so reading, creating and writing must agree on its
 * fields.
 */
using System.IO;
using System.Text;
using Xunit;

namespace CydeRix.Tests
{
    public class IHEXParserTests
    {
        [Fact]
        public void Read_IHexRecord_ReadsAGoodRecord()
        {
            var record = new IHexRecord(0, 0, 16);

            // Its checksum 0x1E is the two's complement of the low byte of
            // 0x03+0x00+0x30+0x00+0x02+0x33+0x7A = 0xE2.
            Assert.Equal(0, IHEXParser.Read_IHexRecord(record, ":0300300002337A1E"));
            Assert.Equal(0x0030, record.address);
            Assert.Equal(0, record.type);
            Assert.Equal(3, record.dataLen);
            Assert.Equal(new byte[] { 0x02, 0x33, 0x7A }, record.data[..3]);
            Assert.Equal(0x1E, record.checksum);
        }

        /// <summary>
        /// An empty line gives -5; every other rejected line here, whether cut short, lacking the
        /// colon or with a wrong checksum, gives -3.
        /// </summary>
        [Theory]
        [InlineData(":0300300002337A1F", -3)] // bad checksum
        [InlineData("", -5)]                  // empty line
        [InlineData(":030030", -3)]           // shorter than the header
        [InlineData(":0300300002337A", -3)]   // data and checksum cut short
        [InlineData("0300300002337A1E", -3)]  // no colon
        public void Read_IHexRecord_RefusesABadLine(string line, int expected)
        {
            Assert.Equal(expected, IHEXParser.Read_IHexRecord(new IHexRecord(0, 0, 16), line));
        }

        [Fact]
        public void Write_IHexRecord_WritesTheExactLine()
        {
            var stream = new MemoryStream();
            using (var writer = new StreamWriter(stream, Encoding.ASCII))
            {
                Assert.Equal(0, IHEXParser.Write_IHexRecord(IHEXParser.Create_IHexRecord(0x0030, 0, "02337A"), writer));
            }

            // Disposing the writer flushes it before this read; the line ends with CR LF.
            Assert.Equal(":0300300002337A1E\r\n", Encoding.ASCII.GetString(stream.ToArray()));
        }

        [Fact]
        public void Create_IHexRecord_ParsesTheBytesAndSetsTheChecksum()
        {
            var record = IHEXParser.Create_IHexRecord(0x0030, 0, "02337A");

            Assert.Equal(3, record.dataLen);
            Assert.Equal(new byte[] { 0x02, 0x33, 0x7A }, record.data);
            Assert.Equal(0x1E, record.checksum);
        }
    }
}
