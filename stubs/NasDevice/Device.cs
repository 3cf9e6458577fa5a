// Stand-in for the NAS device that the wizard sets up. It keeps the device's state in memory and
// speaks the device's side of the wizard's protocol: every second a UDP announcement
// "model 0x02 name 0x02 group 0x02 version" to port 14675, and installer.cgi over HTTP on port 80
// of its own address. Formatting makes a volume at once; nothing touches a real disk.
//
//   mono NasDevice.exe [--address 127.0.0.2] [--to 127.0.0.1] [--name NAS] [--group WORKGROUP]
//                      [--model TEXT] [--disks BYTES,BYTES] [--volume raid1|linear|single]
//
// --disks gives the sizes of disk 1 and disk 2 in bytes, 0 for an absent disk; --volume starts with
// that volume already made. It prints each request it gets.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace NasDevice
{
    public class Device : IDisposable
    {
        public const int AnnouncePort = 14675;
        const string Version = "1.0.0";

        readonly IPAddress address = IPAddress.Parse("127.0.0.2");
        readonly IPEndPoint to = new IPEndPoint(IPAddress.Loopback, AnnouncePort);
        readonly string model = "GNS-1001";
        readonly long[] disks = { 500107862016, 500107862016 };
        string name = "NAS";
        string group = "WORKGROUP";
        string mode = "None";
        long volumeKB;
        int quota;

        /// <summary>The requests served so far, as "CMD&amp;arg...", in order.</summary>
        public readonly List<string> Requests = new List<string>();

        HttpListener listener;
        UdpClient announcer;
        Timer announceTimer;

        public Device(params string[] args)
        {
            string volume = null;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                string value = args[i + 1];
                switch (args[i])
                {
                    case "--address": address = IPAddress.Parse(value); break;
                    case "--to": to = new IPEndPoint(IPAddress.Parse(value), AnnouncePort); break;
                    case "--name": name = value; break;
                    case "--group": group = value; break;
                    case "--model": model = value; break;
                    case "--disks": disks = Array.ConvertAll(value.Split(','), long.Parse); break;
                    case "--volume": volume = value; break;
                    default: throw new ArgumentException("Unknown setting " + args[i]);
                }
            }
            if (volume != null) Format(volume == "single" ? "SingleFormat" : "format", volume);
        }

        public static void Main(string[] args)
        {
            Device device = new Device(args);
            device.Start();
            Console.WriteLine("NAS stand-in on " + device.address + ", announcing to " + device.to);
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start()
        {
            listener = new HttpListener();
            listener.Prefixes.Add("http://" + address + ":80/");
            listener.Start();
            listener.BeginGetContext(Serve, null);

            announcer = new UdpClient(new IPEndPoint(address, 0));
            announceTimer = new Timer(Announce, null, 0, 1000);
        }

        public void Dispose()
        {
            announceTimer.Dispose();
            announcer.Close();
            listener.Close();
        }

        void Announce(object state)
        {
            byte[] datagram = Encoding.ASCII.GetBytes(model + "\x02" + name + "\x02" + group + "\x02" + Version);
            try
            {
                announcer.Send(datagram, datagram.Length, to);
            }
            catch (ObjectDisposedException) { }
            catch (SocketException) { }
        }

        void Serve(IAsyncResult result)
        {
            HttpListenerContext context;
            try
            {
                context = listener.EndGetContext(result);
                listener.BeginGetContext(Serve, null);
            }
            catch (Exception)
            {
                return; // stopped
            }

            string url = context.Request.RawUrl;
            Console.WriteLine(address + " GET " + url);
            string body = null;
            if (url == "/")
            {
                body = name;
            }
            else if (url.StartsWith("/cgi-bin/installer.cgi?"))
            {
                List<string> words = new List<string>(url.Substring(url.IndexOf('?') + 1).Split('&'));
                words = words.ConvertAll(Uri.UnescapeDataString);
                if (words[words.Count - 1] == "TORNETEC") words.RemoveAt(words.Count - 1);
                lock (Requests)
                {
                    Requests.Add(string.Join("&", words));
                    body = Answer(words[0], words.GetRange(1, words.Count - 1));
                }
            }

            byte[] page = Encoding.ASCII.GetBytes("<HTML><BODY>" + body + "</BODY></HTML>");
            context.Response.StatusCode = body == null ? 404 : 200;
            context.Response.ContentType = "text/html";
            // Like a CGI reply over HTTP/1.0: no length, the closed connection ends the page.
            context.Response.KeepAlive = false;
            context.Response.OutputStream.Write(page, 0, page.Length);
            context.Response.Close();
        }

        /// <summary>
        /// The reply to one installer.cgi command, or null for a command the device does not have.
        /// </summary>
        string Answer(string command, List<string> args)
        {
            switch (command)
            {
                case "Status":
                    // A single-disk volume is not reported here, only by SingleDisk_Volumes.
                    return name + "^" + group + "^" + (mode == "SingleDisk" ? 0 : volumeKB);
                case "RAIDSTATUS":
                    return mode + "^" + volumeKB;
                case "SingleDisk_Volumes":
                    return "sda_0^" + (mode == "SingleDisk" ? volumeKB.ToString() : "--");
                case "Physical_Disks":
                    return Disk(0) + "^" + Disk(1);
                case "getGuestQuota":
                    return quota.ToString();
                case "Quota":
                    quota = int.Parse(args[0]);
                    return "OK";
                case "SetDevice":
                    name = args[0];
                    group = args[1];
                    return "OK";
                case "SetExecTable":
                    return "OK"; // accepted, never executed
                case "format":
                case "SingleFormat":
                    return Format(command, args[0]) ? "OK" : "Fail";
                default:
                    return null;
            }
        }

        string Disk(int i)
        {
            if (disks[i] <= 0) return "Fail^0^Fail";
            return "HDD" + (i + 1) + "^" + disks[i] + "^OK";
        }

        /// <summary>
        /// raid1 mirrors the smaller disk, linear joins both, and SingleFormat uses disk 1 alone.
        /// </summary>
        bool Format(string command, string kind)
        {
            long bytes = 0;
            if (command == "SingleFormat")
            {
                kind = "SingleDisk";
                bytes = disks[0];
            }
            else if (disks[0] > 0 && disks[1] > 0)
            {
                if (kind == "raid1") bytes = Math.Min(disks[0], disks[1]);
                if (kind == "linear") bytes = disks[0] + disks[1];
            }
            if (bytes <= 0) return false;
            mode = kind;
            volumeKB = bytes / 1024;
            return true;
        }
    }
}
