using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace Torritix.CommandUpdate.Preferences
{
    /// <summary>
    /// Defines a class to provide encryption and decryption services.
    /// </summary>
    public class Cryptor
    {
        /// <summary>
        /// Changing this default, SALT_VALUE, HASH_ALGORITHM, PWD_ITERATIONS or KEY_SIZE changes
        /// the derived key, and text encrypted before can then no longer be decrypted.
        /// </summary>
        private string _encKey = "ENCRYPTION_KEY_PLACEHOLDER";
        private const string SALT_VALUE = "SALT_PLACEHOLDER";
        private const string HASH_ALGORITHM = "SHA1";
        private const int PWD_ITERATIONS = 2;
        /// <summary>
        /// Must encode to exactly 16 ASCII bytes, because the Rijndael default block size is 128
        /// bits and the IV length has to equal it. The IV is fixed, so every encryption shares it.
        /// </summary>
        private const string INTI_VECTOR = "IV_PLACEHOLDER16";
        /// <summary>
        /// This is in bytes, giving a 256-bit key.
        /// </summary>
        private const int KEY_SIZE = 32;
        private byte[] _keyBytes;
        private byte[] _initVectorBytes;
        private byte[] _saltValueBytes;
        private bool _hexMode = true;        

        /// <summary>
        /// Instantiate an instance of the <b>Cryptor</b> class.
        /// </summary>
        public Cryptor()
        {
            _initVectorBytes = Encoding.ASCII.GetBytes(INTI_VECTOR);
            _saltValueBytes = Encoding.ASCII.GetBytes(SALT_VALUE);
        }

        /// <summary>
        /// Instantiate an instance of the <b>Cryptor</b> class.
        /// </summary>
        /// <param name="key">Specifies the encryption password.</param>
        public Cryptor(string key)
            : this()
        {
            this.EncryptionKey = key;
        }

        /// <summary>
        /// Instantiate an instance of the <b>Cryptor</b> class.
        /// </summary>
        /// <param name="key">Specifies the encryption password.</param>
        /// <param name="hex">Specifies if encrypted text is hex endcoded or base64 encoded.</param>
        public Cryptor(string key, bool hex)
            : this(key)
        {
            // Only the text methods use this; EncryptBytes and DecryptBytes ignore it.
            this._hexMode = hex;
        }

        /// <summary>
        /// Key used to Encrypt or Decrypt text.
        /// </summary>
        public string EncryptionKey
        {
            get
            {
                return _encKey;
            }
            set
            {
                if (value == null) { throw new ArgumentNullException("Value", "Null string value."); }
                _encKey = value;
                // Dropping the cached key makes the next encrypt or decrypt derive it again from
                // the new password.
                _keyBytes = null;
            }
        }

        /// <summary>
        /// Determines if encrypted text is encoded using Hex (true) or base64 encoded (false).
        /// </summary>
        public bool HexStringMode
        {
            get
            {
                return _hexMode;
            }
            set
            {
                _hexMode = value;
            }
        }

        /// <summary>
        /// Commodity function that decrypts a byte array.
        /// </summary>
        /// <param name="bytes">Specifies the encrypted bytes to decrypt.</param>
        /// <returns>Returns the decrypted byte array.</returns>
        public byte[] DecryptBytes(byte[] bytes)
        {
            if (bytes == null) { throw new ArgumentNullException("bytes", "Null Byte Array."); }
            if (bytes.Length == 0) { throw new ArgumentException("Zero Length Byte Array.", "bytes"); }
            return RawDecrypt(bytes);
        }

        /// <summary>
        /// Commodity function that decrypts text into text.
        /// </summary>
        /// <param name="text">Specifies the encrypted text to decrypt.</param>
        /// <returns>Returns the decrypted <see cref="System.String">text</see> string value.</returns>
        public string DecryptText(string text)
        {
            if (text == null) { throw new ArgumentNullException("text", "Null Text String."); }
            if (text.Length == 0) { throw new ArgumentException("Text String Empty.", "text"); }

            byte[] encbytes;
            if (_hexMode)
            {
                encbytes = this.HexDecodeToBytes(text);
            }
            else
            {
                encbytes = Convert.FromBase64String(text);
            }

            byte[] bytes = this.RawDecrypt(encbytes);
            // Read back as UTF-8 to mirror the encoding used in EncryptText.
            text = Encoding.UTF8.GetString(bytes);

            return text;
        }

        /// <summary>
        /// Commodity function that encrypts a byte array.
        /// </summary>
        /// <param name="bytes">Specifies the bytes to be encrypted.</param>
        /// <returns>Returns the encrypted byte array.</returns>
        public byte[] EncryptBytes(byte[] bytes)
        {
            if (bytes == null) { throw new ArgumentNullException("bytes", "Null Byte Array."); }
            if (bytes.Length == 0) { throw new ArgumentException("Zero Length Byte Array.", "bytes"); }
            return RawEncrypt(bytes);
        }

        /// <summary>
        /// Commodity function that encrypts text into an encrypted text string.
        /// </summary>
        /// <param name="text">Specifies the text to encrypt.</param>
        /// <returns>Returns a hex or base64 endcoded encrypted <see cref="System.String">string</see> value.</returns>
        public string EncryptText(string text)
        {
            if (text == null) { throw new ArgumentNullException("text", "Null Text String."); }
            // An empty string is rejected, so it can never be encrypted.
            if (text.Length == 0) { throw new ArgumentException("Text String Empty.", "text"); }

            byte[] bytes = Encoding.UTF8.GetBytes(text);
            byte[] encbytes = RawEncrypt(bytes);

            if (_hexMode)
            {
                text = this.HexEncode(encbytes);
            }
            else
            {
                text = Convert.ToBase64String(encbytes);
            }

            return text;
        }

        private void GenerateKey()
        {
            // Derive key from EncryptionKey.
            PasswordDeriveBytes pwd = new PasswordDeriveBytes(_encKey, _saltValueBytes, HASH_ALGORITHM, PWD_ITERATIONS);
            // Derived lazily on first use and cached until EncryptionKey changes.
            _keyBytes = pwd.GetBytes(KEY_SIZE);
        }

        private byte[] HexDecodeToBytes(string textHex)
        {
            // For example, "0aFF" gives {0x0A, 0xFF}. Odd length, empty input or any non-hex char
            // throws ArgumentException.
            if (textHex.Length == 0 || textHex.Length % 2 != 0) { throw new ArgumentException("Invalid Hex String Length.", "text"); }
            if (!Regex.IsMatch(textHex, "^[0-9a-fA-F]+$")) { throw new ArgumentException("Invalid Hex String Content.", "text"); }

            List<byte> bytes = new List<byte>();
            for (int i = 0; i < textHex.Length; i += 2)
            {
                string byteHex = textHex.Substring(i, 2);
                bytes.Add(Convert.ToByte(byteHex, 16));
            }

            return bytes.ToArray();
        }

        private string HexDecodeToString(string textHex)
        {
            byte[] textBytes = this.HexDecodeToBytes(textHex);
            StringBuilder sb = new StringBuilder();
            foreach (byte b in textBytes)
            {
                // Each byte becomes the char with the same code rather than being UTF-8 decoded,
                // so multi-byte characters do not come back whole.
                sb.Append((char)b);
            }
            return sb.ToString();
        }

        private string HexEncode(string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            return this.HexEncode(bytes);
        }

        private string HexEncode(byte[] bytes)
        {
            StringBuilder sb = new StringBuilder();
            foreach (byte b in bytes)
            {
                // Two uppercase digits per byte, so 10 becomes "0A". The decoder accepts either
                // case.
                sb.AppendFormat("{0:X2}", b);
            }
            return sb.ToString();
        }

        private byte[] RawDecrypt(byte[] cipherBytes)
        {
            if (_keyBytes == null) { GenerateKey(); }

            // Setup Rinjdael (AES) encryption service.
            RijndaelManaged rm = new RijndaelManaged();
            rm.Mode = CipherMode.CBC;
            // ISO10126 fills the padding with random bytes, so encrypting the same input twice can
            // differ in the last block. Encrypt and decrypt must use the same padding mode.
            rm.Padding = PaddingMode.ISO10126;

            // Setup transform operation
            ICryptoTransform trans = rm.CreateDecryptor(_keyBytes, _initVectorBytes);

            // Setup data stream.
            MemoryStream msIn = new MemoryStream(cipherBytes);
            CryptoStream csIn = new CryptoStream(msIn, trans, CryptoStreamMode.Read);

            // Decrypt data from input stream; a read may return part of the data, so it is read
            // to its end.
            byte[] bytesOut = new byte[cipherBytes.Length];
            int lengthOut = 0;
            int lengthRead;
            while ((lengthRead = csIn.Read(bytesOut, lengthOut, bytesOut.Length - lengthOut)) > 0)
            {
                lengthOut += lengthRead;
            }

            // Cleanup
            msIn.Close();
            csIn.Close();

            // Truncate byte array to reflect decrypted buffer.
            Array.Resize(ref bytesOut, lengthOut);

            return bytesOut;
        }

        private byte[] RawEncrypt(byte[] plainBytes)
        {
            if (_keyBytes == null) { GenerateKey(); }

            // Setup Rinjdael (AES) encryption service.
            RijndaelManaged rm = new RijndaelManaged();
            rm.Mode = CipherMode.CBC;
            rm.Padding = PaddingMode.ISO10126;

            // Setup transform operation
            ICryptoTransform trans = rm.CreateEncryptor(_keyBytes, _initVectorBytes);

            // Setup data stream.
            MemoryStream msOut = new MemoryStream();
            CryptoStream csOut = new CryptoStream(msOut, trans, CryptoStreamMode.Write);

            // Encrypt data to the output stream
            csOut.Write(plainBytes, 0, plainBytes.Length);
            // Writes the padded final block. Output length is the plain length rounded up to the
            // next multiple of 16, so 5 bytes give 16 and 16 bytes give 32.
            csOut.FlushFinalBlock();

            // Get buffer by calling ToArray() before closing stream
            byte[] bytes = msOut.ToArray();

            // Cleanup
            msOut.Close();
            csOut.Close();

            return bytes;
        }
    }
}
