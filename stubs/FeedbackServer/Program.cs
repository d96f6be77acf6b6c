// STAND-IN for the feedback server that MessageVM posts to (http://feedback.example/message),
// which can't be had. It listens on the prefix given on its command line, reads each POST body
// with the program's own Message.LoadFromHTTPBody, prints what it got, and answers 200 when the
// body held a message and 400 when it did not.
using System;
using System.IO;
using System.Net;
using System.Text;
using EFModelCommon;

namespace FeedbackServer
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.WriteLine("usage: FeedbackServer.exe <prefix>, e.g. http://+:80/message/");
                return;
            }

            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(args[0]);
            listener.Start();
            Console.WriteLine("Listening on " + args[0]);

            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                string body;
                using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                {
                    body = reader.ReadToEnd();
                }

                Message message = new Message();
                message.LoadFromHTTPBody(body);
                Console.WriteLine("{0} {1}: product={2} release={3} type={4} email={5}",
                    context.Request.HttpMethod, context.Request.Url, message.Product, message.Release, message.Type, message.Email);
                Console.WriteLine(message.Msg);

                context.Response.StatusCode = string.IsNullOrEmpty(message.Msg) ? 400 : 200;
                context.Response.Close();
            }
        }
    }
}
