/*
 * Replacement for the game's stats server, on this machine: prints each query it gets and answers
 * every one with the pairs it was started with.
 *   dotnet run --project stubs/StatsServer -- PORT a1=0 a2=1 apw=30 aw=90
 */
using System;
using System.Net;
using System.Text;
using System.Threading.Tasks;

public static class StatsServer
{
    public static void Main(string[] args)
    {
        int port = int.Parse(args[0]);
        Start(port, string.Join(" ", args, 1, args.Length - 1));
        Console.WriteLine("Stats server on http://127.0.0.1:" + port + "/");
        Task.Delay(-1).Wait();
    }

    public static HttpListener Start(int port, string answer)
    {
        var listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        listener.Start();
        Task.Run(() => Serve(listener, Encoding.UTF8.GetBytes(answer)));
        return listener;
    }

    static void Serve(HttpListener listener, byte[] answer)
    {
        while (listener.IsListening)
        {
            HttpListenerContext context;
            try { context = listener.GetContext(); }
            catch (HttpListenerException) { return; }
            catch (ObjectDisposedException) { return; }
            Console.WriteLine("Stats query: " + context.Request.Url.PathAndQuery);
            context.Response.ContentType = "text/plain";
            context.Response.OutputStream.Write(answer, 0, answer.Length);
            context.Response.Close();
        }
    }
}
