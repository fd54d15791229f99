// Stand-in for the central document library server, which is not part of this project:
// it hosts the client's service contract on net.tcp://localhost:<port> and keeps the
// files in <folder> (central inbox) and <folder>/NN (outbox of branch NN).
// Start: mono DocumentLibraryServer.exe <port> <folder>
using System;
using System.IO;
using System.ServiceModel;
using System.Text.RegularExpressions;
using System.Threading;

namespace DocumentLibraryServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Single)]
    public class DocumentLibraryServer : IDocumentLibraryService.IDocumentLibraryService
    {
        private readonly string _folder;

        public DocumentLibraryServer(string folder)
        {
            _folder = folder;
        }

        public void UploadFile(String filename, byte[] data)
        {
            // MM-kaum*.zip is for branch MM, everything else stays in the central inbox
            Match forBranch = Regex.Match(filename, @"^(\d\d)-kaum", RegexOptions.IgnoreCase);
            string dir = forBranch.Success ? Path.Combine(_folder, forBranch.Groups[1].Value) : _folder;
            Directory.CreateDirectory(dir);
            File.WriteAllBytes(Path.Combine(dir, filename), data);
            Console.WriteLine("UploadFile " + filename + " -> " + dir);
        }

        public String FileExists(String filetype, String clientnumber)
        {
            string outbox = Path.Combine(_folder, clientnumber);
            string[] files = Directory.Exists(outbox) ? Directory.GetFiles(outbox) : new string[0];
            string filename = files.Length > 0 ? Path.GetFileName(files[0]) : "NACK";
            Console.WriteLine("FileExists " + filetype + " " + clientnumber + " -> " + filename);
            return filename;
        }

        public byte[] DownloadFile(String filename)
        {
            foreach (string outbox in Directory.GetDirectories(_folder))
            {
                string file = Path.Combine(outbox, filename);
                if (File.Exists(file))
                {
                    byte[] data = File.ReadAllBytes(file);
                    File.Delete(file);
                    Console.WriteLine("DownloadFile " + file);
                    return data;
                }
            }
            Console.WriteLine("DownloadFile " + filename + " -> nicht vorhanden");
            return null;
        }

        static void Main(string[] args)
        {
            NetTcpBinding b = new NetTcpBinding();
            b.MaxBufferPoolSize = Int32.MaxValue;
            b.MaxReceivedMessageSize = Int32.MaxValue;
            b.MaxBufferSize = Int32.MaxValue;
            b.ReaderQuotas.MaxStringContentLength = Int32.MaxValue;
            b.ReaderQuotas.MaxDepth = Int32.MaxValue;
            b.ReaderQuotas.MaxBytesPerRead = Int32.MaxValue;
            b.ReaderQuotas.MaxNameTableCharCount = Int32.MaxValue;
            b.ReaderQuotas.MaxArrayLength = Int32.MaxValue;
            b.Security.Mode = SecurityMode.None;

            Directory.CreateDirectory(args[1]);
            ServiceHost host = new ServiceHost(new DocumentLibraryServer(args[1]));
            host.AddServiceEndpoint(typeof(IDocumentLibraryService.IDocumentLibraryService), b, "net.tcp://localhost:" + args[0]);
            host.Open();
            Console.WriteLine("DocumentLibraryServer bereit auf Port " + args[0] + ", Ordner " + args[1]);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
