// Stand-in for Windows Hello (Windows.Security.Credentials), which only Windows has: the members this
// program calls. Each account has an RSA 2048 key kept as one file in the key store folder, the folder
// that KEYCREDENTIAL_STORE names, else .keycredentials in the user's home folder; while that folder
// exists, Windows Hello counts as set up. No person is asked, so it never answers UserCanceled, and it
// works synchronously, returning finished tasks.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace Windows.Security.Credentials
{
    public enum KeyCredentialStatus
    {
        Success = 0,
        UnknownError = 1,
        NotFound = 2,
        UserCanceled = 3,
    }

    public enum KeyCredentialCreationOption
    {
        ReplaceExisting = 0,
    }

    public sealed class KeyCredential
    {
        private readonly RSA key;

        internal KeyCredential(RSA key)
        {
            this.key = key;
        }

        /// <summary>The DER X.509 SubjectPublicKeyInfo, the form Windows gives by default.</summary>
        public byte[] RetrievePublicKey()
        {
            return key.ExportSubjectPublicKeyInfo();
        }

        /// <summary>RSASSA-PKCS1-v1_5 over SHA-256.</summary>
        public Task<KeyCredentialOperationResult> RequestSignAsync(byte[] data)
        {
            byte[] signature = key.SignData(data, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            return Task.FromResult(new KeyCredentialOperationResult(KeyCredentialStatus.Success, signature));
        }
    }

    public sealed class KeyCredentialRetrievalResult
    {
        internal KeyCredentialRetrievalResult(KeyCredentialStatus status, KeyCredential credential)
        {
            Status = status;
            Credential = credential;
        }

        public KeyCredentialStatus Status { get; }

        public KeyCredential Credential { get; }
    }

    public sealed class KeyCredentialOperationResult
    {
        internal KeyCredentialOperationResult(KeyCredentialStatus status, byte[] result)
        {
            Status = status;
            Result = result;
        }

        public KeyCredentialStatus Status { get; }

        public byte[] Result { get; }
    }

    public static class KeyCredentialManager
    {
        private static string StoreFolder
        {
            get
            {
                string folder = Environment.GetEnvironmentVariable("KEYCREDENTIAL_STORE");
                return string.IsNullOrEmpty(folder)
                    ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".keycredentials")
                    : folder;
            }
        }

        /// <summary>The hex of the name's UTF-8 bytes, so that any user name makes a safe file name.</summary>
        private static string KeyFile(string name)
        {
            return Path.Combine(StoreFolder, Convert.ToHexString(Encoding.UTF8.GetBytes(name)) + ".key");
        }

        public static Task<bool> IsSupportedAsync()
        {
            return Task.FromResult(Directory.Exists(StoreFolder));
        }

        /// <summary>Makes a new key, replacing any key stored for the name.</summary>
        public static Task<KeyCredentialRetrievalResult> RequestCreateAsync(string name, KeyCredentialCreationOption option)
        {
            RSA key = RSA.Create(2048);
            File.WriteAllBytes(KeyFile(name), key.ExportRSAPrivateKey());
            return Task.FromResult(new KeyCredentialRetrievalResult(KeyCredentialStatus.Success, new KeyCredential(key)));
        }

        public static Task<KeyCredentialRetrievalResult> OpenAsync(string name)
        {
            string file = KeyFile(name);
            if (!File.Exists(file))
            {
                return Task.FromResult(new KeyCredentialRetrievalResult(KeyCredentialStatus.NotFound, null));
            }
            RSA key = RSA.Create();
            key.ImportRSAPrivateKey(File.ReadAllBytes(file), out _);
            return Task.FromResult(new KeyCredentialRetrievalResult(KeyCredentialStatus.Success, new KeyCredential(key)));
        }

        public static Task DeleteAsync(string name)
        {
            File.Delete(KeyFile(name));
            return Task.CompletedTask;
        }
    }
}
