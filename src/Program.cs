/*
 * Runs a console client that opens a short TCP connection for each request to one server. Main
 * first retries ConnectServer until the server answers true. It then repeats the sign-up/sign-in
 * menu until Authentication succeeds and fills the static account field. Finally it serves the
 * account menu, whose requests all send account.Id. Each request sends a numeric Command code
 * followed by space-separated fields as UTF-8, reads the reply into a string and closes the
 * socket.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace TestClient
{
    internal class Program
    {
        /// <summary>
        /// The address comes from the SERVER_IP environment variable when it is set, otherwise from
        /// the fallback literal. IPAddress.Parse throws FormatException at every connect if the
        /// value is not a valid IP address.
        /// </summary>
        private static readonly string ip = Environment.GetEnvironmentVariable("SERVER_IP") ?? "192.168.43.87";
        private const int port = 8080;
        /// <summary>
        /// Each member's ordinal is the code sent on the wire through the :d format, from
        /// ConnectServer as 0 to AccountAccess as 6. Reordering or inserting members changes what
        /// the server receives and what the account menu numbers select.
        /// </summary>
        enum Command
        {
            ConnectServer,
            SingIn,
            SingUp,
            DeleteAccount,
            UpDataNews,
            CreatedNews,
            AccountAccess,
        };

        /// <summary>
        /// Only Authentication sets this field, and only on a successful login. The account menu
        /// and the Delete, UpDataNews, CreatedNews and AccountAccess requests dereference it, so
        /// they must run after login.
        /// </summary>
        static Account account;
        static void Main(string[] args)
        {
            
            // Отпровитель керейса на подключение
            bool connect;
            // Retries at once with no delay. Only a failed connect returns false here; exceptions
            // during send or receive propagate out of Main.
            do
            {
                if (connect = ConnectServer())
                {
                    Console.WriteLine("Server connect");
                }
                else
                {
                    Console.WriteLine("Server is not connect");
                }
            } while (!connect);




            // Авторизация
            bool isAuthentication = true;
            do
            {
                Console.WriteLine("Command:");
                Console.WriteLine("Sing up: 1");
                Console.WriteLine("Sing in: 2");
                Console.WriteLine();
                Console.Write("[None name]>");
                string line = Console.ReadLine();
                // ReadLine returns null when input ends, so the program exits instead of looping
                // forever.
                if (line == null)
                {
                    return;
                }
                // A non-numeric line leaves command at 0, which falls to default and repeats the
                // menu. Menu choice 1 is sign-up even though Command value 1 is SingIn.
                int.TryParse(line, out int command);
                switch (command)
                {
                    case 1: isAuthentication = SingUp(); break;
                    case 2: isAuthentication = SingIn(); break;
                    default: isAuthentication = false; break;
                }
                Console.WriteLine($"Login {isAuthentication}");
                Console.WriteLine();
            } while (!isAuthentication);


            // Reaching this point means Authentication returned true, so account is set.
            isAuthentication = true;
            while (isAuthentication)
            {
                Console.WriteLine("Command");
                Console.WriteLine("Delete: \t3");
                Console.WriteLine("UpDataNews: \t4");
                Console.WriteLine("CreatedNews: \t5");
                Console.WriteLine("AccountAccess: \t6");
                Console.WriteLine();
                Console.Write($"[{account.Name}]>");


                string line = Console.ReadLine();
                if (line == null)
                {
                    return;
                }
                int.TryParse(line, out int command);
                // Menu numbers 3 to 6 equal the enum values, so the cast picks the command. A
                // failed parse gives 0, which, like any other unlisted number, matches no case and
                // redraws the menu.
                switch ((Command)command)
                {
                    // A successful delete sets isAuthentication to false, which ends the loop and
                    // the program. A failed delete keeps the session.
                    case Command.DeleteAccount: isAuthentication = !Delete(); Console.WriteLine($"Account Delete {!isAuthentication}"); break;
                    case Command.UpDataNews: Console.WriteLine(UpDataNews()); break;
                    case Command.CreatedNews: Console.WriteLine(CreatedNews()); break;
                    case Command.AccountAccess: Console.WriteLine(AccountAccess()); break;
                }
            }
        }

        static bool SingIn()
        {
            Console.Write("Input Login: ");
            string login = Console.ReadLine();
            Console.Write("Input Password: ");
            string password = Console.ReadLine();
            return Authentication(login, password);
        }

        static bool SingUp()
        {
            Console.Write("Input Login: ");
            string login = Console.ReadLine();
            Console.Write("Input Password: ");
            string password = Console.ReadLine();
            Console.Write("Input Name: ");
            string name = Console.ReadLine();
            Console.Write("Input Surname: ");
            string surname = Console.ReadLine();

            Socket socket = new(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

            // Fields are joined by single spaces with no escaping. For example, login a, password
            // b, name c and surname d are sent as "2 a b c d".
            byte[] buffer = Encoding.UTF8.GetBytes($"{Command.SingUp:d} {login} {password} {name} {surname}");

            socket.Connect(new IPEndPoint(IPAddress.Parse(ip), port));
            socket.Send(buffer);

            byte[] result = new byte[256];
            StringBuilder builder = new();
            int countByte;

            // The first Receive blocks until data arrives. Further reads of up to 256 bytes happen
            // only while bytes are already waiting.
            do
            {
                countByte = socket.Receive(result);
                builder.Append(Encoding.UTF8.GetString(result, 0, countByte));
            } while (socket.Available > 0);


            socket.Shutdown(SocketShutdown.Both);
            socket.Close();

            // bool.Parse accepts True or False in any case and ignores surrounding whitespace; any
            // other reply throws FormatException.
            if (bool.Parse(builder.ToString()))
            {
                Console.WriteLine("Register true");
                // After registering, a second connection logs in, and that login is what fills
                // account.
                return Authentication(login, password);
            }
            Console.WriteLine("Register false");
            return false;
        }

        static bool Authentication(string login, string password)
        {
            Socket socket = new(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

            byte[] buffer = Encoding.UTF8.GetBytes($"{Command.SingIn:d} {login} {password}");

            socket.Connect(new IPEndPoint(IPAddress.Parse(ip), port));
            socket.Send(buffer);

            byte[] result = new byte[256];
            StringBuilder builder = new();
            int countByte;

            do
            {
                countByte = socket.Receive(result);
                builder.Append(Encoding.UTF8.GetString(result, 0, countByte));
            } while (socket.Available > 0);


            socket.Shutdown(SocketShutdown.Both);
            socket.Close();

            // Only the exact reply False means failure; any other reply is parsed as account data.
            if (builder.ToString() == "False")
            {
                return false;
            }

            // The reply is split on spaces, and its first three tokens become the id, name and
            // surname. For example, "12 Name Surname" gives Account(12, "Name", "Surname").
            // int.Parse throws if the first token is not a number, and fewer than three tokens
            // throws ArgumentOutOfRangeException.
            List<string> accountData = new List<string>();
            foreach (var dataSub in builder.ToString().Split(" "))
            {
                accountData.Add(dataSub);
            }
            int id = int.Parse(accountData[0]);
            string name = accountData[1];
            string surname = accountData[2];
            account = new Account(id, name, surname);

            return true;
        }

        static bool Delete()
        {
            Socket socket = new(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

            byte[] buffer = Encoding.UTF8.GetBytes($"{Command.DeleteAccount:d} {account.Id}");

            socket.Connect(new IPEndPoint(IPAddress.Parse(ip), port));
            socket.Send(buffer);

            byte[] result = new byte[256];
            StringBuilder builder = new();
            int countByte;

            do
            {
                countByte = socket.Receive(result);
                builder.Append(Encoding.UTF8.GetString(result, 0, countByte));
            } while (socket.Available > 0);


            socket.Shutdown(SocketShutdown.Both);
            socket.Close();

            // Any reply other than exactly False counts as a successful delete.
            if (builder.ToString() == "False")
            {
                return false;
            }
            return true;
        }


        static bool ConnectServer()
        {
            Socket socket = new(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

            byte[] buffer = Encoding.UTF8.GetBytes($"{Command.ConnectServer:d}");
            // Only the connect step is guarded: a SocketException closes the socket and returns
            // false, so Main can retry.
            try
            {
                socket.Connect(new IPEndPoint(IPAddress.Parse(ip), port));
            }
            catch (SocketException)
            {
                socket.Close();
                return false;
            }
            socket.Send(buffer);

            byte[] result = new byte[256];
            StringBuilder builder = new();
            int countByte;

            do
            {
                countByte = socket.Receive(result);
                builder.Append(Encoding.UTF8.GetString(result, 0, countByte));
            } while (socket.Available > 0);


            socket.Shutdown(SocketShutdown.Both);
            socket.Close();
            
            // A reply of False keeps Main retrying, just as a failed connect does.
            return bool.Parse(builder.ToString());
        }

        /// <summary>
        /// Sends code 4 with the account id and returns the raw reply, which Main prints unchanged.
        /// </summary>
        static string UpDataNews()
        {
            Socket socket = new(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

            byte[] buffer = Encoding.UTF8.GetBytes($"{ Command.UpDataNews:d} {account.Id}");
            socket.Connect(new IPEndPoint(IPAddress.Parse(ip), port));
            socket.Send(buffer);

            byte[] result = new byte[256];
            StringBuilder builder = new();
            int countByte;

            do
            {
                countByte = socket.Receive(result);
                builder.Append(Encoding.UTF8.GetString(result, 0, countByte));
            } while (socket.Available > 0);


            socket.Shutdown(SocketShutdown.Both);
            socket.Close();

            return builder.ToString();
        }
        /// <summary>
        /// Follows the same exchange as UpDataNews, but with code 5. An empty reply comes back as
        /// an empty string and prints a blank line.
        /// </summary>
        static string CreatedNews()
        {
            Socket socket = new(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

            byte[] buffer = Encoding.UTF8.GetBytes($"{Command.CreatedNews:d} {account.Id}");
            socket.Connect(new IPEndPoint(IPAddress.Parse(ip), port));
            socket.Send(buffer);

            byte[] result = new byte[256];
            StringBuilder builder = new();
            int countByte;

            do
            {
                countByte = socket.Receive(result);
                builder.Append(Encoding.UTF8.GetString(result, 0, countByte));
            } while (socket.Available > 0);


            socket.Shutdown(SocketShutdown.Both);
            socket.Close();

            return builder.ToString();
        }
        /// <summary>
        /// Sends code 6 with the account id and returns whatever text the server sends, without
        /// parsing it.
        /// </summary>
        static string AccountAccess()
        {
            Socket socket = new(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

            byte[] buffer = Encoding.UTF8.GetBytes($"{Command.AccountAccess:d} {account.Id}");
            socket.Connect(new IPEndPoint(IPAddress.Parse(ip), port));
            socket.Send(buffer);

            byte[] result = new byte[256];
            StringBuilder builder = new();
            int countByte;

            do
            {
                countByte = socket.Receive(result);
                builder.Append(Encoding.UTF8.GetString(result, 0, countByte));
            } while (socket.Available > 0);


            socket.Shutdown(SocketShutdown.Both);
            socket.Close();

            return builder.ToString();
        }
    }
}
