/*
 * Checks the byte and text helpers in Utilities: bracketed byte notation, text forms of byte
 * arrays, hex validation, array helpers, bit slices and named simulator variables. The variable
 * test swaps the static SimulatorVariablesReference. It therefore holds VariablesLock.Instance, as
 * other tests using that list do, so they do not run into each other.
 */
using System.ComponentModel;
using System.Linq;
using Common;
using Xunit;

namespace Tests.Common
{
    public class UtilitiesTests
    {
        [Fact]
        public void BracketsBecomeBytesInTheSelectedBase()
        {
            // <13> is read in the chosen base, as 13 in decimal or 0x13 = 19 in hex. Text outside
            // brackets becomes its character code, so A gives 65.
            Assert.Equal(new byte[] { 2, 65, 13 }, Utilities.BracketsToBytes("<02>A<13>", BracketDataType.Decimal));
            Assert.Equal(new byte[] { 2, 65, 0x13 }, Utilities.BracketsToBytes("<02>A<13>", BracketDataType.HexSkipSpaces));
            // A number no byte can hold stays text.
            Assert.Equal(Utilities.StringToByteArray("<300>"), Utilities.BracketsToBytes("<300>", BracketDataType.Decimal));
            Assert.Empty(Utilities.BracketsToBytes("", BracketDataType.Decimal));
        }

        [Fact]
        public void WhitespaceIsShownInBracketsUnlessSpacesAreSkipped()
        {
            // In Decimal mode a space becomes <32>; HexSkipSpaces keeps spaces and writes CR and
            // LF in hex.
            Assert.Equal("A<32>B<13><10>", Utilities.ReplaceWhitespaceWithBracketsInString("A B\r\n", BracketDataType.Decimal));
            Assert.Equal("A B<0D><0A>", Utilities.ReplaceWhitespaceWithBracketsInString("A B\r\n", BracketDataType.HexSkipSpaces));
        }

        [Fact]
        public void TextFormsOfBytesReadBackToTheSameBytes()
        {
            byte[] all = Enumerable.Range(0, 256).Select(i => (byte)i).ToArray();
            // Every value from 0 to 255 goes through each text form and back unchanged.
            Assert.Equal(all, Utilities.StringToByteArray(all.ByteArrayToString()));
            Assert.Equal(all, all.ByteArrayToHexString().HexStringToByteArray());
            Assert.Equal(all, all.ByteArrayToDecString(" ").DecStringToByteArray());

            // The CAN transmit grid's empty payloads.
            Assert.Equal(new byte[8], "00-00-00-00 - 00-00-00-00".HexStringToByteArray());
            // The dash between spaces is skipped, leaving eight zero bytes.
            Assert.Equal(new byte[8], "000-000-000-000 - 000-000-000-000".DecStringToByteArray());

            // Each byte gives eight digits, highest bit first, with bytes in order: 1 is 00000001
            // and 128 is 10000000.
            Assert.Equal("0000000110000000", Utilities.ByteArrayToBinaryString(new byte[] { 1, 128 }));
            Assert.Equal("192.168.1.10", Utilities.ByteArrayToIPV4String(new byte[] { 192, 168, 1, 10 }));
        }

        [Fact]
        public void HexTextIsValidOnlyAsWholeBytesOfHexDigits()
        {
            // Spaces and dashes may separate bytes. An odd count of digits, a non-hex digit or
            // empty text is invalid.
            Assert.True(Utilities.HexStringCheckIfValid("0a 1B-2c"));
            Assert.False(Utilities.HexStringCheckIfValid("0A1"));
            Assert.False(Utilities.HexStringCheckIfValid("0G"));
            Assert.False(Utilities.HexStringCheckIfValid(""));
        }

        [Fact]
        public void ByteArraysCombineCompareAndCut()
        {
            // Terminators are null until the form sets them.
            Assert.Equal(new byte[] { 1, 2 }, Utilities.ByteArrayCombine(null, new byte[] { 1, 2 }, null));
            // This overload appends a single byte.
            Assert.Equal(new byte[] { 1, 13 }, Utilities.ByteArrayCombine(new byte[] { 1 }, 13));
            Assert.True(Utilities.ByteArrayCompare(new byte[] { 1, 2 }, new byte[] { 1, 2 }));
            Assert.False(Utilities.ByteArrayCompare(new byte[] { 1, 2 }, new byte[] { 1 }));
            // Arrays of different lengths differ, and an empty array does not equal null.
            Assert.False(Utilities.ByteArrayCompare(new byte[0], null));
            // Takes a start index and a count, here two bytes from index 1.
            Assert.Equal(new byte[] { 2, 3 }, Utilities.ByteArraySubset(new byte[] { 1, 2, 3, 4 }, 1, 2));
            Assert.Equal(new byte[] { 0x20, 65 }, Utilities.ByteArrayReplaceByte(new byte[] { 0, 65 }, 0x00, 0x20));
        }

        [Fact]
        public void BitsCountFromTheLowestBitOfTheFirstByte()
        {
            // Bits 4 to 11 of F0 0F are all set.
            Assert.Equal(new byte[] { 0xFF }, Utilities.ByteArrayBitSubset(new byte[] { 0xF0, 0x0F }, 4, 8));
            // Bit 8 is bit 0 of the second byte, so 3 bits from there are the low bits 101 of 05,
            // giving 5. Likewise 02 in the second byte sets bit 9, not bit 8.
            Assert.Equal(new byte[] { 0x05 }, Utilities.ByteArrayBitSubset(new byte[] { 0x00, 0x05 }, 8, 3));
            Assert.True(Utilities.ByteArrayIsBitSet(new byte[] { 0x00, 0x02 }, 9));
            Assert.False(Utilities.ByteArrayIsBitSet(new byte[] { 0x00, 0x02 }, 8));
        }

        [Fact]
        public void VariablesAreSetAndSubstitutedByName()
        {
            lock (VariablesLock.Instance)
            {
                var variables = new SyncList<AutoResponseStaticVariable>();
                var changes = new System.Collections.Generic.List<ListChangedEventArgs>();
                variables.ListChanged += (s, e) => changes.Add(e);
                Utilities.SimulatorVariablesReference = variables;

                // Setting a name that already exists updates its Value instead of adding a second
                // entry.
                Utilities.SetSimulatorVariableValue("Temp", "20");
                Utilities.SetSimulatorVariableValue("Temp", "21");

                Assert.Single(variables);
                Assert.Equal(ListChangedType.ItemChanged, changes.Last().ListChangedType);
                Assert.Equal("Value", changes.Last().PropertyDescriptor.Name);
                // Only known names between percent signs are replaced; %Unknown% and the lone % in
                // 50% stay as written.
                Assert.Equal("T=21 %Unknown% 50%", Utilities.ReplaceVariablesNameWithValues("T=%Temp% %Unknown% 50%"));
            }
        }
    }
}
