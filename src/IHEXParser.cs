using System.Globalization;
using System.IO;
 
namespace CydeRix {
    static class IHEXParser {
        
        /****************************************************************************
        ** Function name:          Read_IHexRecord
        **
        ** Descriptions:           Reads the record from a string.
        **
        ** parameters:             ihexRecord - pointer to the data structure that will store
        **                         the record read, recordBuff - string with the IHexRecord line
        ** Returned value:         0 if no errors, a negative error code if an error occurred
        **
        ** 
        ****************************************************************************/
        //ihexRecord record data struture where the file line will be converted to
        //recordBuff is the line read from the file
        public static int Read_IHexRecord(IHexRecord ihexRecord, string recordBuff)
        {
            string buff = "";
            int dataLen = 0;
        
            // Returns -4 for a null record, -5 for an empty line, and -3 for a malformed or short
            // line or a bad checksum. A null recordBuff throws here instead, and any non-hex
            // character makes the Parse calls throw FormatException.
            if (ihexRecord == null) return -4;
            if (recordBuff.Length == 0) return -5;
            // Nine characters is the fixed header: ':' then two length, four address and two type
            // digits.
            if (recordBuff.Length < 9) return -3;
            // Check if the record begins with ':'
            if (recordBuff[0] != ':') return -3;
        
            //the data-length is the first two characters of  : remove the : to get the number
            buff = recordBuff.Substring(1,2);
            //convert from hex to number
            dataLen = int.Parse(buff, NumberStyles.HexNumber);
        
            // Read the address (2nd input in IHexRecord struct: 0200 – 16-bit – The address is 0200, or 512 in decimal.)
            //Starting at n1 (the second character after ':'), take the next 4 characters (000)
            buff = recordBuff.Substring(3,4);
            //convert the hex to a number
            ihexRecord.address = ushort.Parse(buff, NumberStyles.HexNumber);
        
            // Read the type (3rd input in IHexRecord struct: 01. This is the end of file type, and dataLen will be 0).
            //convert the type to hex
            buff = recordBuff.Substring(7,2);
            //convert the type to a number
            ihexRecord.type = int.Parse(buff, NumberStyles.HexNumber);
        
            // A full record is 11 + 2*dataLen characters. dataLen comes from two hex digits, so it
            // is 0 to 255 and the sum cannot overflow. Characters after the checksum, such as a
            // trailing '\r', are ignored. Address and type are already written into ihexRecord, so
            // a failed read leaves it partly changed.
            if (recordBuff.Length < 9 + dataLen*2 + 2)
                return -3; // if there is not enough input to read
            // ihexRecord.data must already hold at least dataLen bytes, or this throws
            // IndexOutOfRangeException.
            for (var count = 0; count < dataLen; count++) {
                //Start at n7+2, take the next two characters
                buff = recordBuff.Substring(9 + 2*count, 2);
                //convert the hex to ints and input them into the record data
                ihexRecord.data[count] = byte.Parse(buff, NumberStyles.HexNumber);
            }

            // Must be set before the checksum check below, since Checksum_IHexRecord sums only the
            // first dataLen bytes.
            ihexRecord.dataLen = dataLen;
            //read the two checksum characters after the data
            buff = recordBuff.Substring(9 + dataLen*2 , 2);
            //convert to a hex number and save the checksum for this line
            ihexRecord.checksum = byte.Parse(buff, NumberStyles.HexNumber);
        
            //Calculate and check the checksum. It is only calculated to make sure the file entered is a valid .ihx file
            if (ihexRecord.checksum != Checksum_IHexRecord(ihexRecord)) return -3;
        
            return 0;
        }
        
        /****************************************************************************
        ** Function name:          Checksum_IHexRecord
        **
        ** Descriptions:           Calculate the checksum of one ihex record
        **
        ** parameters:             *ihexRecord - pointer to data structure that will
        **                         store the record read
        **
        ** Returned value:         checksum
        **
        ** 
        ****************************************************************************/
        public static byte Checksum_IHexRecord(IHexRecord ihexRecord)
        {
            byte checksum = 0x00;     
            
                // The byte sum wraps at 256 because arithmetic is unchecked by default.
                checksum += (byte) ihexRecord.dataLen;
                checksum += (byte) ihexRecord.type;
                checksum += (byte) ihexRecord.address; //address low
                checksum += (byte) ((ihexRecord.address & 0xFF00) >> 8); //address high
        
                for (int count = 0; count < ihexRecord.dataLen; count++)
                   {
                   checksum += ihexRecord.data[count];
                    }
                // Two's complement of the sum, so all record bytes plus the checksum add to zero
                // mod 256. For :0300300002337A1E the sum 03+00+30+00+02+33+7A is 0xE2, and 0x100 -
                // 0xE2 gives 0x1E. A sum of 0 gives 0.
                checksum = (byte) ((~checksum) + 1);
        
            return (checksum); 
        }
        
        /****************************************************************************
        ** Function name:          Write_IHexRecord
        **
        ** Descriptions:           Writes one IHex line to a file using a pointer to the
        **                         struct IHexRecord
        **
        ** parameters:             **ihexRecord - pointer to data structure to write
        **                         to the file, **file_out - the name of the file to
        **                         write to
        **
        ** Returned value:         0 if there is not error, a negative error code if there is an error
        **********************************************************************/
        public static int Write_IHexRecord(IHexRecord ihexRecord, StreamWriter file_out)
        {
            // Returns -4 for a null record or writer, -3 for a record of more than 255 data bytes,
            // whose length would not fit two hex digits, and 0 after writing.
            if ((ihexRecord == null) || (file_out == null)) return -4;
            // Length and address are written in hex, but the type uses D2, two decimal digits.
            // That matches hex only for types 0 to 9, a range that holds the standard types 00 to
            // 05.
            if (ihexRecord.dataLen > 255) return -3;
        
            //Write to the actual file:
            // Write line start, data length, address and record type
            file_out.Write(":{0:X2}{1:X4}{2:D2}", ihexRecord.dataLen, ihexRecord.address, ihexRecord.type);
        
            //Write just the line data
            for (int count = 0; count < ihexRecord.dataLen; count++)
               {
                   file_out.Write("{0:X2}", ihexRecord.data[count]);
               }
        
            //Write the checksum and end the file with a new line
            file_out.Write("{0:X2}\r\n", Checksum_IHexRecord(ihexRecord));
            // The written checksum is recomputed from the fields rather than taken from
            // ihexRecord.checksum. Each line ends with CRLF.
            return 0;
        }
        
        /****************************************************************************
        ** Function name:          Create_IHexRecord
        **
        ** Descriptions:           Creates a IHexRecord from data and ensures the
        **                         checksum is correct
        **
        ** parameters:             address - the record address, type - the record
        **                         type, data - the hex string that is to be converted
        **                         to ihex format
        **
        ** Returned value:         the created record
        **
        ** 
        ****************************************************************************/
        public static IHexRecord Create_IHexRecord(ushort address, int type, string data)
        {
            // Two hex characters make one byte, so "02337A" gives three bytes. An odd trailing
            // character is dropped by the integer division, and non-hex characters throw
            // FormatException.
            var ihexRecord = new IHexRecord(address, type, data.Length / 2);
            for (var count = 0; count < ihexRecord.dataLen; count++) {        
                //Start at n7+2, take the next two characters
                var buff = data.Substring(2*count, 2);               
                //convert the hex to ints and input them into the record data
                ihexRecord.data[count] = byte.Parse(buff, NumberStyles.HexNumber);
        
            }
            // Stored so the record's checksum field matches its data.
            ihexRecord.checksum = Checksum_IHexRecord(ihexRecord);
            return ihexRecord;
        }
        
    }
}
