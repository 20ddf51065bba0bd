/*
 * Reads the root certificates of each signature on a file through a native library that matches
 * the process's bitness, and returns them as managed lists. GetRootCertificateSignatures checks
 * the path and gets an array of native signature structs. It turns each one into a certificate
 * list through GetCryptCertificateList and GetCryptCertificate, then passes the native array to
 * the free call with the same count. The private structs mirror the native memory layout, and the
 * public structs expose byte arrays so callers never handle native pointers.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.InteropServices;

namespace Torritix.CommandUpdate.Utilities
{
	internal sealed class DCCryptoLibWrapper
	{
		/// <summary>
		/// Holds the serial number bytes in the reverse of the native blob's order, and the 20
		/// thumbprint bytes in struct field order.
		/// </summary>
		public struct CryptCertificate
		{
			public byte[] SerialNumber;

			public byte[] ThumbPrintSha1;
		}

		public struct CryptSignature
		{
			public List<CryptCertificate> CertificateList;
		}

		/// <summary>
		/// A length and pointer pair for a native byte buffer, where cbData is the number of bytes
		/// read from pbData.
		/// </summary>
		private struct CRYPT_DATA_BLOB
		{
			public int cbData;

			public IntPtr pbData;
		}

		/// <summary>
		/// A native signature entry: a count and a pointer to that many DCCRYPTO_CERTIFICATE
		/// structs laid out back to back.
		/// </summary>
		private struct DCCRYPTO_SIGNATURE
		{
			public int cCertificates;

			public IntPtr pCertificates;
		}

		private struct DCCRYPTO_CERTIFICATE
		{
			public CRYPT_DATA_BLOB SerialNumber;

			public DCCRYPTO_THUMBPRINTSHA1 ThumbPrintSha1;
		}

		/// <summary>
		/// Twenty single-byte fields keep the 20-byte SHA-1 thumbprint inline in the native
		/// certificate struct, so the sequential layout matches without a fixed-size array.
		/// </summary>
		private struct DCCRYPTO_THUMBPRINTSHA1
		{
			public byte Byte01;

			public byte Byte02;

			public byte Byte03;

			public byte Byte04;

			public byte Byte05;

			public byte Byte06;

			public byte Byte07;

			public byte Byte08;

			public byte Byte09;

			public byte Byte10;

			public byte Byte11;

			public byte Byte12;

			public byte Byte13;

			public byte Byte14;

			public byte Byte15;

			public byte Byte16;

			public byte Byte17;

			public byte Byte18;

			public byte Byte19;

			public byte Byte20;
		}

		[DllImport("DCCryptoLib32.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, EntryPoint = "DCCrypto_Certs_GetRootCerts")]
		private static extern uint DCCrypto_Certs_GetRootCerts32(string pszFile, ref IntPtr ppSignatures, ref int pSignaturesCount);

		[DllImport("DCCryptoLib32.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, EntryPoint = "DCCrypto_Certs_FreeRootCerts")]
		private static extern void DCCrypto_Certs_FreeRootCerts32(ref IntPtr ppSignatures, int signaturesCount);

		[DllImport("DCCryptoLib64.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, EntryPoint = "DCCrypto_Certs_GetRootCerts")]
		private static extern uint DCCrypto_Certs_GetRootCerts64(string pszFile, ref IntPtr ppSignatures, ref int pSignaturesCount);

		[DllImport("DCCryptoLib64.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl, EntryPoint = "DCCrypto_Certs_FreeRootCerts")]
		private static extern void DCCrypto_Certs_FreeRootCerts64(ref IntPtr ppSignatures, int signaturesCount);

		/// <summary>
		/// Calls the DLL that matches the process bitness, because a process can only load native
		/// code of its own bitness. The free wrapper below takes the same branch, so the memory
		/// goes back to the library that allocated it.
		/// </summary>
		private static uint DCCrypto_Certs_GetRootCerts(string pszFile, ref IntPtr ppSignatures, ref int pSignaturesCount)
		{
            if (Environment.Is64BitProcess)
            {
                return DCCrypto_Certs_GetRootCerts64(pszFile, ref ppSignatures, ref pSignaturesCount);
            }
            return DCCrypto_Certs_GetRootCerts32(pszFile, ref ppSignatures, ref pSignaturesCount);
        }

        private static void DCCrypto_Certs_FreeRootCerts(ref IntPtr ppSignatures, int signaturesCount)
		{
            if (Environment.Is64BitProcess)
            {
                DCCrypto_Certs_FreeRootCerts64(ref ppSignatures, signaturesCount);
                return;
            }
            DCCrypto_Certs_FreeRootCerts32(ref ppSignatures, signaturesCount);
        }

        private static CryptCertificate GetCryptCertificate(DCCRYPTO_CERTIFICATE cryptoCertificate)
		{
			CryptCertificate result = default(CryptCertificate);
			result.SerialNumber = MarshallingConverters.IntPtrToByteArray(cryptoCertificate.SerialNumber.pbData, cryptoCertificate.SerialNumber.cbData);
			// Reverses the serial number in place, so native bytes 01 02 03 become 03 02 01.
			Array.Reverse(result.SerialNumber);
			result.ThumbPrintSha1 = MarshallingConverters.StructToByteArray<DCCRYPTO_THUMBPRINTSHA1>(cryptoCertificate.ThumbPrintSha1);
			return result;
		}

		private static List<CryptCertificate> GetCryptCertificateList(IntPtr pCertificates, int certificateCount)
		{
            DCCRYPTO_CERTIFICATE[] cryptoCertificates = MarshallingConverters.IntPtrToStructArray<DCCRYPTO_CERTIFICATE>(pCertificates, certificateCount);
			List<CryptCertificate> certificates = new List<CryptCertificate>();
			foreach (DCCRYPTO_CERTIFICATE cryptoCertificate in cryptoCertificates)
			{
				CryptCertificate certificate = GetCryptCertificate(cryptoCertificate);
				certificates.Add(certificate);
			}
			return certificates;
		}

		public static List<CryptSignature> GetRootCertificateSignatures(string filepath)
		{
			if (string.IsNullOrWhiteSpace(filepath))
			{
				throw new ArgumentNullException();
			}
			if (!File.Exists(filepath))
			{
				throw new FileNotFoundException();
			}
			List<CryptSignature> signatures = new List<CryptSignature>();
			IntPtr ppSignatures = IntPtr.Zero;
			// Starting at -1 means that a call which leaves the count unset fails the > 0 check
			// below.
			int pSignaturesCount = -1;
			uint resultCode = DCCrypto_Certs_GetRootCerts(filepath, ref ppSignatures, ref pSignaturesCount);
			// A nonzero result code, a count of zero or less, or a null pointer all give an empty
			// list rather than an exception.
			if (resultCode == 0 && pSignaturesCount > 0 && ppSignatures != IntPtr.Zero)
			{
				DCCRYPTO_SIGNATURE[] cryptoSignatures = MarshallingConverters.IntPtrToStructArray<DCCRYPTO_SIGNATURE>(ppSignatures, pSignaturesCount);
				foreach (DCCRYPTO_SIGNATURE cryptoSignature in cryptoSignatures)
				{
					CryptSignature signature = default(CryptSignature);
					signature.CertificateList = GetCryptCertificateList(cryptoSignature.pCertificates, cryptoSignature.cCertificates);
					signatures.Add(signature);
				}
				// Frees the native array only after every certificate has been read into the
				// managed lists, since that reading goes through this memory.
				DCCrypto_Certs_FreeRootCerts(ref ppSignatures, pSignaturesCount);
			}
			return signatures;
		}
	}
}
