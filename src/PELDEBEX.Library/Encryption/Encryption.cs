/*
 * Wraps a .NET symmetric algorithm (DES by default) to encrypt and decrypt strings and streams
 * with a text key. The constructors choose the provider and remember which enum value it matches.
 * Every public method turns the key into legal key bytes with GetLegalKey, sets Key and then the
 * fixed IV on the shared provider, and only then creates a transform, because the transform is
 * built from the values in place at that moment. String methods use UTF-8 text and Base64
 * ciphertext; stream methods return a MemoryStream rewound to position 0.
 */
using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;

namespace PELDEBEX.Library.Encryption
{
	public partial class Encryption
	{
		/// <summary>
		/// Chunk size, in bytes, for the stream copy loops.
		/// </summary>
		private const int largeBufferSize = 2048;

		public enum ServiceProviderEnum	
		{
			Rijndael = 0,
			RC2,
			DES,
			TripleDES
		}

		private ServiceProviderEnum _serviceProvider;

		/// <summary>
		/// Held as object and cast to SymmetricAlgorithm at each use.
		/// </summary>
		private object symProvider;

		public Encryption() : this(ServiceProviderEnum.DES)
		{

		}

		/// <summary>
		/// The enum name goes through the string constructor, which lowercases it, so all provider
		/// choices meet in one switch.
		/// </summary>
		public Encryption(ServiceProviderEnum serviceProvider) : this(serviceProvider.ToString())
		{

		}

		public Encryption(string serviceProviderName)
		{
			try
			{
				switch (serviceProviderName.ToLower())
				{
					case "rijndael":
						serviceProviderName = "System.Security.Cryptography.RijndaelManaged";
						_serviceProvider = ServiceProviderEnum.Rijndael;
						break;

					case "rc2":
						serviceProviderName = "RC2";
						_serviceProvider = ServiceProviderEnum.RC2;
						break;

					case "des":
						serviceProviderName = "DES";
						_serviceProvider = ServiceProviderEnum.DES;
						break;

					case "tripledes":
						serviceProviderName = "TripleDES";
						_serviceProvider = ServiceProviderEnum.TripleDES;
						break;

					// An unlisted name is passed to SymmetricAlgorithm.Create unchanged, and
					// _serviceProvider keeps its default of Rijndael, which decides the IV length.
					default:
						break;
				}

				symProvider = SymmetricAlgorithm.Create(serviceProviderName);
			}
			catch(Exception)
			{
				throw ;
			}
		}

		/// <summary>
		/// Uses the first LegalKeySizes entry and counts one byte per character, since the key is
		/// ASCII-encoded. With Rijndael (128 to 256 bits, step 64), a 20-character key is 160 bits,
		/// so size = 160 - 32 + 64 = 192 and the key is padded with '*' to 24 characters; a
		/// 40-character key is cut to 32.
		/// </summary>
		public virtual byte[] GetLegalKey(string key)
		{
			if (((SymmetricAlgorithm)symProvider).LegalKeySizes.Length > 0)
			{
				int keySizeBits;
				int min;
				int max;
				int skip;
				int size;
				
				keySizeBits = key.Length * 8;
				min = ((SymmetricAlgorithm)symProvider).LegalKeySizes[0].MinSize;
				max = ((SymmetricAlgorithm)symProvider).LegalKeySizes[0].MaxSize;

				if (keySizeBits > max) 
				{
					key = key.Substring(0, max / 8);
				} 
				else if (keySizeBits < max)
				{
					skip = ((SymmetricAlgorithm)symProvider).LegalKeySizes[0].SkipSize;
					// At or below the minimum the key is padded straight up to min; for DES (64
					// bits only) a 3-character key becomes 8 characters.
					if (keySizeBits > min)
					{
						size = keySizeBits - (keySizeBits % skip) + skip;
					}
					else
					{
						size = min;
					}
					
					if (keySizeBits < size)
					{
						key = key.PadRight(size / 8, '*');
					}
				}
			}

			return Encoding.ASCII.GetBytes(key);

		}

		private void SetLegalIV()
		{
			byte[] iv;

			iv = new byte[] {0x3c, 0x91, 0x07, 0xd4, 0x5a, 0xe2, 0x18, 0x6f, 0xb3, 0x40, 0xc7, 0x29, 0x8e, 0x15, 0xfa, 0x62};
			// Rijndael keeps all 16 bytes to fit its 128-bit block; the other providers use 64-bit
			// blocks and keep only the first 8 bytes.
			if (_serviceProvider != ServiceProviderEnum.Rijndael)
			{
				Array.Resize(ref iv, 8);
			}
			((SymmetricAlgorithm)symProvider).IV = iv;
		}

		public virtual string Encrypt(string plainText, string key)
		{
			byte[] plainBytes;
			byte[] keyBytes;
			byte[] cryptoBytes;
			
			plainBytes = Encoding.UTF8.GetBytes(plainText);
			keyBytes = GetLegalKey(key);
			((SymmetricAlgorithm)symProvider).Key = keyBytes;
			SetLegalIV();
			
			ICryptoTransform transform;
			transform = ((SymmetricAlgorithm)symProvider).CreateEncryptor();
			try
			{
				MemoryStream ms;
				ms = new MemoryStream();
				try
				{
					CryptoStream cs;
					cs = new CryptoStream(ms, transform, CryptoStreamMode.Write);
					try
					{
						cs.Write(plainBytes, 0, plainBytes.Length);
						// Writes the final padded block; without it the last block would be
						// missing from ms.
						cs.FlushFinalBlock();
					}
					finally
					{
						if (cs != null) cs.Dispose();
					}

					cryptoBytes = ms.ToArray();
				}
				finally
				{
					if (ms != null) ms.Dispose();
				}
			}
			finally
			{
				if (transform != null) transform.Dispose();
			}

			return Convert.ToBase64String(cryptoBytes, 0, cryptoBytes.GetLength(0));
		}

		public virtual Stream Encrypt(Stream inStream, string key) 
		{			
			byte[] keyBytes;
			
			MemoryStream outStream;
			ICryptoTransform transform;
			
			keyBytes = GetLegalKey(key);
			((SymmetricAlgorithm)symProvider).Key = keyBytes;
			SetLegalIV();

			outStream = new MemoryStream();


			transform = ((SymmetricAlgorithm)symProvider).CreateEncryptor();
			try
			{
				MemoryStream ms;
				ms = new MemoryStream();
				try
				{
					CryptoStream cs;
					cs = new CryptoStream(ms, transform, CryptoStreamMode.Write);
					try
					{
						byte[] buffer;
						int length;

						buffer = new byte[largeBufferSize];
						// Reads from the current position of inStream until Read returns 0; the
						// last pass writes zero bytes.
						do
						{
							length = inStream.Read(buffer,0,buffer.Length);
							cs.Write(buffer,0,length);
						} while (length != 0);
						
						cs.FlushFinalBlock();
						ms.Position = 0;
						// WriteTo copies the whole buffer of ms no matter where Position is.
						ms.WriteTo(outStream);
					}
					finally
					{
						if (cs != null) cs.Dispose();
					}
				}
				finally
				{
					if (ms != null) ms.Dispose();
				}
				// Rewound so the caller can read the ciphertext from the start.
				outStream.Position = 0;
			}
			finally
			{
				if (transform != null) transform.Dispose();
			}
			return outStream;
		}

		public virtual Stream Decrypt(Stream inStream, string key)
		{
			byte[] keyBytes;
			
			ICryptoTransform transform;
			MemoryStream outStream;
			
			keyBytes = GetLegalKey(key);
			((SymmetricAlgorithm)symProvider).Key = keyBytes;
			SetLegalIV();
			transform = ((SymmetricAlgorithm)symProvider).CreateDecryptor();

			outStream = new MemoryStream();
			try
			{
				CryptoStream cs;
				// In read mode the CryptoStream pulls ciphertext from inStream, and disposing it
				// also closes inStream.
				cs = new CryptoStream(inStream, transform, CryptoStreamMode.Read);
				try
				{
					byte[] buffer;
					int bytesRead;

					buffer = new byte[largeBufferSize];
					do
					{
						bytesRead = cs.Read(buffer,0,buffer.Length);
						outStream.Write(buffer,0,bytesRead);
					} while (bytesRead != 0);


				}
				finally
				{
					if (cs != null) cs.Dispose();
				}
			}
			finally
			{
				if (transform != null) transform.Dispose();
			}

			outStream.Position = 0;
			return outStream;
		}
		public virtual string Decrypt(string cryptoText, string key)
		{
			byte[] keyBytes;
			byte[] buffer;

			ICryptoTransform transform;

			keyBytes = GetLegalKey(key);
			// Throws FormatException if cryptoText is not valid Base64, before the provider is
			// changed.
			buffer = Convert.FromBase64String(cryptoText);
			((SymmetricAlgorithm)symProvider).Key = keyBytes;
			SetLegalIV();

			transform = ((SymmetricAlgorithm)symProvider).CreateDecryptor();
			try
			{
				MemoryStream ms;
				ms = new MemoryStream(buffer, 0, buffer.Length);
				try
				{
					CryptoStream cs;
					cs = new CryptoStream(ms, transform, CryptoStreamMode.Read);
					try
					{
						StreamReader sr;
						// The default UTF-8 reading matches the UTF-8 bytes written by the string
						// Encrypt.
						sr = new StreamReader(cs);
						try
						{
							// The finally blocks still run after this return, disposing the
							// reader, streams and transform in reverse order.
							return sr.ReadToEnd();
						}
						finally
						{
							if (sr != null) sr.Dispose();
						}
					}
					finally
					{
						if (cs != null) cs.Dispose();
					}
				}
				finally
				{
					if (ms != null) ms.Dispose();
				}
			}
			finally
			{
				if (transform != null) transform.Dispose();
			}
		}

	}
}
