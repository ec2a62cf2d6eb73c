namespace SE.FXM.BinaryGenerator
{
    using System;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Text;

    /// <summary>
    /// Writes and converts the fields that the sections of the FXM file share: fixed-length text,
    /// versions, reserved bytes, IPv4 addresses and hex text.
    /// </summary>
    public static class FXMHelper
    {
        /// <summary>Writes the ASCII bytes of a text, cut or padded with zero bytes to a fixed length.</summary>
        /// <param name="writer">Binary writer to write the stream</param>
        /// <param name="value">Text to write</param>
        /// <param name="length">Number of bytes to write</param>
        public static void PaddedWrite(BinaryWriter writer, string value, int length)
        {
            var bytes = new byte[length];
            Encoding.ASCII.GetBytes(value, 0, Math.Min(value.Length, length), bytes, 0);
            writer.Write(bytes);
        }

        /// <summary>Writes a version as 2 bytes: the fraction part, then the integer part.</summary>
        /// <param name="writer">Binary writer to write the stream</param>
        /// <param name="version">Version to write</param>
        public static void WriteVersion(BinaryWriter writer, decimal version)
        {
            writer.Write((byte)GetFractionPart((double)version));
            writer.Write((byte)GetIntergerPart((double)version));
        }

        /// <summary>Writes the given number of zero bytes.</summary>
        /// <param name="writer">Binary writer to write the stream</param>
        /// <param name="count">Number of zero bytes</param>
        public static void WriteReservedBytes(BinaryWriter writer, ushort count)
        {
            writer.Write(new byte[count]);
        }

        /// <summary>Returns the 4 bytes of a dotted IPv4 address in network order.</summary>
        /// <param name="ipAddress">Address such as 192.168.1.10</param>
        /// <returns>The 4 address bytes</returns>
        public static byte[] GetBytesFromIPAddress(string ipAddress)
        {
            var parts = ipAddress.Split('.');
            if (parts.Length != 4)
            {
                throw new FormatException("'" + ipAddress + "' is not an IPv4 address.");
            }

            return parts.Select(part => byte.Parse(part, NumberStyles.None, CultureInfo.InvariantCulture)).ToArray();
        }

        /// <summary>Returns the bytes of a hex text, two digits a byte.</summary>
        /// <param name="hex">Hex text such as 0A1B</param>
        /// <returns>The bytes the text stands for</returns>
        public static byte[] GetBytesFromHexString(string hex)
        {
            return Convert.FromHexString(hex);
        }

        /// <summary>Returns the integer part of a version: 2 for 2.15.</summary>
        /// <param name="version">Version number</param>
        /// <returns>The integer part</returns>
        public static int GetIntergerPart(double version)
        {
            return (int)version;
        }

        /// <summary>Returns the digits after the decimal point of a version as a whole number: 15 for 2.15.</summary>
        /// <param name="version">Version number</param>
        /// <returns>The fraction digits, or 0 when there are none</returns>
        public static int GetFractionPart(double version)
        {
            var text = version.ToString(CultureInfo.InvariantCulture);
            var point = text.IndexOf('.');
            return point < 0 ? 0 : int.Parse(text.Substring(point + 1), CultureInfo.InvariantCulture);
        }
    }
}
