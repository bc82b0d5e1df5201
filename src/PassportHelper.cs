/*
 * Wraps the Windows Hello key credential API for a caller that reports results as JSON: each
 * method adds fields to the JsonObject it is given instead of returning data or throwing. The
 * availability check is meant to run first; the other methods then create a key for an account,
 * read its public key, or sign a challenge with it. Every method except a passing availability
 * check and the delete writes errorCode, the KeyCredentialStatus as a number, and errorMessage.
 * Successful paths also add publicKey, hashID or signatureValue.
 */
using System;
using System.Threading.Tasks;
using Windows.Data.Json;
using Windows.Security.Credentials;
using Windows.Security.Cryptography;


namespace CytaFen
{
    public static class PassportHelper
    {
        /// <summary>
        /// Returns false only when KeyCredentialManager reports that key credentials are
        /// unsupported, and only then fills message. On true the object is left untouched, so the
        /// caller can go on adding errorCode and errorMessage to it without writing either key
        /// twice.
        /// </summary>
        public static async Task<bool> MicrosoftPassportAvailableCheckAsync(JsonObject message)
        {
            // Check if Microsoft Passport is available
           
            

            if(!(await KeyCredentialManager.IsSupportedAsync()))
            {
                // The status enum is reused for the error code even though no key operation ran;
                // UnknownError is the value reported.
                KeyCredentialStatus result = KeyCredentialStatus.UnknownError;
                string errorMessage = "Microsoft Passport is not setup!\nPlease go to Windows Settings and set up a PIN to use it.";
                message.Add("errorCode", JsonValue.CreateNumberValue((double)result));
                message.Add("errorMessage", JsonValue.CreateStringValue(errorMessage));

                return false;
            }
            return true;
        }

        

        /// <summary>
        /// Asks Windows to create a new key credential for accountId, replacing any key already
        /// stored under that ID. The status of that request is what the method returns and reports,
        /// while the switch only chooses the message text.
        /// </summary>
        public static async Task<bool> CreatePassportKeyAsync(string accountId, JsonObject message)
        {
            KeyCredentialStatus result = KeyCredentialStatus.UnknownError;
            string errorMessage = "Creates a Passport key failed!";

            var openKeyResult = await KeyCredentialManager.RequestCreateAsync(accountId, KeyCredentialCreationOption.ReplaceExisting);
            result = openKeyResult.Status;
            // Only three statuses get their own text; any other status, such as
            // UserPrefersPassword, keeps the generic failure message but still reports its own
            // numeric code.
            switch (openKeyResult.Status)
            {
                case KeyCredentialStatus.Success:
                    errorMessage = "Successfully made key";
                    // With no argument the public key comes back in X.509 SubjectPublicKeyInfo
                    // form, and it is Base64-encoded so it fits in a JSON string.
                    string publicKey = CryptographicBuffer.EncodeToBase64String(openKeyResult.Credential.RetrievePublicKey());

                    message.Add("publicKey", JsonValue.CreateStringValue(publicKey));
                    break;

                case KeyCredentialStatus.UserCanceled:
                    errorMessage = "User cancelled sign-in process.";
                    break;

                case KeyCredentialStatus.NotFound:
                    errorMessage = "Microsoft Passport is not setup!\nPlease go to Windows Settings and set up a PIN to use it.";
                    break;
            }

            message.Add("errorCode", JsonValue.CreateNumberValue((double)result));
            message.Add("errorMessage", JsonValue.CreateStringValue(errorMessage));

            return result == KeyCredentialStatus.Success;
        }

        /// <summary>
        /// Removes the key credential stored under username. It is async void, so callers get no
        /// task to wait on.
        /// </summary>
        public static async void RemovePassportAccountAsync(string username)
        {
            await KeyCredentialManager.OpenAsync(username);
            await KeyCredentialManager.DeleteAsync(username);
        }

        /// <summary>
        /// Opens the existing key for username and reports its public key and an identifier derived
        /// from it; nothing is signed here.
        /// </summary>
        public static async Task<bool> GetPassportAuthenticationMessageAsync(string username, JsonObject message)
        {
            // Go get the Passport if one is available
            var openKeyResult = await KeyCredentialManager.OpenAsync(username);
            KeyCredentialStatus result = openKeyResult.Status;
            string errorMessage = "open user credentials failed!";
            if (openKeyResult.Status == KeyCredentialStatus.Success)
            {
                errorMessage = "open user credentials successfully!";
                var userKey = openKeyResult.Credential;
                string publicKey = CryptographicBuffer.EncodeToBase64String(userKey.RetrievePublicKey());
                message.Add("publicKey", JsonValue.CreateStringValue(publicKey));
                var pub = userKey.RetrievePublicKey();
                // hashID is the SHA-256 of the raw public key bytes, written as uppercase hex: 32
                // hash bytes become 64 characters, so the same key always yields the same ID.
                System.Security.Cryptography.SHA256 sha = new System.Security.Cryptography.SHA256Managed();
                byte[] publicKeyBytes;
                CryptographicBuffer.CopyToByteArray(pub, out publicKeyBytes);
                var pubsha = CryptographicBuffer.EncodeToHexString(CryptographicBuffer.CreateFromByteArray(sha.ComputeHash(publicKeyBytes)));
                message.Add("hashID", JsonValue.CreateStringValue(pubsha.ToUpper()));
                
                


            }
            message.Add("errorCode", JsonValue.CreateNumberValue((double)result));
            message.Add("errorMessage", JsonValue.CreateStringValue(errorMessage));

            return result == KeyCredentialStatus.Success;
        }
        /// <summary>
        /// Opens the key for username and asks it to sign challenge. result is overwritten at each
        /// stage, so errorCode reflects the last step that ran: an open that succeeds followed by a
        /// cancelled signing reports UserCanceled with the cancel message.
        /// </summary>
        public static async Task<bool> SignInWithHelloAsync(string username, string challenge,  JsonObject message)
        {
            // Go get the Passport if one is available
            KeyCredentialStatus result = KeyCredentialStatus.UnknownError;
            string errorMessage = "Attempts to sign a message using the Passport key failed!";
            var openKeyResult = await KeyCredentialManager.OpenAsync(username);
            result = openKeyResult.Status;
            if (openKeyResult.Status == KeyCredentialStatus.Success)
            {
                

                var userKey = openKeyResult.Credential;


                // The challenge is signed as its UTF-8 bytes, so a verifier must encode it the
                // same way; for example "abc" signs the three bytes 61 62 63.
                var challengeBuffer = CryptographicBuffer.ConvertStringToBinary(challenge, BinaryStringEncoding.Utf8);
                var signResult = await userKey.RequestSignAsync(challengeBuffer);

                result = signResult.Status;
                // Verify that sign attempt was successful
                if (signResult.Status == KeyCredentialStatus.Success)
                {

                    errorMessage = "Sign the challenge using the user's KeyCredential Successfully!";
                    // Get signature to send to server
                    string signatureValue = CryptographicBuffer.EncodeToBase64String(signResult.Result);
                    message.Add("signatureValue", JsonValue.CreateStringValue(signatureValue));
                    
                    // Same hashID derivation as the key lookup, so the ID returned with a
                    // signature matches the one returned there.
                    var pub = userKey.RetrievePublicKey();
                    System.Security.Cryptography.SHA256 sha = new System.Security.Cryptography.SHA256Managed();
                    byte[] publicKeyBytes;
                    CryptographicBuffer.CopyToByteArray(pub, out publicKeyBytes);
                    var pubsha = CryptographicBuffer.EncodeToHexString(CryptographicBuffer.CreateFromByteArray(sha.ComputeHash(publicKeyBytes)));
                    message.Add("hashID", JsonValue.CreateStringValue(pubsha.ToUpper()));


                }
                else if (signResult.Status == KeyCredentialStatus.UserCanceled)
                {
                    errorMessage = "User cancelled sign-in process.";
                }
            }
            else if (openKeyResult.Status == KeyCredentialStatus.NotFound)
            {
                // Other open failures keep the generic signing-failure text while errorCode
                // carries the actual status.
                errorMessage = "the _account is not found at this stage.";
            }
            // Notify callers of completion result
            message.Add("errorCode", JsonValue.CreateNumberValue((double)result));
            message.Add("errorMessage", JsonValue.CreateStringValue(errorMessage));

            return result == KeyCredentialStatus.Success;
        }


    }
}
