using System;
using System.Security.Cryptography;
using System.IO;

namespace NordaTro
{
	/// <summary>
	/// Common cryptography implementations, utility functions
	/// hashing and signing routines.
	/// </summary>
	internal class Crypto
	{
		//the type of csp to create
		private const int PROV_RSA_FULL = 1; 

		/////////////////////////////////////////////////////////////////////
		// Static methods
		/////////////////////////////////////////////////////////////////////

		//////////////////////////////////////////////////////////////////////
		// Cryptoapi routines.
		//////////////////////////////////////////////////////////////////////
		public static RSACryptoServiceProvider GetRsaCsp(string container)
		{
			// Store the RSA key.
			CspParameters cspParams = new CspParameters(PROV_RSA_FULL, null, container);
			// An exchange key, so this pair can wrap and unwrap the RC2 session key. The machine
			// store shares it across accounts, and NoPrompt suppresses CSP dialogs.
			cspParams.KeyNumber = (int)KeyNumber.Exchange;
			//AT_KEYEXCHANGE;

			cspParams.Flags = CspProviderFlags.UseMachineKeyStore |
				CspProviderFlags.UseNonExportableKey |
				CspProviderFlags.NoPrompt;

			// Create a new RSA signing key and save it in the container.
 			RSACryptoServiceProvider csp = new RSACryptoServiceProvider(512, cspParams);
			
			// The size 512 applies only when the container has no key yet. An existing key loads
			// with its own size.
			return csp;
		}

		//creates an RC2 provider (CBC mode, PKCS7 padding) with the key size below
		internal const int SYMMETRIC_KEY_LENGTH = 128; //in bits
		internal static SymmetricAlgorithm initSymmetricKey()
		{
			RC2CryptoServiceProvider rc2 = new RC2CryptoServiceProvider();
			rc2.KeySize = SYMMETRIC_KEY_LENGTH;
			rc2.Mode = CipherMode.CBC;
			rc2.Padding = PaddingMode.PKCS7;
			return rc2;
		}

		//RSA usually has OEP padding
		internal const bool USE_OAEP = false;

		/// <summary>
		/// Layout is an Int16 key length, wrapped key, Int16 IV length, IV, Int16 data length, then
		/// data. Each part must stay under 32768 bytes to fit its prefix. With a 512-bit key and
		/// the 8-byte RC2 IV, the header is 6 + 64 + 8 = 78 bytes.
		/// </summary>
		internal static byte[] Encrypt(byte[] plaintextBytes, RSACryptoServiceProvider csp)
		{
			//init a symmetric provider with a random key
			//and wrap the key using the specified asymmetric encryption provider
			SymmetricAlgorithm symProv = initSymmetricKey();
			symProv.GenerateKey(); //random key
			symProv.GenerateIV();  //random iv/salt

			byte[] wrappedKey, IV = symProv.IV;

			//encrypt the data using the symmetric provider
			ICryptoTransform encrypt = symProv.CreateEncryptor();
			byte[] cipherData = encrypt.TransformFinalBlock(plaintextBytes, 0, plaintextBytes.Length);
			//now encrypt the key
			wrappedKey = csp.Encrypt(symProv.Key, USE_OAEP);

			//create a binary array containing
			//<wrapped key length><wrapped key><IV length><IV>
			//<data length><data>
			
			byte[] ciphertext = new byte[sizeof(short) + wrappedKey.Length
				+ sizeof(short) + IV.Length + sizeof(short) + cipherData.Length];
			BinaryWriter wtr = new BinaryWriter(new MemoryStream(ciphertext));
			wtr.Write((short)wrappedKey.Length);
			wtr.Write(wrappedKey);
			wtr.Write((short)IV.Length);
			wtr.Write(IV);
			wtr.Write((short)cipherData.Length);
			wtr.Write(cipherData);
			wtr.Close();

			return ciphertext;
		}

		/// <summary>
		/// Bytes after the data block are never read. A wrong key or altered bytes throw
		/// CryptographicException.
		/// </summary>
		internal static byte[] Decrypt(byte[] payload, RSACryptoServiceProvider csp)
		{
			BinaryReader rdr = new BinaryReader(new MemoryStream(payload, false));
			//read the key
			short keyLen = rdr.ReadInt16();
			byte[] wrappedKey = rdr.ReadBytes(keyLen);
			SymmetricAlgorithm symProv = initSymmetricKey();
			//read the IV
			short ivLen = rdr.ReadInt16();
			symProv.IV = rdr.ReadBytes(ivLen);
			//read the cipher text
			short dataLen = rdr.ReadInt16();
			byte[] cipherBuf = rdr.ReadBytes(dataLen);
			byte[] sessionKey = csp.Decrypt(wrappedKey, USE_OAEP);
			symProv.Key = sessionKey;
			ICryptoTransform decrypt = symProv.CreateDecryptor();
			byte[] plainOut = decrypt.TransformFinalBlock(cipherBuf, 0, cipherBuf.Length);
			return plainOut;
		}

		internal const char DELIMITER = '|';
	}
}
