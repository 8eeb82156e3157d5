using System;
using System.Security.Cryptography;
using System.Text;

namespace PELDEBEX.Library.Encryption
{
    public static class RSACrypto
    {
        /// <summary>Makes a new key pair, each as the XML text of an RSA key.</summary>
        public static void getKeyPairs( out string privateKey, out string publicKey )
        {
            using( RSACryptoServiceProvider rsa = new RSACryptoServiceProvider( 1024 ) )
            {
                privateKey = rsa.ToXmlString( true );
                publicKey = rsa.ToXmlString( false );
            }
        }

        /// <summary>Decrypts Base64 text encrypted (PKCS#1 v1.5) with the public half of <paramref name="privateKey"/>.</summary>
        public static string decrypt( string cipher, string privateKey )
        {
            using( RSACryptoServiceProvider rsa = new RSACryptoServiceProvider() )
            {
                rsa.FromXmlString( privateKey );
                return Encoding.UTF8.GetString( rsa.Decrypt( Convert.FromBase64String( cipher ), false ) );
            }
        }
    }
}
