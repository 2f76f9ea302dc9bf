// Stand-in for the mbed RPC client library (namespace org.mbed.RPC): a small replacement with only the
// members the test form calls. Each call is an HTTP GET of {url}/rpc/{object}/{method} {args} on the
// board's RPC web interface, which answers in plain text.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;

namespace org.mbed.RPC
{
    /// <summary>
    /// The names of the board's pins.
    /// </summary>
    public static class mbedRPC
    {
        public const string LED1 = "LED1";
        public const string LED2 = "LED2";
        public const string LED3 = "LED3";
        public const string LED4 = "LED4";
        public const string p18 = "p18";
        public const string p19 = "p19";
    }

    /// <summary>
    /// The RPC interface to the mbed web server at a url.
    /// </summary>
    public class HTTPRPC
    {
        private readonly string url;
        private bool isAlive = true;

        public HTTPRPC(string url)
        {
            this.url = url;
            MBED = new mbed(this);
        }

        public mbed MBED { get; private set; }

        public string StatusMessage { get; private set; }

        /// <summary>
        /// While the last check succeeded, reading asks the board again; after a failed check it stays false
        /// until it is set to true, which makes the next read check again.
        /// </summary>
        public bool IsAlive
        {
            get
            {
                if (isAlive)
                {
                    try
                    {
                        get("", 500);
                        StatusMessage = "mbed at " + url + " is alive";
                    }
                    catch (WebException e)
                    {
                        isAlive = false;
                        StatusMessage = "mbed at " + url + " is not reachable: " + e.Message;
                    }
                }
                return isAlive;
            }
            set { isAlive = value; }
        }

        internal string RPC(string name, string method, params object[] args)
        {
            string call = String.Join(" ", new[] { method }.Concat(args.Select(a => Convert.ToString(a, CultureInfo.InvariantCulture))));
            return get(name + "/" + Uri.EscapeDataString(call), 100000);
        }

        private string get(string path, int timeout)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url + "/rpc/" + path);
            request.Timeout = timeout;
            using (WebResponse response = request.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
            {
                return reader.ReadToEnd().Trim();
            }
        }
    }

    /// <summary>
    /// The mbed board behind an HTTPRPC; it remembers the objects made on the board through it.
    /// </summary>
    public class mbed
    {
        internal readonly HTTPRPC rpc;
        private readonly List<string> objects = new List<string>();

        internal mbed(HTTPRPC rpc)
        {
            this.rpc = rpc;
        }

        internal string create(string className, string pin)
        {
            string name = rpc.RPC(className, "new", pin);
            objects.Add(name);
            return name;
        }

        /// <summary>
        /// Deletes on the board each object made through this mbed.
        /// </summary>
        public void delete()
        {
            foreach (string name in objects) rpc.RPC(name, "delete");
            objects.Clear();
        }
    }

    /// <summary>
    /// An interface object made on the board when it is constructed, under the name the board gives it.
    /// </summary>
    public abstract class RPCObject
    {
        private readonly mbed mbed;
        private readonly string name;

        protected RPCObject(mbed mbed, string pin)
        {
            this.mbed = mbed;
            name = mbed.create(GetType().Name, pin);
        }

        protected string call(string method, params object[] args)
        {
            return mbed.rpc.RPC(name, method, args);
        }

        protected float readFloat()
        {
            return float.Parse(call("read"), CultureInfo.InvariantCulture);
        }
    }

    public class DigitalOut : RPCObject
    {
        public DigitalOut(mbed mbed, string pin) : base(mbed, pin) { }

        public void write(int value) { call("write", value); }
    }

    public class AnalogOut : RPCObject
    {
        public AnalogOut(mbed mbed, string pin) : base(mbed, pin) { }

        public void write(float value) { call("write", value); }

        public float read() { return readFloat(); }
    }

    /// <summary>
    /// read() gives the 0.0 to 1.0 fraction of full scale.
    /// </summary>
    public class AnalogIn : RPCObject
    {
        public AnalogIn(mbed mbed, string pin) : base(mbed, pin) { }

        public float read() { return readFloat(); }
    }

    public class PwmOut : RPCObject
    {
        public PwmOut(mbed mbed, string pin) : base(mbed, pin) { }

        /// <summary>
        /// Sets the duty cycle.
        /// </summary>
        public void write(double value) { call("write", value); }
    }
}
