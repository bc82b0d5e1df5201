/*
 * Turns each command into one JSON object printed to the console. It checks that key credentials
 * are supported, runs the matching PassportHelper call only if they are, then prints and exits.
 * The helpers' bool results go unused, and the outcome travels in the errorCode and errorMessage
 * fields.
 */
using CytaFen.Properties;
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Windows.Security.Credentials;
using Windows.Security.Cryptography;
using System.Security;
using Windows.Data.Json;
namespace CytaFen
{
    class Account
    {
        public static async void Register(string userName)
        {
            JsonObject jo = new JsonObject();

            if ((await PassportHelper.MicrosoftPassportAvailableCheckAsync(jo)))
            {
                await PassportHelper.CreatePassportKeyAsync(userName, jo);
            }
            Account.HandleOutput(jo);
        }
        public static async void Auth(string username , string challenge)
        {


            JsonObject jo = new JsonObject();
            if ((await PassportHelper.MicrosoftPassportAvailableCheckAsync(jo)))
            {
                await PassportHelper.SignInWithHelloAsync(username, challenge,jo);
            }
            Account.HandleOutput(jo);

        }
        public static async void GetKey(string userName )
        {

            
            JsonObject jo = new JsonObject();
            if ((await PassportHelper.MicrosoftPassportAvailableCheckAsync(jo)))
            {
                await PassportHelper.GetPassportAuthenticationMessageAsync(userName, jo);
            }

            Account.HandleOutput(jo);

        }

        /// <summary>
        /// Environment.Exit(0) ends the process, which also releases Main from Console.ReadKey. The
        /// exit code is 0 whether or not the operation succeeded.
        /// </summary>
        public static void HandleOutput(JsonObject message)
        {
             Console.Write(message.ToString());
             Environment.Exit(0);
        }
    }
}
