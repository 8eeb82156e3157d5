using System;
using System.Security.Cryptography;
using System.Text;

namespace PELDEBEX.Library.Common
{
    public static class Encryption
    {
        /// <summary>Encrypts a value stored in the client's registry for the current user (Base64 text).</summary>
        public static string EncryptRegistry( string text )
        {
            byte[] data = ProtectedData.Protect( Encoding.UTF8.GetBytes( text ), null, DataProtectionScope.CurrentUser );
            return Convert.ToBase64String( data );
        }
    }
}
