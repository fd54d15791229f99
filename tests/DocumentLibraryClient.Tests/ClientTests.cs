/*
 * Tests for frmClient, each driven through a Branch, covering these behaviours: reading param.ini
 * at start, clsIniFile lookups, uploading the branch's own files, routing files to another branch,
 * keeping files while the server is down, downloading and unpacking deliveries, parking a delivery
 * while an older one is unread, checking server-supplied names, and sending one admin mail after
 * repeated failures. Every test except the name check builds a Branch. Most need mono and
 * DocumentLibraryServer.exe, and the mail test also needs python3 with smtp_server.py.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace DocumentLibraryClient.Tests
{
    public class ClientTests
    {
        [Fact]
        public void StartReadsParamIni()
        {
            using (Branch branch = new Branch("07"))
            {
                Assert.Equal("Client: 07", branch.Form.Text);
                // SRVIP, SRVPORT and CLPFAD come from [FILIALVERWALTUNG-FILIALE]: the port is the
                // Branch's, not the 1 from [ANDERE], and the path is the bare client folder.
                Assert.Equal("Server: localhost Port: " + branch.Port + " Dateipfad: " + branch.Client, branch.Field<TextBox>("txtInfo").Text);
                Assert.Contains("START CLIENT 07", File.ReadAllText("c:\\elvorix\\telribex_client.log"));
            }
        }

        [Fact]
        public void IniReadValueIsEmptyForKeyOutsideSectionOrMissing()
        {
            using (Branch branch = new Branch("07"))
            {
                clsIniFile ini = new clsIniFile(Path.Combine(branch.Work, "param.ini"));
                // Lowercase section and key still find the uppercase entries, because matching
                // ignores case.
                Assert.Equal("localhost", ini.IniReadValue("filialverwaltung-filiale", "srvip"));
                // SRVIP exists only under another section, so it does not count here.
                Assert.Equal(String.Empty, ini.IniReadValue("ANDERE", "SRVIP"));
                // A missing key gives String.Empty rather than null.
                Assert.Equal(String.Empty, ini.IniReadValue("FILIALVERWALTUNG-FILIALE", "FEHLT"));
            }
        }

        [Fact]
        public void SendsOwnFiles()
        {
            using (Branch branch = new Branch("07"))
            {
                branch.StartServer();
                // Only chkx07.chk and the *.F07 files belong to branch 07. kapr1.F05 and notiz.txt
                // must stay in the client folder.
                branch.Files(branch.Client, "chkx07.chk", "kapr1.F07", "karz1.F07", "karp1.F07", "kawz1.F07", "kawp1.F07", "kapr1.F05", "notiz.txt");
                branch.Tick();

                // Each "?" matches exactly one character, so the zip name is 07-kapr plus four
                // characters. Assert.Single fails on zero or on several zips.
                string zip = Assert.Single(Directory.GetFiles(branch.Server, "07-kapr????.zip"));
                Assert.Equal(new[] { "chkx07.chk", "kapr1.F07", "karp1.F07", "karz1.F07", "kawp1.F07", "kawz1.F07" }, Branch.Entries(zip));
                Assert.Equal(new[] { "kapr1.F05", "notiz.txt" }, Branch.Names(branch.Client));
            }
        }

        [Fact]
        public void SendsFilesForAnotherBranchToItsOutbox()
        {
            using (Branch branch = new Branch("05"))
            {
                branch.StartServer();
                // A chku07.chk plus files ending in "-07" from branch 05 are packed as
                // 07-kaum????.zip. The server files names with an "NN-kaum" prefix in outbox NN.
                branch.Files(branch.Client, "chku07.chk", "kawzsql-U.F05-07", "kawpsql-U.F05-07");
                branch.Tick();

                string zip = Assert.Single(Directory.GetFiles(Path.Combine(branch.Server, "07"), "07-kaum????.zip"));
                Assert.Equal(new[] { "chku07.chk", "kawpsql-U.F05-07", "kawzsql-U.F05-07" }, Branch.Entries(zip));
                Assert.Empty(Branch.Names(branch.Client));
            }
        }

        [Fact]
        public void FailedUploadKeepsFilesUntilServerIsUp()
        {
            using (Branch branch = new Branch("07"))
            {
                branch.Files(branch.Client, "chkx07.chk", "kapr1.F07");
                // With no server listening the upload fails and Tick confirms the error box, but
                // the files must stay.
                branch.Tick();
                Assert.Equal(new[] { "chkx07.chk", "kapr1.F07" }, Branch.Names(branch.Client));

                branch.StartServer();
                branch.Tick();
                Assert.Single(Directory.GetFiles(branch.Server, "07-kapr????.zip"));
                Assert.Empty(Branch.Names(branch.Client));
            }
        }

        [Fact]
        public void ReceivesAndUnpacksDelivery()
        {
            using (Branch branch = new Branch("07"))
            {
                branch.StartServer();
                // With an empty outbox the first tick logs only "Kein File auf Server vorhanden".
                branch.Tick();
                Assert.Equal(new[] { "Kein File auf Server vorhanden" }, branch.Info());

                branch.Delivery("07", "chku07.chk", "kawzsql-U.F05-07");
                branch.Tick();
                // Skip(1) drops the line from the first tick. The second tick finds the zip,
                // downloads it and unpacks it.
                Assert.Equal(new[] { "File auf Server vorhanden -> 07-kaumTEST.zip", "File entpackt: 07-kaumTEST.zip" }, branch.Info().Skip(1));
                Assert.Equal(new[] { "chku07.chk", "kawzsql-U.F05-07" }, Branch.Names(branch.Client));
                // The server deletes a file once it has been downloaded, so the outbox ends up
                // empty.
                Assert.Empty(Branch.Names(Path.Combine(branch.Server, "07")));
            }
        }

        [Fact]
        public void ParksDeliveryWhileOlderIsUnread()
        {
            using (Branch branch = new Branch("07"))
            {
                branch.StartServer();
                // An unread chku07.chk from an earlier delivery is already in the client folder.
                File.WriteAllText(Path.Combine(branch.Client, "chku07.chk"), "alt");
                branch.Delivery("07", "chku07.chk", "kawzsql-U.F05-07");
                branch.Tick();
                branch.Tick();
                string parked = Path.Combine(branch.Client, "TMPKASSE000");
                // The new delivery waits in TMPKASSE000 and the old file is untouched. The second
                // tick checks that parked files stay while the old file remains.
                Assert.Equal(new[] { "TMPKASSE000", "chku07.chk" }, Branch.Names(branch.Client));
                Assert.Equal(new[] { "chku07.chk", "kawzsql-U.F05-07" }, Branch.Names(parked));

                File.Delete(Path.Combine(branch.Client, "chku07.chk"));
                // Deleting the old chku07.chk marks it as read, so the next tick moves the parked
                // files in and removes TMPKASSE000.
                branch.Tick();
                Assert.Equal(new[] { "chku07.chk", "kawzsql-U.F05-07" }, Branch.Names(branch.Client));
                Assert.NotEqual("alt", File.ReadAllText(Path.Combine(branch.Client, "chku07.chk")));
            }
        }

        [Fact]
        public void RefusesServerFileNameOutsideClientFolder()
        {
            MethodInfo inside = typeof(frmClient).GetMethod("IsInsideFolder", BindingFlags.NonPublic | BindingFlags.Static);
            string folder = Path.Combine(Path.GetTempPath(), "filiale");
            // A file directly inside the folder is accepted. A name climbing out with ".." and a
            // bare trailing separator are refused.
            Assert.True((bool)inside.Invoke(null, new object[] { folder, folder + "\\07-kaumTEST.zip" }));
            Assert.False((bool)inside.Invoke(null, new object[] { folder, folder + "\\..\\07-kaumTEST.zip" }));
            Assert.False((bool)inside.Invoke(null, new object[] { folder, folder + "\\" }));
        }

        [Fact]
        public void MailsAdminOnceAfterElevenFailedUploads()
        {
            using (Branch branch = new Branch("07"))
            {
                // The local SMTP helper is reached through SMTPSRV=localhost, and its output lines
                // are the received mail lines.
                var mails = branch.Start("/usr/bin/python3", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "smtp_server.py"));
                branch.Files(branch.Client, "chkx07.chk", "kapr1.F07");
                // No server is started, so all 22 ticks fail to upload.
                for (int tick = 1; tick <= 22; tick++)
                    branch.Tick();

                // Polls for up to 100 × 100 ms = 10 s for the body line to arrive.
                for (int wait = 0; wait < 100 && !mails.ToArray().Any(l => l.Contains("Daten konnten")); wait++)
                    Thread.Sleep(100);
                lock (mails)
                {
                    // Exactly one mail after 22 failures. The subject joins the client number and
                    // "Kunde" with no separator.
                    Assert.Single(mails, l => l.StartsWith("Subject: Fehler Übertragung Client 07Kunde: Testkunde"));
                    Assert.Single(mails, l => l == "Daten konnten 10 mal nicht übertragen werden");
                }
                // After the failures the upload timer runs at 60000 ms, one minute. Tick calls the
                // handler directly, so this interval does not slow the test.
                Assert.Equal(60000, branch.Field<System.Windows.Forms.Timer>("tmZipFiles").Interval);
                Assert.Equal(new[] { "chkx07.chk", "kapr1.F07" }, Branch.Names(branch.Client));
            }
        }
    }
}
