// Stand-in for the news server that TestClient talks to, which can't be had here.
// It keeps accounts and news in memory and answers one request per connection on 127.0.0.1:8080.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Server
{
    internal class Program
    {
        private const int port = 8080;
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

        record Account(int Id, string Login, string Password, string Name, string Surname, string Access);

        static readonly List<Account> accounts = new();
        static readonly List<string> news = new();
        static int lastId;

        static void Main(string[] args)
        {
            Socket listener = new(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            listener.Bind(new IPEndPoint(IPAddress.Loopback, port));
            listener.Listen(10);
            Console.WriteLine($"Listening on 127.0.0.1:{port}");

            while (true)
            {
                Socket socket = listener.Accept();

                byte[] request = new byte[256];
                StringBuilder builder = new();
                int countByte;

                do
                {
                    countByte = socket.Receive(request);
                    builder.Append(Encoding.UTF8.GetString(request, 0, countByte));
                } while (socket.Available > 0);

                socket.Send(Encoding.UTF8.GetBytes(Answer(builder.ToString().Split(' '))));
                socket.Shutdown(SocketShutdown.Both);
                socket.Close();
            }
        }

        static string Answer(string[] fields)
        {
            if (!int.TryParse(fields[0], out int command))
            {
                return "False";
            }
            switch ((Command)command)
            {
                case Command.ConnectServer:
                    return "True";
                case Command.SingUp:
                    if (fields.Length != 5 || accounts.Exists(a => a.Login == fields[1]))
                    {
                        return "False";
                    }
                    lastId++;
                    accounts.Add(new(lastId, fields[1], fields[2], fields[3], fields[4], lastId == 1 ? "Admin" : "User"));
                    return "True";
                case Command.SingIn:
                    Account found = fields.Length == 3 ? accounts.Find(a => a.Login == fields[1] && a.Password == fields[2]) : null;
                    return found == null ? "False" : $"{found.Id} {found.Name} {found.Surname}";
            }

            Account account = fields.Length == 2 && int.TryParse(fields[1], out int id) ? accounts.Find(a => a.Id == id) : null;
            if (account == null)
            {
                return "False";
            }
            switch ((Command)command)
            {
                case Command.DeleteAccount:
                    accounts.Remove(account);
                    return "True";
                case Command.CreatedNews:
                    news.Add($"News {news.Count + 1} from {account.Name} {account.Surname}");
                    return news[^1];
                case Command.UpDataNews:
                    return news.Count == 0 ? "No news" : string.Join("\n", news);
                case Command.AccountAccess:
                    return account.Access;
            }
            return "False";
        }
    }
}
