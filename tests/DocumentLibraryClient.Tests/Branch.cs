/*
 * Builds a throwaway branch for each test: a temp root with work, client and server folders, a
 * param.ini that points the client at a free loopback port, and the frmClient under test. Tests
 * drive the form by invoking its private timer handler through reflection and read its private
 * fields. They also seed client files and server deliveries, and start helper processes whose
 * output is captured until they report "bereit". Dispose kills those processes, disposes the form
 * and deletes the root, so each Branch belongs in a using block. Parallel runs are disabled
 * because Tick closes every open form except its own.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using DocumentLibraryClient;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DocumentLibraryClient.Tests
{
    // One branch office: work folder with param.ini, client folder, server folder and a free port,
    // and the client form created as Program creates it.
    public class Branch : IDisposable
    {
        /// <summary>
        /// The GUID in "N" form makes each root unique, so one test's folders never collide with
        /// another's.
        /// </summary>
        public readonly string Root = Path.Combine(Path.GetTempPath(), "dlc-" + Guid.NewGuid().ToString("N"));
        public readonly int Port;
        public readonly frmClient Form;
        private readonly List<Process> _stubs = new List<Process>();

        public Branch(string clientnumber)
        {
            // Port 0 lets the OS pick a free loopback port. The listener is stopped at once so the
            // server process can bind that port later.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            Port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            Directory.CreateDirectory(Client);
            Directory.CreateDirectory(Work);
            Directory.CreateDirectory("c:/elvorix");
            // The [ANDERE] section comes first and holds SRVPORT=1, so reading the wrong section
            // would show port 1. StartReadsParamIni expects the real port and a path without the
            // trailing "; Kassenexport".
            File.WriteAllText(Path.Combine(Work, "param.ini"), "[ANDERE]\nSRVPORT=1\n[FILIALVERWALTUNG-FILIALE]\nCLPFAD=" + Client
                + " ; Kassenexport\nSRVPORT=" + Port + "\nSRVIP=localhost\nKUNDE=Testkunde\nSMTPSRV=localhost\n");
            Form = new frmClient(clientnumber, Work);
        }

        public string Work { get { return Path.Combine(Root, "work"); } }
        public string Client { get { return Path.Combine(Root, "filiale"); } }
        public string Server { get { return Path.Combine(Root, "server"); } }

        // Under Mono a refused connection already fails in CreateChannel, so OpenChannel shows its
        // "Open Channel Fehler" box: it is confirmed here as a user would.
        public void Tick()
        {
            // A MessageBox runs its own message loop, so this timer fires while an error box is
            // open and closes it. Closing every form other than Form confirms the box as a user
            // would.
            System.Windows.Forms.Timer confirm = new System.Windows.Forms.Timer { Interval = 100 };
            confirm.Tick += (s, e) => Application.OpenForms.Cast<Form>().Where(f => f != Form).ToList().ForEach(f => f.Close());
            confirm.Start();
            // The handler runs synchronously with a null sender, so when Invoke returns the whole
            // tick, including any upload or download, has finished.
            typeof(frmClient).GetMethod("tmZipFiles_Tick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Form, new object[] { null, EventArgs.Empty });
            confirm.Dispose();
        }

        public T Field<T>(string name)
        {
            // GetField gives null for an unknown name, which turns into a NullReferenceException
            // here. A wrong T throws InvalidCastException.
            return (T)typeof(frmClient).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Form);
        }

        public string[] Info()
        {
            return Field<ListBox>("lstInfo").Items.Cast<object>().Select(o => o.ToString()).ToArray();
        }

        public void Files(string folder, params string[] names)
        {
            Directory.CreateDirectory(folder);
            foreach (string name in names)
                File.WriteAllText(Path.Combine(folder, name), name + " " + Root);
        }

        public static string[] Names(string folder)
        {
            // Ordinal order puts uppercase first: "TMPKASSE000" sorts before "chku07.chk".
            // Subfolders are listed too.
            return Directory.GetFileSystemEntries(folder).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal).ToArray();
        }

        public static string[] Entries(string zip)
        {
            using (ZipFile file = new ZipFile(zip))
                return file.Cast<ZipEntry>().Select(e => e.Name).OrderBy(n => n, StringComparer.Ordinal).ToArray();
        }

        // a delivery for branch nr in the server's outbox, as another branch's upload leaves it there
        public void Delivery(string nr, params string[] names)
        {
            string source = Path.Combine(Root, "delivery");
            Files(source, names);
            Directory.CreateDirectory(Path.Combine(Server, nr));
            // Writes nr-kaumTEST.zip into Server/nr, the outbox the server scans for branch nr.
            // The source folder is deleted afterwards, so only the zip remains.
            new FastZip().CreateZip(Path.Combine(Server, nr, nr + "-kaumTEST.zip"), source, false, "");
            Directory.Delete(source, true);
        }

        public List<string> StartServer()
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DocumentLibraryServer.exe");
            // The server executable is expected next to the test assembly and gets the port and
            // server folder as arguments.
            return Start("mono", exe + " " + Port + " " + Server);
        }

        public List<string> Start(string file, string arguments)
        {
            List<string> output = new List<string>();
            ManualResetEventSlim ready = new ManualResetEventSlim();
            Process stub = new Process();
            stub.StartInfo = new ProcessStartInfo(file, arguments) { UseShellExecute = false, RedirectStandardOutput = true, StandardOutputEncoding = Encoding.UTF8 };
            stub.OutputDataReceived += (s, e) =>
            {
                if (e.Data == null) return;
                // Output arrives on a reader thread, so each add is locked on the list. Callers
                // should lock or copy before reading it.
                lock (output) output.Add(e.Data);
                // The first line containing "bereit" releases the wait. A null line only marks the
                // end of the stream.
                if (e.Data.Contains("bereit")) ready.Set();
            };
            stub.Start();
            // The process is recorded before the wait, so Dispose still kills it when the
            // readiness assert fails.
            _stubs.Add(stub);
            stub.BeginOutputReadLine();
            Assert.True(ready.Wait(60000), file + " " + arguments + " meldet sich nicht bereit");
            return output;
        }

        public void Dispose()
        {
            foreach (Process stub in _stubs)
            {
                stub.Kill();
                // Waiting for exit ensures the process is gone before its folders are deleted.
                stub.WaitForExit();
            }
            Form.Dispose();
            Directory.Delete(Root, true);
        }
    }
}
