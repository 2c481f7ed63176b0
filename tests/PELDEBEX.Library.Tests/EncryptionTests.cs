/*
 * xUnit checks on Encryption cover the default cipher, fitting keys to legal sizes, text and
 * stream round trips, and failure with a wrong key. Each round trip decrypts with a new instance,
 * so decryption cannot depend on anything left in the encrypting instance.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Xunit;

namespace PELDEBEX.Library.Encryption
{
	public class EncryptionTests
	{
		[Fact]
		public void DefaultIsDesByEnumAndByNameInAnyCase()
		{
			string cryptoText;

			cryptoText = new Encryption().Encrypt("Hello, world", "my key");

			// Ciphertext from the parameterless constructor decrypts under DES, chosen both by
			// enum value and by lowercase name.
			Assert.Equal("Hello, world", new Encryption(Encryption.ServiceProviderEnum.DES).Decrypt(cryptoText, "my key"));
			Assert.Equal("Hello, world", new Encryption("des").Decrypt(cryptoText, "my key"));
		}

		[Theory]
		[InlineData("DES", "", "********")]
		[InlineData("DES", "0123456789", "01234567")]
		[InlineData("Rijndael", "0123456789", "0123456789******")]
		public void GetLegalKeyPadsOrCutsToLegalSize(string cipher, string key, string expected)
		{
			// The expected keys show padding with '*' or truncation to a legal length: DES takes 8
			// bytes, so ten digits lose two, while Rijndael's 16 keeps all ten and adds six.
			Assert.Equal(expected, Encoding.ASCII.GetString(new Encryption(cipher).GetLegalKey(key)));
		}

		[Theory]
		[InlineData("Rijndael")]
		[InlineData("RC2")]
		[InlineData("DES")]
		[InlineData("TripleDES")]
		public void TextRoundTripsOnNewInstance(string cipher)
		{
			string cryptoText;

			cryptoText = new Encryption(cipher).Encrypt("Hello, world", "my key");

			Assert.NotEqual("Hello, world", cryptoText);
			Assert.Equal("Hello, world", new Encryption(cipher).Decrypt(cryptoText, "my key"));
			// Non-ASCII text must also survive the round trip.
			Assert.Equal("Grüße, café", new Encryption(cipher).Decrypt(new Encryption(cipher).Encrypt("Grüße, café", "my key"), "my key"));
		}

		[Fact]
		public void StreamLongerThanBufferRoundTripsOnNewInstance()
		{
			byte[] plainBytes;
			Stream cryptoStream;
			MemoryStream outStream;

			plainBytes = new byte[5000];
			// The fixed seed gives every run the same 5000 bytes.
			new System.Random(1).NextBytes(plainBytes);
			cryptoStream = new Encryption("Rijndael").Encrypt(new MemoryStream(plainBytes), "my key");
			outStream = new MemoryStream();
			new Encryption("Rijndael").Decrypt(cryptoStream, "my key").CopyTo(outStream);

			Assert.Equal(plainBytes, outStream.ToArray());
		}

		[Fact]
		public void DecryptWithAnotherKeyThrows()
		{
			string cryptoText;

			cryptoText = new Encryption().Encrypt("Hello, world", "my key");

			Assert.Throws<CryptographicException>(() => new Encryption().Decrypt(cryptoText, "other key"));
		}
	}
}
