using System;
using System.Security.Cryptography;
using System.Xml.Linq;

namespace QuabeNix.Foundation
{
	/// <summary>
	/// RSA (PKCS#1, SHA1) signatures of text, as Base64.
	/// </summary>
	public static class RsaEncryption
	{
		public static string GetSignature( string data, RsaPrivateKey key )
		{
			using( var rsa = key.CreateProvider() )
				return rsa.SignData( Types.Utf8Encode( data ), new SHA1CryptoServiceProvider() ).Base64Encode();
		}

		/// <summary>True when <paramref name="signature"/> is a valid signature of <paramref name="data"/>; false for a wrong or undecodable one.</summary>
		public static bool VerifySignature( string data, string signature, RsaPublicKey key )
		{
			byte[] signatureBytes;

			try
			{
				signatureBytes = Convert.FromBase64String( Types.MakeString( signature ) );
			}
			catch( FormatException )
			{
				return false;
			}

			if( signatureBytes.Length == 0 )
				return false;

			try
			{
				using( var rsa = key.CreateProvider() )
					return rsa.VerifyData( Types.Utf8Encode( data ), new SHA1CryptoServiceProvider(), signatureBytes );
			}
			catch( CryptographicException )
			{
				return false;
			}
		}
	}

	/// <summary>An RSA key given as <c>&lt;RSAKeyValue&gt;</c> XML (Modulus and Exponent).</summary>
	public class RsaPublicKey
	{
		public RsaPublicKey( XElement rsaKeyValue )
		{
			KeyXml = rsaKeyValue.ToString( SaveOptions.DisableFormatting );
		}

		protected string KeyXml { get; private set; }

		internal RSACryptoServiceProvider CreateProvider()
		{
			var rsa = new RSACryptoServiceProvider();
			rsa.FromXmlString( KeyXml );
			return rsa;
		}
	}

	/// <summary>An RSA private key given as <c>&lt;RSAKeyValue&gt;</c> XML (with D, P, Q, DP, DQ and InverseQ).</summary>
	public class RsaPrivateKey : RsaPublicKey
	{
		public RsaPrivateKey( XElement rsaKeyValue )
			: base( rsaKeyValue )
		{
		}
	}
}
