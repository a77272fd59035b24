// Stand-in for the mail server (SMTP) the receipts are sent through, which can't be had here.
// It speaks the part of SMTP (RFC 5321) that System.Net.Mail.SmtpClient uses with EnableSsl: EHLO/HELO,
// STARTTLS (RFC 3207: the connection is then wrapped in TLS with the stand-in's certificate, which the machine
// must trust: install-certificate.sh makes it), AUTH LOGIN/PLAIN (any login is taken), MAIL, RCPT, DATA, RSET,
// NOOP, QUIT. Mail is refused before STARTTLS. Each message is kept as it came, as a .eml file in the mail
// folder. Start: dotnet run --project stubs/Smtp -- --port 2525 --folder mail
// (--certificate and --key: PEM files, by default those install-certificate.sh writes).
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;

using var server = SmtpServer.Start(args);
Console.WriteLine($"SMTP on 127.0.0.1:{server.Port}, mail kept in {server.Folder}");
await Task.Delay(Timeout.Infinite);

public sealed class SmtpServer : IDisposable
{
    public const string CertificateFolder = "/usr/local/share/smtp-standin";

    private readonly TcpListener _listener;
    private readonly X509Certificate2 _certificate;

    public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;
    public string Folder { get; }

    private SmtpServer(int port, string folder, X509Certificate2 certificate)
    {
        Folder = Path.GetFullPath(folder);
        Directory.CreateDirectory(Folder);
        _certificate = certificate;
        _listener = new TcpListener(IPAddress.Loopback, port);
        _listener.Start();
        _ = Accept();
    }

    /// <summary>
    /// Options: --port (0 takes a free one), --folder, --certificate, --key.
    /// </summary>
    public static SmtpServer Start(params string[] args)
    {
        string Option(string name, string value) => args.SkipWhile(a => a != name).Skip(1).FirstOrDefault() ?? value;
        var certificate = X509Certificate2.CreateFromPemFile(Option("--certificate", Path.Combine(CertificateFolder, "server.crt")),
            Option("--key", Path.Combine(CertificateFolder, "server.key")));
        return new SmtpServer(int.Parse(Option("--port", "2525")), Option("--folder", "mail"), certificate);
    }

    private async Task Accept()
    {
        while (true)
        {
            TcpClient client;
            try
            {
                client = await _listener.AcceptTcpClientAsync();
            }
            catch (Exception)
            {
                return;
            }

            _ = Task.Run(async () =>
            {
                using (client)
                {
                    try
                    {
                        await Session(client.GetStream());
                    }
                    catch (Exception e) when (e is IOException or System.Security.Authentication.AuthenticationException)
                    {
                    }
                }
            });
        }
    }

    private async Task Session(Stream stream)
    {
        var (reader, writer) = Open(stream);
        var secure = false;
        string from = null;
        var recipients = new List<string>();
        await writer.WriteLineAsync("220 localhost ESMTP stand-in");

        while (await reader.ReadLineAsync() is { } line)
        {
            var command = line.Split(' ', 2)[0].ToUpperInvariant();
            var argument = line.Length > command.Length ? line[(command.Length + 1)..] : string.Empty;
            switch (command)
            {
                // EHLO and HELO leave an open mail transaction as it was, while RFC 5321 has them
                // reset it as RSET does.
                case "EHLO":
                    await writer.WriteLineAsync(secure ? "250-localhost\r\n250-AUTH LOGIN PLAIN\r\n250 8BITMIME" : "250-localhost\r\n250-STARTTLS\r\n250 8BITMIME");
                    break;
                case "HELO":
                    await writer.WriteLineAsync("250 localhost");
                    break;
                case "STARTTLS" when !secure:
                    await writer.WriteLineAsync("220 Ready to start TLS");
                    var ssl = new SslStream(stream);
                    await ssl.AuthenticateAsServerAsync(_certificate);
                    (reader, writer) = Open(ssl);
                    (secure, from) = (true, null);
                    recipients.Clear();
                    break;
                // Any user name and password are taken unread and unchecked, while a real server
                // verifies them (RFC 4954) and answers 535 when they fail.
                case "AUTH" when secure:
                    if (argument.StartsWith("LOGIN", StringComparison.OrdinalIgnoreCase))
                    {
                        // The user name may come with the command (an initial response).
                        if (!argument.Contains(' '))
                        {
                            await writer.WriteLineAsync("334 VXNlcm5hbWU6");
                            await reader.ReadLineAsync();
                        }
                        await writer.WriteLineAsync("334 UGFzc3dvcmQ6");
                        await reader.ReadLineAsync();
                    }
                    else if (!argument.Contains(' '))
                    {
                        await writer.WriteLineAsync("334 ");
                        await reader.ReadLineAsync();
                    }
                    await writer.WriteLineAsync("235 2.7.0 Authentication successful");
                    break;
                case "MAIL" when !secure:
                    await writer.WriteLineAsync("530 5.7.0 Must issue a STARTTLS command first");
                    break;
                case "MAIL":
                    (from, recipients) = (argument[(argument.IndexOf(':') + 1)..], new List<string>());
                    await writer.WriteLineAsync("250 2.1.0 OK");
                    break;
                case "RCPT" when from != null:
                    recipients.Add(argument[(argument.IndexOf(':') + 1)..]);
                    await writer.WriteLineAsync("250 2.1.5 OK");
                    break;
                case "DATA" when recipients.Count > 0:
                    await writer.WriteLineAsync("354 End data with <CR><LF>.<CR><LF>");
                    var message = new StringBuilder();
                    while (await reader.ReadLineAsync() is { } data && data != ".")
                        message.Append(data.StartsWith('.') ? data[1..] : data).Append("\r\n");
                    var file = Path.Combine(Folder, $"{DateTime.UtcNow:yyyyMMddHHmmssfff}-{Guid.NewGuid():N}.eml");
                    // Each message goes to a file with two added X-Envelope lines ahead of it,
                    // where a real server delivers or relays it and adds its own Received trace
                    // header.
                    await File.WriteAllTextAsync(file, $"X-Envelope-From: {from}\r\nX-Envelope-To: {string.Join(", ", recipients)}\r\n{message}");
                    (from, recipients) = (null, new List<string>());
                    await writer.WriteLineAsync("250 2.0.0 OK: queued");
                    break;
                case "RSET":
                    (from, recipients) = (null, new List<string>());
                    await writer.WriteLineAsync("250 2.0.0 OK");
                    break;
                case "NOOP":
                    await writer.WriteLineAsync("250 2.0.0 OK");
                    break;
                case "QUIT":
                    await writer.WriteLineAsync("221 2.0.0 Bye");
                    return;
                case "MAIL" or "RCPT" or "DATA":
                    await writer.WriteLineAsync("503 5.5.1 Bad sequence of commands");
                    break;
                default:
                    await writer.WriteLineAsync("502 5.5.2 Command not recognized");
                    break;
            }
        }
    }

    private static (StreamReader, StreamWriter) Open(Stream stream) =>
        (new StreamReader(stream, Encoding.UTF8, false, 1024, true),
            new StreamWriter(stream, new UTF8Encoding(false), 1024, true) { NewLine = "\r\n", AutoFlush = true });

    public void Dispose() => _listener.Stop();
}
