/*
 * Decides whether a file on disk carries an acceptable digital signature. Verify reads the file's
 * signatures through SigningHelper, then requires that, for at least one signature read by
 * DCCryptoLibWrapper, each listed certificate matches an entry in the local machine's Root,
 * AuthRoot or CertificateAuthority stores by serial number and SHA-1 thumbprint. When the caller
 * asks for it, the first signature that carries a certificate must also have an expected CN in its
 * subject and must build an X509Chain whose only tolerated error is time validity. Most helpers
 * catch and log their own exceptions and report failure as false or an empty result.
 */
namespace Torritix.CommandUpdate.Utilities
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Linq.Expressions;
	using Torritix.CommandUpdate.Core;
	using Torritix.CommandUpdate.Logging;
	using Microsoft.Win32;
	using System.IO;
	using System.Security.Cryptography;
	using System.Security.Cryptography.X509Certificates;

	internal sealed class CheckSecureCertificate
	{
		private const string SHA1 = "sha1";
		private const string SHA256 = "sha256";
		/// <summary>
		/// One static logger shared by every static method here, so all messages from one Verify
		/// call go through the same instance.
		/// </summary>
		private static Logger _logger = new Logger();

		/// <summary>
		/// Returns true only when a signature exists, the file's root certificate matches a local
		/// root store entry and, if checkTorritixSign is set, the first signature with a
		/// certificate passes both the name and chain checks. Any exception ends in false.
		/// </summary>
		public static bool Verify(string filePath, bool checkTorritixSign)
		{
			// Stays false on every early return and on exception; it is only assigned inside the
			// signature loop, which is why the path without the subject check returns true
			// directly.
			bool isValid = false;
			_logger.WriteToLog(string.Format("Checking for digital signature of {0}...", filePath), LogLevel.Normal);
			try
			{
				if (string.IsNullOrWhiteSpace(filePath))
				{

					_logger.WriteToLog("Invalid file path provided...", LogLevel.Diagnostic);
					return false;
				}
				if (!File.Exists(filePath))
				{
					_logger.WriteToLog(string.Format("File does not exist {0}...", filePath), LogLevel.Diagnostic);
					return false;
				}
				_logger.WriteToLog("Retrieving Certificate Data...", LogLevel.Debug);
				SigningHelper signingHelper = new SigningHelper();
				List<SigningHelper.SigningInfo> signatures = signingHelper.GetSigningInfo(filePath);

				// Null and empty lists differ only in the log message; both reject the file.
				if (signatures == null)
				{
					_logger.WriteToLog(string.Format("Unable to retrieve signature information on file {0}", filePath), LogLevel.Diagnostic);
					return false;
				}

				if (signatures.Count <= 0)
				{
					_logger.WriteToLog(string.Format("No certificates found on file {0}", filePath), LogLevel.Diagnostic);
					return false;
				}

				bool isValidRootCert = false;

				// The root-store check reads the file again through DCCryptoLibWrapper rather than
				// reusing signatures, and it runs before the subject check whatever
				// checkTorritixSign is.
				isValidRootCert = ValidateFileRootCertWithLocalRootCA(filePath);
				if (!isValidRootCert)
				{
					_logger.WriteToLog("Certificate did not match with Trusted Root CA on the system", LogLevel.Diagnostic);
					return false;
				}

				if (!checkTorritixSign)
				{
					_logger.WriteToLog("The certificate is valid", LogLevel.Normal);
					return true;
				}

				// Signatures without a certificate are skipped, and the break below stops at the
				// first one that has a certificate, so later signatures are never evaluated even
				// if that first one fails. If no entry has a certificate, isValid stays false.
				foreach (SigningHelper.SigningInfo signature in signatures)
				{
					if (signature.Certificate == null)
					{
						_logger.WriteToLog("No cert info found on current certificate", LogLevel.Debug);
						continue;
					}
					// The && short-circuits, so the chain is built only when the subject name
					// matched.
					isValid = IsCertTorritixSigned(filePath, signature) && IsCertChainValid(signature);
					break;

				}

				if (!isValid)
				{
					_logger.WriteToLog("The file does not have a Torritix signed certificate", LogLevel.Diagnostic);
				}

			}
			catch (Exception ex)
			{
				_logger.WriteToLog("Not a valid certificate", LogLevel.Diagnostic);
				_logger.WriteToLog(ex);
			}
			return isValid;
		}

		/// <summary>
		/// Splits the certificate subject (not its issuer) and compares it with the expected CN
		/// values.
		/// </summary>
		private static bool IsCertTorritixSigned(string filePath, SigningHelper.SigningInfo certData)
		{
			bool isCertTorritixSigned = false;
			List<KeyValuePair<string, string>> expectedSubjectDnInfo;
			List<KeyValuePair<string, string>> fileSubjectDnInfo;
			try
			{
				// Every expected pair uses the key CN, so the loop below compares only the
				// subject's first CN field against these three values, ignoring case.
				expectedSubjectDnInfo = new List<KeyValuePair<string, string>>() { new KeyValuePair<string,string>("CN", "Torritix"), 
																		new KeyValuePair<string,string>("CN", "Torritix Inc"), 
																		new KeyValuePair<string,string>("CN", "Torritix Inc.") };
				fileSubjectDnInfo = new List<KeyValuePair<string, string>>();
				
				if (certData.Certificate.SubjectName != null && !string.IsNullOrWhiteSpace(certData.Certificate.SubjectName.Name))				
				{
					// Plain split on ',' then '=': a subject "CN=Example Inc, O=Example, C=US"
					// gives the pairs (CN, Example Inc), (O, Example), (C, US). A part without
					// '=', such as a comma inside a quoted value, makes item[1] throw, and the
					// catch then returns false.
					var subjectParts = certData.Certificate.SubjectName.Name.Split(',');
					fileSubjectDnInfo = subjectParts.Select(info => info.Split('=')).Select(item => new KeyValuePair<string, string>(item[0].Trim(), item[1].Trim())).ToList();
					

					if (fileSubjectDnInfo.Count <= 0)
					{
						return false;
					}
					foreach (KeyValuePair<string, string> expectedKeyValuePair in expectedSubjectDnInfo)
					{
						// FirstOrDefault yields default(KeyValuePair) when no key matches, and its
						// Value is null, which the null test below handles. Only the first field
						// with key CN is examined, so a second CN in the subject is never checked.
						string fileDnValue = fileSubjectDnInfo.FirstOrDefault((KeyValuePair<string, string> fileSubjectField) =>
										 {
											 return fileSubjectField.Key.ToUpperInvariant() == expectedKeyValuePair.Key.ToUpperInvariant();
										 }).Value;
						if (fileDnValue != null && fileDnValue.ToLowerInvariant().Equals(expectedKeyValuePair.Value.ToLowerInvariant()))
						{
							isCertTorritixSigned = true;
							break;
						}
					}
				}
				else
				{
					_logger.WriteToLog(string.Format("Invalid Issuer info found on the certificate, unable to validate Torritix signature on file {0}", filePath), LogLevel.Diagnostic);
					return false;
				}
			}
			catch (Exception ex)
			{
				
				_logger.WriteToLog(ex);
			}
			return isCertTorritixSigned;
		}

		
		
		/// <summary>
		/// Locates the root cert and verifies with local machine root certs to determine if it is Trusted
		/// </summary>
		/// <param name="filepath"></param>
		/// <returns></returns>
		private static bool ValidateFileRootCertWithLocalRootCA(string filepath)
		{
			bool thumbPrintMatch = false;

			try
			{

				// Each CryptSignature carries its own certificate list, with serial number and
				// SHA-1 thumbprint as raw bytes.
				List<DCCryptoLibWrapper.CryptSignature> cryptSignatures = DCCryptoLibWrapper.GetRootCertificateSignatures(filepath);

				X509Certificate2Collection localRootCertCollection = GetLocalRootStoreCertCollection();

				// GetLocalRootStoreCertCollection also returns an empty collection after an
				// exception, so a failure to read the stores rejects the file.
				if (localRootCertCollection == null || localRootCertCollection.Count == 0)
				{
					_logger.WriteToLog("Root certificates not available", LogLevel.Debug);
					return false;
				}

				int signatureNumber = 1;
				foreach (DCCryptoLibWrapper.CryptSignature cryptSignature in cryptSignatures)
				{
					_logger.WriteToLog(string.Format("Signature {0} has {1} certificate(s)", signatureNumber++, cryptSignature.CertificateList.Count), LogLevel.Debug);
					// thumbPrintMatch is reset for each certificate, and the check above stops at
					// the first certificate with no match. A signature therefore ends with true
					// only if every certificate in its list matched a store entry, and an empty
					// list leaves it false.
					for (int c=0; c<cryptSignature.CertificateList.Count; c++)
					{
						// Verify that either the first root certificate matches the system root certificate or that there is no more validation possible due to DCLL issue.
						if(c > 0 && !thumbPrintMatch)
						{
							break;
						}


						thumbPrintMatch = false;
						//Convert DLL return values into string so can compare to X509certificate
						string fileSerialNumber = string.Concat(cryptSignature.CertificateList[c].SerialNumber.Select(y => string.Format("{0:X2}", y)));
						string fileThumbprint = string.Concat(cryptSignature.CertificateList[c].ThumbPrintSha1.Select(y => string.Format("{0:X2}", y)));
						_logger.WriteToLog(string.Format("Validating Cert with Serial Number: {0}, Thumbprint:{1}", fileSerialNumber, fileThumbprint), LogLevel.Diagnostic);
						foreach (X509Certificate2 cert in localRootCertCollection)
						{
							_logger.WriteToLog(string.Format("Validating with Root Cert with Serial Number: {0}, Thumbprint:{1}", cert.SerialNumber.ToString(), cert.Thumbprint.ToString()), LogLevel.Debug);
							if (cert.SerialNumber.ToString().ToUpperInvariant() == fileSerialNumber.ToUpperInvariant()
								&& cert.Thumbprint.ToString().ToUpperInvariant() == fileThumbprint.ToUpperInvariant())
							{
								thumbPrintMatch = true;
								
								break;
							}
						}
					}

					// The first signature whose certificates all matched ends the search;
					// otherwise the next signature is tried.
					if (thumbPrintMatch)
					{
						break;
					}

				}

			}
			catch (Exception ex)
			{
				// After an exception, whatever thumbPrintMatch held at that moment is returned.
				_logger.WriteToLog("Failed to validate certificate with Trusted Root CA's", LogLevel.Diagnostic);
				_logger.WriteToLog(ex);
			}

			return thumbPrintMatch;
		}
		
		/// <summary>
		/// This reads a certificate from the local machine certificate store and creates a X509Certificate2Collection
		/// </summary>
		/// <returns></returns>
		private static X509Certificate2Collection GetLocalRootStoreCertCollection()
		{
			// Certificates from all three LocalMachine stores are merged, so a certificate in the
			// CertificateAuthority store counts as a match just like one in Root.
			X509Certificate2Collection storeCollection = new X509Certificate2Collection();
			X509Store rootStore = new X509Store(StoreName.Root, StoreLocation.LocalMachine);
			X509Store authRootStore = new X509Store(StoreName.AuthRoot, StoreLocation.LocalMachine);
			X509Store intermediateRootStore = new X509Store(StoreName.CertificateAuthority, StoreLocation.LocalMachine);
			try
			{
				rootStore.Open(OpenFlags.ReadOnly);
				authRootStore.Open(OpenFlags.ReadOnly);
				intermediateRootStore.Open(OpenFlags.ReadOnly);

				// If any store reports null, nothing is added and the empty collection is
				// returned, which the caller treats as no roots available.
				if (rootStore.Certificates == null || authRootStore.Certificates == null || intermediateRootStore.Certificates == null)
				{
					_logger.WriteToLog("Root certificates retrieval failed", LogLevel.Diagnostic);
				}
				else
				{
					storeCollection.AddRange(rootStore.Certificates);
					storeCollection.AddRange(authRootStore.Certificates);
					storeCollection.AddRange(intermediateRootStore.Certificates);
				}

			}
			catch (Exception ex)
			{
				_logger.WriteToLog(ex);
			}
			finally
			{
				// Closing in finally releases the stores whether opening or reading succeeded or
				// threw.
				rootStore.Close();
				authRootStore.Close();
				intermediateRootStore.Close();
			}
			return storeCollection;
		}
		

		
		
		/// <summary>
		/// Builds the Certificate chain.
		/// </summary>
		/// <param name="certData"></param>
		/// <returns></returns>
		private static X509Chain GetCertChain(SigningHelper.SigningInfo certData)
		{
			bool chainBuilt = false;
			X509Chain certChain = new X509Chain();
			try
			{
				// Revocation is not checked and expired or not-yet-valid certificates are
				// tolerated, so the result depends only on whether the chain builds to a trusted
				// root.
				certChain.ChainPolicy.RevocationFlag = X509RevocationFlag.EndCertificateOnly;
				certChain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
				certChain.ChainPolicy.VerificationFlags = X509VerificationFlags.IgnoreNotTimeValid;

				chainBuilt = certChain.Build(certData.Certificate);

				if (!chainBuilt)
				{
					_logger.WriteToLog("Invalid chain created from certificate", LogLevel.Debug);
				}
			}
			catch (Exception ex)
			{
				_logger.WriteToLog(ex);
			}
			// The chain is returned even when Build returns false or throws; IsCertChainValid
			// reads its elements and status to decide.
			return certChain;
		}

		/// <summary>
		/// Determines whether the signing certificate chains to a root certificate of the local machine.
		/// </summary>
		/// <param name="certData"></param>
		/// <returns></returns>
		private static bool IsCertChainValid(SigningHelper.SigningInfo certData)
		{
			X509Chain certChain = GetCertChain(certData);
			// An empty ChainElements list, as after a Build that threw, counts as invalid.
			// NotTimeValid is accepted to agree with IgnoreNotTimeValid in GetCertChain, while any
			// other status, such as UntrustedRoot or PartialChain, fails the check.
			bool chainValid = certChain.ChainElements.Count > 0
				&& certChain.ChainStatus.All(status => status.Status == X509ChainStatusFlags.NoError || status.Status == X509ChainStatusFlags.NotTimeValid);
			if (!chainValid)
			{
				_logger.WriteToLog("Signing certificate does not chain to a Trusted Root CA on the system", LogLevel.Diagnostic);
			}
			return chainValid;
		}
	}
}
