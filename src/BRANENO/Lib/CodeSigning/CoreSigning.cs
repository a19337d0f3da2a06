/*
 * Makes RSA key pairs as XML strings, keeps them in text files, and signs and checks UTF-8 text
 * with a base64 SHA-1 PKCS#1 signature. The signing, checking and key-making methods log failures
 * to the console and return empty strings or false. The file methods CreateNewKey and LoadKey let
 * file errors through.
 */
using System;
using System.Security.Cryptography;
using System.IO;
using System.Text;

namespace BRANENO.Lib.CodeSigning {
    using File = System.IO.File;
    public class CoreSigning {
        /// <summary>
        /// Makes a fresh pair and writes it to filename_PublicKey.txt and filename_PrivateKey.txt,
        /// replacing any files of those names.
        /// </summary>
        public static void CreateNewKey(string filename, out string publicKey, out string privateKey) {
            CreateKeys(out publicKey, out privateKey);
            string publicKeyFile = filename + "_PublicKey.txt";
            string privateKeyFile = filename + "_PrivateKey.txt";
            File.WriteAllText(publicKeyFile, publicKey);
            File.WriteAllText(privateKeyFile, privateKey);
        }

        /// <summary>
        /// Succeeds only when both files exist and both are non-empty. Otherwise both outputs are
        /// empty strings and it returns false.
        /// </summary>
        public static bool LoadKey(string filename, out string publicKey, out string privateKey) {
            string publicKeyFile = filename + "_PublicKey.txt";
            string privateKeyFile = filename + "_PrivateKey.txt";
            if (File.Exists(publicKeyFile) && File.Exists(privateKeyFile)) {
                publicKey = File.ReadAllText(publicKeyFile);
                privateKey = File.ReadAllText(privateKeyFile);
                if (publicKey != null && publicKey.Length > 0 && privateKey != null && privateKey.Length > 0) {
                    return true;
                }
            }
            publicKey = "";
            privateKey = "";
            return false;
        }

        /// <summary>
        /// Signs the SHA-1 hash of the message's UTF-8 bytes with the private-key XML. Returns
        /// base64, or an empty string when the key can't be read or signing fails.
        /// </summary>
        public static string CreateDigitalSignature( string message, string privateKey ) {
            try {
                byte[] messageBytes = Encoding.UTF8.GetBytes( message );
                SHA1Managed sha1 = new SHA1Managed();
                byte[] hash = sha1.ComputeHash( messageBytes );

                RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
                rsa.FromXmlString( privateKey );
                RSAPKCS1SignatureFormatter rsaFormatter = new RSAPKCS1SignatureFormatter( rsa );
                rsaFormatter.SetHashAlgorithm("SHA1");
                byte[] signedHashValue = rsaFormatter.CreateSignature( hash );
                return Convert.ToBase64String( signedHashValue );
            }
            catch (Exception e) {
                Console.WriteLine(string.Format("exception CreateDigitalSignature:{0}", e.Message));
                return "";
            }
        }

        /// <summary>
        /// Hashes the message the same way and checks it against the base64 signature. A bad key,
        /// bad base64 or wrong signature all give false.
        /// </summary>
        public static bool VerifyDigitalSignature( string message, string signature, string publicKey ) {
            try {
                byte[] messageBytes = Encoding.UTF8.GetBytes( message );
                SHA1Managed sha1 = new SHA1Managed();
                byte[] hash = sha1.ComputeHash( messageBytes );

                RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
                rsa.FromXmlString( publicKey );
                RSAPKCS1SignatureDeformatter rsaDeformatter = new RSAPKCS1SignatureDeformatter( rsa );
                rsaDeformatter.SetHashAlgorithm("SHA1");
                // base64-encoded Data(signature)
                byte[] signatureData = Convert.FromBase64String( signature );

                return rsaDeformatter.VerifySignature( hash, signatureData );
            }
            catch (Exception e) {
                Console.WriteLine(string.Format("exception VerifyDigitalSignature:{0}", e.Message));
                return false;
            }
        }

        public static void CreateKeys( out string publicKey, out string privateKey ) {
            try {
                RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
                // ToXmlString(false) holds only the public parameters; with true it also holds the
                // private ones, which only CreateDigitalSignature needs.
                publicKey = rsa.ToXmlString( false );
                privateKey = rsa.ToXmlString( true );
            }
            catch (Exception e) {
                Console.WriteLine(string.Format("exception CreateKeys:{0}", e.Message));
                publicKey = "";
                privateKey = "";
            }
        }
    }
}
