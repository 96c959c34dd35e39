/*
 * Runs the news server and TestClient as child processes and checks the client's printed output
 * against scripted input. xUnit creates a new ClientTests for each test, so each test gets its own
 * server, started in the constructor and killed in Dispose. Spaces in the input strings become
 * newlines, so each token is one line the client reads; Finish closes stdin and collects all
 * output.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace TestClient.Tests
{
    public class ClientTests : IDisposable
    {
        private Process server;

        public ClientTests()
        {
            server = Start("Server.dll", "");
            // Waiting for the server's first output line means its socket is bound before any
            // client connects.
            Assert.StartsWith("Listening", server.StandardOutput.ReadLine());
        }

        public void Dispose()
        {
            server.Kill();
            server.WaitForExit();
        }

        static Process Start(string dll, string input)
        {
            ProcessStartInfo info = new("dotnet", Path.Combine(AppContext.BaseDirectory, dll))
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            info.Environment["SERVER_IP"] = "127.0.0.1";
            Process process = Process.Start(info);
            // Stdin is flushed but left open, so a client keeps waiting for more input until
            // Finish closes it.
            process.StandardInput.Write(input);
            process.StandardInput.Flush();
            return process;
        }

        static Process StartSignedIn(string input)
        {
            Process client = Start("TestClient.dll", input.Replace(' ', '\n') + "\n");
            string line;
            // ReadLine returns null once the client's output ends, so the NotNull assertion stops
            // the loop if the exact line "Login True" never appears.
            while ((line = client.StandardOutput.ReadLine()) != "Login True")
            {
                Assert.NotNull(line);
            }
            return client;
        }

        static string Finish(Process client, string input)
        {
            client.StandardInput.Write(input.Replace(' ', '\n') + "\n");
            client.StandardInput.Close();
            // Reading starts before the wait so a full output pipe cannot block the client; the
            // wait allows 20 seconds.
            var output = client.StandardOutput.ReadToEndAsync();
            Assert.True(client.WaitForExit(20000));
            return output.Result;
        }

        static string Run(string input)
        {
            return Finish(Start("TestClient.dll", ""), input);
        }

        [Fact]
        public void SignUpConnectsRegistersAndSignsIn()
        {
            string output = Run("1 ann pw Ann Lee 3");
            Assert.Contains("Server connect", output);
            Assert.Contains("Register true\nLogin True", output);
            Assert.Contains("[Ann]>", output);
        }

        [Fact]
        public void ConnectAsksAgainUntilTheServerAnswers()
        {
            // Kills the constructor's server so the client starts with nothing to reach; the
            // server started below is killed by Dispose after the test.
            Dispose();
            Process client = Start("TestClient.dll", "");
            Assert.Equal("Server is not connect", client.StandardOutput.ReadLine());
            server = Start("Server.dll", "");
            Assert.Contains("Server connect", Finish(client, "1 ann pw Ann Lee 3"));
        }

        [Fact]
        public void MenusAskAgainOnOtherInputAndEndWithIt()
        {
            Process client = Start("TestClient.dll", "");
            // "7" and "x" are not menu choices, so each gets "Login False" and the menu again; "y"
            // follows the sign-up, then stdin closes.
            string output = Finish(client, "7 x 1 ann pw Ann Lee y");
            Assert.Equal(0, client.ExitCode);
            Assert.Contains("[None name]>Login False\n\nCommand:\nSing up: 1\nSing in: 2\n\n[None name]>Login False", output);
            Assert.Contains("Register true\nLogin True", output);
        }

        [Fact]
        public void SignUpWithTakenLoginIsRefused()
        {
            Process first = StartSignedIn("1 ann pw Ann Lee");
            string output = Run("1 ann other Bob Ray 1 bob pw Bob Ray 3");
            Assert.Contains("Register false\nLogin False", output);
            Finish(first, "3");
        }

        [Fact]
        public void SignInWithWrongPasswordAsksAgain()
        {
            Process first = StartSignedIn("1 ann pw Ann Lee");
            string output = Run("2 ann bad 2 ann pw 3");
            Assert.Contains("Login False", output);
            // Searching only after the first "Login False" proves the successful sign-in came
            // after the refused one.
            Assert.Contains("Login True", output.Substring(output.IndexOf("Login False")));
            first.Kill();
            first.WaitForExit();
        }

        [Fact]
        public void DeletedAccountFreesItsLogin()
        {
            // Each run ends with 3, which deletes the account, so the login is free again for the
            // second run on the same server.
            Assert.Contains("Account Delete True", Run("1 ann pw Ann Lee 3"));
            Assert.Contains("Register true", Run("1 ann pw Ann Lee 3"));
        }

        [Fact]
        public void CreatedNewsAreListedInOrder()
        {
            string output = Run("1 ann pw Ann Lee 5 5 4 3");
            Assert.Contains("News 1 from Ann Lee\nNews 2 from Ann Lee\n", output);
        }

        [Fact]
        public void FirstAccountIsAdminAndLaterOnesUsers()
        {
            // The second account gets User even though the first was deleted before it was
            // created.
            Assert.Contains("]>Admin\n", Run("1 ann pw Ann Lee 6 3"));
            Assert.Contains("]>User\n", Run("1 bob pw Bob Ray 6 3"));
        }
    }
}
