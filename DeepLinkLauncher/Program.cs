using System;
using System.IO;
using System.IO.Pipes;
using System.Text;

internal class Program
{
    private static void Main(string[] args)
    {
        if (args.Length == 0)
            return;

        var uri = args[0];
        if (!uri.StartsWith("dalbelio://"))
            return;

        using (var client = new NamedPipeClientStream(".", "DalbelioDeepLinkPipe", PipeDirection.Out))
        {
            try
            {
                // Waits at most 100 ms; only a timeout leads to the launch below, while other
                // errors from connecting or writing fall to the empty catch.
                client.Connect(100);
                using (var writer = new StreamWriter(client))
                {
                    writer.WriteLine(uri);
                    writer.Flush();
                }
            }
            catch (TimeoutException)
            {
                var baseDir = AppContext.BaseDirectory;
                var callarix = Path.Combine(baseDir, "Callarix.exe");
                var rumedius = Path.Combine(baseDir, "RuMedius.exe");
                // Callarix.exe is preferred when both executables sit beside the helper.
                if (File.Exists(callarix))
                    SafeStart(callarix, QuoteArgument(uri));
                else if (File.Exists(rumedius))
                    SafeStart(rumedius, QuoteArgument(uri));
                else
                    throw new Exception("Failed to find Callarix or RuMedius");
            }
            catch (Exception)
            {
            }
        }
    }

    /// <summary>
    /// Backslashes are counted and doubled only before a quote or the closing quote, e.g. a\"b
    /// becomes "a\\\"b".
    /// </summary>
    private static string QuoteArgument(string value)
    {
        var sb = new StringBuilder("\"");
        int backslashes = 0;
        foreach (var c in value)
        {
            if (c == '\\')
            {
                backslashes++;
                continue;
            }
            if (c == '"')
                sb.Append('\\', backslashes * 2 + 1);
            else
                sb.Append('\\', backslashes);
            backslashes = 0;
            sb.Append(c);
        }
        // Doubles trailing backslashes so the closing quote stays unescaped, e.g. x\ becomes
        // "x\\".
        sb.Append('\\', backslashes * 2);
        sb.Append('"');
        return sb.ToString();
    }

    /// <summary>
    /// Starts the executable through the shell and returns without waiting for it to exit.
    /// </summary>
    internal static void SafeStart(string fileName, string arguments)
    {
        var proc = new System.Diagnostics.Process()
        {
            StartInfo = new System.Diagnostics.ProcessStartInfo
            {
                FileName = fileName,
                Arguments = arguments,
                UseShellExecute = true,
                CreateNoWindow = true
            }
        };
        proc.Start();
    }
}
