/*
 * Implements the RC4 stream cipher. RC4Init fills an RC4Key with the key-scheduled permutation,
 * and RC4Works XORs data in place with the keystream and saves its indices back into the key.
 * Because that state advances, a key must be initialised before use, and reusing it continues the
 * same stream; running the same freshly initialised key over the data twice restores it.
 */
namespace PPAIJRReg
{
    public class PPRc4
    {
        public class RC4Key
        {
            /// <summary>
            /// Permutation of 0..255; ByIt and ByJt are the stream positions carried between
            /// RC4Works calls.
            /// </summary>
            public byte[] BySTab = new byte[256];
            public byte ByIt;
            public byte ByJt;
        }

        public bool RC4Init(string pszKey, int nKeyLen, RC4Key key)
        {
            if (string.IsNullOrEmpty(pszKey) || nKeyLen < 1) return false;
            // Keys longer than 256 bytes are cut to 256, and the bytes come from Encoding.Default.
            nKeyLen = nKeyLen > 256 ? 256 : nKeyLen;
            byte[] keyBytes = System.Text.Encoding.Default.GetBytes(pszKey);

            for (int nIndex = 0; nIndex < 256; nIndex++)
            {
                key.BySTab[nIndex] = (byte)nIndex;
            }

            key.ByIt = 0;
            key.ByJt = 0;

            byte byKeyIndex = 0, byTemp = 0;
            for (int i = 0; i < 256; i++)
            {
                // Byte arithmetic wraps modulo 256, keeping byTemp a valid table index without
                // masking.
                byTemp = (byte)(keyBytes[byKeyIndex] + key.BySTab[i] + byTemp);
                byte tmp = key.BySTab[i];
                key.BySTab[i] = key.BySTab[byTemp];
                key.BySTab[byTemp] = tmp;
                byKeyIndex = (byte)((byKeyIndex + 1) % nKeyLen);
            }
            return true;
        }

        public bool RC4Works(byte[] pbyData, int nDataLen, RC4Key key)
        {
            if (pbyData == null || nDataLen < 1) return false;

            byte it = key.ByIt;
            byte jt = key.ByJt;
            byte[] stab = key.BySTab;

            for (int i = 0; i < nDataLen; i++)
            {
                it = (byte)(it + 1);
                jt = (byte)(jt + stab[it]);

                byte temp = stab[it];
                stab[it] = stab[jt];
                stab[jt] = temp;

                int t = (stab[it] + stab[jt]) & 0xFF;
                pbyData[i] ^= stab[t];
            }

            key.ByIt = it;
            key.ByJt = jt;
            return true;
        }
    }
}
