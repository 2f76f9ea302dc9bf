// Stand-in for the mbed board, a device: a plain server for its RPC web interface on this machine. It makes
// DigitalOut, AnalogOut, AnalogIn and PwmOut objects on named pins, keeps each pin's value and prints each
// call and each pin change. Pin p18 is wired to p19, so an AnalogIn on p19 reads what was written to p18.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Threading;

namespace mbedBoard
{
    public class Board
    {
        private static readonly string[] classes = { "DigitalOut", "AnalogOut", "AnalogIn", "PwmOut" };
        private static readonly Dictionary<string, string> wires = new Dictionary<string, string> { { "p19", "p18" } };

        private readonly HttpListener listener = new HttpListener();
        private readonly Dictionary<string, string> objects = new Dictionary<string, string>();
        private readonly Dictionary<string, double> pins = new Dictionary<string, double>();
        private int count;

        /// <summary>
        /// Each pin change as printed, e.g. "LED2 = 1".
        /// </summary>
        public readonly List<string> Changes = new List<string>();

        public Board(string prefix)
        {
            listener.Prefixes.Add(prefix);
        }

        public static void Main(string[] args)
        {
            string prefix = args.Length > 0 ? args[0] : "http://localhost:8080/";
            Board board = new Board(prefix);
            board.Start();
            Console.WriteLine("mbed board stand-in on " + prefix + ", Enter stops it");
            Console.ReadLine();
            board.Stop();
        }

        public void Start()
        {
            listener.Start();
            new Thread(serve) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Close();
        }

        public double Pin(string pin)
        {
            lock (pins) return pins.TryGetValue(pin, out double value) ? value : 0.0;
        }

        private void serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception) { return; } // the listener was stopped
                string path = Uri.UnescapeDataString(context.Request.Url.AbsolutePath);
                Console.WriteLine(path);
                string[] parts = path.Split(new[] { '/' }, 4);
                string answer = null;
                lock (pins)
                {
                    if (parts.Length == 4 && parts[1] == "rpc") answer = call(parts[2], parts[3].Split(' '));
                    else if (path == "/rpc/") answer = String.Join(" ", objects.Keys);
                }
                context.Response.StatusCode = answer == null ? 404 : 200;
                using (StreamWriter writer = new StreamWriter(context.Response.OutputStream))
                {
                    writer.Write(answer ?? "no such class, object or method: " + path);
                }
            }
        }

        /// <summary>
        /// Calls method words[0] with the other words as arguments on an object or class; null when either is unknown.
        /// </summary>
        private string call(string name, string[] words)
        {
            if (words[0] == "new" && Array.IndexOf(classes, name) >= 0)
            {
                string made = name + ++count;
                objects[made] = words[1];
                return made;
            }
            if (!objects.TryGetValue(name, out string pin)) return null;
            switch (words[0])
            {
                case "write":
                    pins[pin] = double.Parse(words[1], CultureInfo.InvariantCulture);
                    string change = pin + " = " + words[1];
                    Changes.Add(change);
                    Console.WriteLine(change);
                    return "";
                case "read":
                    return Pin(wires.TryGetValue(pin, out string wired) ? wired : pin).ToString(CultureInfo.InvariantCulture);
                case "delete":
                    objects.Remove(name);
                    return "";
                default:
                    return null;
            }
        }
    }
}
