/*
 * Converts hex text to bytes and provides a keyed, chained XOR cipher with a 16-bit additive
 * checksum. GetString2Byte checks its input with CheckValid and then packs character pairs through
 * Hex2Value. EasyEncodeEx_Bin and EasyDecodeEx_Bin are inverses when given the same key bytes.
 * Encoding masks the key with 0x57 and the data with 0x75, runs one chained pass per key byte, and
 * appends the checksum as two big-endian bytes. Decoding runs the passes in reverse key order and
 * returns data only if the sums agree.
 */
using System.Text;

namespace PPAIJRReg
{
    public class PPMisc
    {
        /// <summary>
        /// Resolved directly from the code-pages provider instance, so it does not depend on a
        /// global Encoding.RegisterProvider call.
        /// </summary>
        public static Encoding DefaultEncoding = CodePagesEncodingProvider.Instance.GetEncoding("big5");
        /// <summary>
        /// Letters map from 10 upward, so 'b' gives 11, and any other character gives 0; callers
        /// rely on CheckValid to reject non-hex input first.
        /// </summary>
        private int Hex2Value(char wOne)
        {
            if (wOne >= '0' && wOne <= '9') return wOne - '0';
            else if (wOne >= 'a' && wOne <= 'z') return (wOne - 'a') + 10;
            else if (wOne >= 'A' && wOne <= 'Z') return (wOne - 'A') + 10;
            return 0;
        }
        public bool CheckValid(byte[] inData)
        {
            // An odd length cannot form whole byte pairs; an empty array passes and yields an
            // empty result.
            if (inData == null || inData.Length % 2 != 0) return false;
            foreach (byte data in inData)
            {
                char charData = (char)data;
                bool valid = (charData >= 'a' && charData <= 'f') ||
                             (charData >= 'A' && charData <= 'F') ||
                             (charData >= '0' && charData <= '9');
                if (!valid) return false;
            }
            return true;
        }

        public byte[] GetString2Byte(string inData)
        {
            byte[] tmp = Encoding.ASCII.GetBytes(inData);
            // Returns null on any non-hex character or odd length: "1F" becomes { 0x1F }, but "1G"
            // or "1F0" gives null.
            if (!CheckValid(tmp)) return null;
            byte[] outData = new byte[tmp.Length / 2];
            for (int i = 0; i < tmp.Length; i += 2)
            {
                // The first character of each pair is the high nibble: "A5" gives (10 << 4) | 5 =
                // 0xA5.
                int high = Hex2Value((char)tmp[i]) << 4;
                int low = Hex2Value((char)tmp[i + 1]);
                outData[i / 2] = (byte)(high | low);
            }
            return outData;
        }

        public byte[] EasyEncodeEx_Bin(byte[] enCodeData, byte[] encodeStr)
        {
            if (enCodeData == null || encodeStr == null || enCodeData.Length == 0 || encodeStr.Length == 0)
                return null;
            int nDataLen = enCodeData.Length;
            int nKeyLen = encodeStr.Length;
            // The two extra trailing bytes receive the checksum.
            byte[] pbyData = new byte[nDataLen + 2];
            byte[] pszKey = new byte[nKeyLen];
            for (int i = 0; i < nKeyLen; i++) pszKey[i] = (byte)(encodeStr[i] ^ 0x57);
            for (int i = 0; i < nDataLen; i++) pbyData[i] = (byte)(enCodeData[i] ^ 0x75);

            int byCrc = 0;
            for (int i = 0; i < nKeyLen; i++)
            {
                byte byTmpKey = pszKey[i];
                for (int j = 0; j < nDataLen; j++)
                {
                    // Each pass chains: after the first byte, the key for position j is the
                    // encoded byte at j-1, so a change in one byte alters every later byte of that
                    // pass.
                    byte byTmpData = (byte)(pbyData[j] ^ byTmpKey);
                    // The sum adds each byte before it is XORed, across all passes. Decoding adds
                    // the same intermediate values after its XOR, which is why the two sums match.
                    byCrc += pbyData[j];
                    pbyData[j] = byTmpData;
                    if (j != (nDataLen - 1)) byTmpKey = byTmpData;
                }
            }
            // Only the low 16 bits are stored, high byte first: a sum of 300 gives 0x01, 0x2C.
            pbyData[nDataLen] = (byte)((byCrc >> 8) & 0xFF);
            pbyData[nDataLen + 1] = (byte)(byCrc & 0xFF);
            return pbyData;
        }

        public byte[] EasyDecodeEx_Bin(byte[] encodePtr, byte[] decodeKey)
        {
            // At least the two checksum bytes are required; with exactly two, there is no data and
            // the call succeeds only if the stored checksum is zero.
            if (encodePtr == null || decodeKey == null || encodePtr.Length < 2) return null;
            int encodeSize = encodePtr.Length;
            int decodeKeySize = decodeKey.Length;
            int dataLength = encodeSize - 2;
            byte[] encodePtrCopy = new byte[encodeSize];
            System.Array.Copy(encodePtr, encodePtrCopy, encodeSize);

            byte[] decodeKeyData = new byte[decodeKeySize];
            for (int i = 0; i < decodeKeySize; i++) decodeKeyData[i] = (byte)(decodeKey[i] ^ 0x57);

            int checksum = (encodePtrCopy[encodeSize - 2] << 8) | encodePtrCopy[encodeSize - 1];
            int sum = 0;

            for (int i = 0; i < decodeKeySize; i++)
            {
                // Key bytes are taken in reverse order, so the last encoding pass is undone first.
                byte tempKey = decodeKeyData[decodeKeySize - i - 1];
                for (int j = 0; j < dataLength; j++)
                {
                    byte backup = encodePtrCopy[j];
                    encodePtrCopy[j] ^= tempKey;
                    sum += encodePtrCopy[j];
                    // The next position's key is this byte as it was before decoding, matching the
                    // encoder, which chained on its output.
                    tempKey = backup;
                }
            }

            // Any mismatch between the stored checksum and the recomputed sum returns null instead
            // of data.
            if ((sum & 0xFFFF) == (checksum & 0xFFFF))
            {
                byte[] decodeData = new byte[dataLength];
                for (int i = 0; i < dataLength; i++)
                {
                    decodeData[i] = (byte)(encodePtrCopy[i] ^ 0x75);
                }
                return decodeData;
            }
            return null;
        }
    }
}
