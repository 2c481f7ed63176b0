/*
 * Round-trips the third argument through the cipher named by the first argument and the key in the
 * second, printing each result.
 */
using System;
using System.IO;
using System.Text;

namespace PELDEBEX.Library.Encryption
{
	public class Program
	{
		public static void Main(string[] args)
		{
			Encryption encryption;
			string cryptoText;
			Stream cryptoStream;

			encryption = new Encryption(args[0]);
			cryptoText = encryption.Encrypt(args[2], args[1]);
			Console.WriteLine(cryptoText);
			Console.WriteLine(encryption.Decrypt(cryptoText, args[1]));

			// Repeats the round trip with the text as a UTF-8 stream.
			cryptoStream = encryption.Encrypt(new MemoryStream(Encoding.UTF8.GetBytes(args[2])), args[1]);
			Console.WriteLine(new StreamReader(encryption.Decrypt(cryptoStream, args[1])).ReadToEnd());
		}
	}
}
