/*
 * Tests run the built program as a child process with dotnet and check the JSON it prints. Each
 * run gets this test's key store folder through KEYCREDENTIAL_STORE, so keys made by one run can
 * be opened by later runs in the same test. Tests chain commands, such as register then get or
 * auth, and compare the public key, hash and signature across the outputs. One test instead calls
 * PassportHelper inside the test process against the same folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using CytaFen;
using Xunit;

namespace CytaFen.Tests
{
    /// <summary>Runs the built program as a user does, each test with a fresh key store folder.</summary>
    public class ProgramTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own empty folder named
        /// by a fresh Guid.
        /// </summary>
        private readonly string store = Path.Combine(Path.GetTempPath(), "keystore-" + Guid.NewGuid().ToString("N"));

        public ProgramTests()
        {
            Directory.CreateDirectory(store);
        }

        public void Dispose()
        {
            // The no-key-store tests delete the folder themselves, so it may already be gone here.
            if (Directory.Exists(store))
                Directory.Delete(store, true);
        }

        private string Run(params string[] args)
        {
            var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardInput = true };
            start.ArgumentList.Add(typeof(PassportHelper).Assembly.Location);
            foreach (string arg in args)
                start.ArgumentList.Add(arg);
            // Without this the child would fall back to .keycredentials in the user's home folder.
            start.Environment["KEYCREDENTIAL_STORE"] = store;
            using Process process = Process.Start(start);
            // Reading all output before waiting keeps the child from blocking on a full output
            // pipe.
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            // The program exits with 0 even when it reports an error code in its JSON.
            Assert.Equal(0, process.ExitCode);
            return output;
        }

        private JsonObject RunJson(params string[] args)
        {
            return JsonNode.Parse(Run(args)).AsObject();
        }

        private static void AssertStatus(JsonObject result, int errorCode, string errorMessage)
        {
            Assert.Equal(errorCode, (int)result["errorCode"]);
            Assert.Equal(errorMessage, (string)result["errorMessage"]);
        }

        [Fact]
        public void RegisterPrintsPublicKeyAndReplacesAnEarlierOne()
        {
            JsonObject first = RunJson("-register", "alice");
            AssertStatus(first, 0, "Successfully made key");
            // Throws unless publicKey is Base64 of a DER SubjectPublicKeyInfo.
            RSA.Create().ImportSubjectPublicKeyInfo(Convert.FromBase64String((string)first["publicKey"]), out _);

            JsonObject second = RunJson("-register", "alice");
            // Each register writes a new RSA key over the stored file, so the second key differs
            // and get returns it.
            Assert.NotEqual((string)first["publicKey"], (string)second["publicKey"]);
            Assert.Equal((string)second["publicKey"], (string)RunJson("-get", "alice")["publicKey"]);
        }

        [Fact]
        public void GetPrintsRegisteredKeyAndItsHash()
        {
            string publicKey = (string)RunJson("-register", "alice")["publicKey"];

            JsonObject result = RunJson("-get", "alice");
            AssertStatus(result, 0, "open user credentials successfully!");
            Assert.Equal(publicKey, (string)result["publicKey"]);
            string hashID = (string)result["hashID"];
            // hashID is the uppercase hex of SHA-256 over the DER public key bytes, so it is 64
            // characters.
            Assert.Equal(Convert.ToHexString(SHA256.HashData(Convert.FromBase64String(publicKey))), hashID);
            Assert.Equal(hashID, (string)RunJson("-auth", "alice", "challenge")["hashID"]);
        }

        [Fact]
        public void AuthSignsChallengeVerifiableWithPublicKey()
        {
            string publicKey = (string)RunJson("-register", "alice")["publicKey"];
            // Non-ASCII text checks that the signed bytes are the challenge's UTF-8 encoding.
            string challenge = "défi ✓ 挑战";

            JsonObject result = RunJson("-auth", "alice", challenge);
            AssertStatus(result, 0, "Sign the challenge using the user's KeyCredential Successfully!");
            RSA rsa = RSA.Create();
            rsa.ImportSubjectPublicKeyInfo(Convert.FromBase64String(publicKey), out _);
            Assert.True(rsa.VerifyData(Encoding.UTF8.GetBytes(challenge), Convert.FromBase64String((string)result["signatureValue"]),
                HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1));
        }

        [Fact]
        public void RemovePassportAccountDeletesTheKey()
        {
            RunJson("-register", "alice");
            RunJson("-register", "bob");

            // Lets the in-process call resolve the same folder that the child processes used.
            Environment.SetEnvironmentVariable("KEYCREDENTIAL_STORE", store);
            PassportHelper.RemovePassportAccountAsync("alice");

            // Only alice's file is gone; bob's key still opens.
            AssertStatus(RunJson("-get", "alice"), 2, "open user credentials failed!");
            AssertStatus(RunJson("-get", "bob"), 0, "open user credentials successfully!");
        }

        [Theory]
        [InlineData("-register", "alice")]
        [InlineData("-get", "alice")]
        [InlineData("-auth", "alice", "challenge")]
        public void EveryCommandRefusesWithoutKeyStore(params string[] args)
        {
            // With the folder gone, IsSupportedAsync answers false.
            Directory.Delete(store);
            // An exact string pins the compact form: key order, no spaces, and the newline escaped
            // as \n.
            Assert.Equal("{\"errorCode\":1,\"errorMessage\":\"Microsoft Passport is not setup!\\nPlease go to Windows Settings and set up a PIN to use it.\"}", Run(args));
        }

        [Fact]
        public void UnknownUserIsNotFound()
        {
            AssertStatus(RunJson("-get", "nobody"), 2, "open user credentials failed!");
            AssertStatus(RunJson("-auth", "nobody", "challenge"), 2, "the _account is not found at this stage.");
        }

        [Fact]
        public void FlagScan()
        {
            // Each of these commands lacks an argument and prints nothing.
            Assert.Equal("", Run("-register"));
            Assert.Equal("", Run("-auth", "alice"));
            Assert.Equal("", Run("-get"));

            // An unknown flag is skipped and flags match regardless of case.
            AssertStatus(RunJson("-x", "-REGISTER", "carol"), 0, "Successfully made key");
            AssertStatus(RunJson("-get", "carol"), 0, "open user credentials successfully!");
        }
    }
}
