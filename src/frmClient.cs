/*
 * Runs a minimized form whose timer polls between a local client folder and a WCF document service
 * over net.tcp. Each tick first tries to zip matching data and check files and upload the archive.
 * If there is nothing to upload, it asks the server for a waiting file, downloads it, extracts it
 * into a numbered TMP folder and moves the contents into the client folder. The settings come from
 * param.ini, which the constructor reads. Every service call opens a new channel factory in scf
 * and then closes or aborts it. A run of failed uploads slows the timer and sends one error mail,
 * and a successful upload resets both.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;
using System.Net.Mail;
using System.Net;
using System.Text;
using System.Windows.Forms;
using ICSharpCode.SharpZipLib;
using System.Diagnostics;
using ICSharpCode.SharpZipLib.Zip;
using IDocumentLibraryService;


namespace DocumentLibraryClient
{
    public partial class frmClient : Form
    {
 
        /// <summary>
        /// Appends timestamped lines to a fixed log file. Any exception is caught and dropped, so
        /// logging never interrupts the caller.
        /// </summary>
        public class cWriteLog
        {
            public static void WriteLogFile(String message)
            {
                string LogFilePath = "c:\\elvorix\\telribex_client.log";

                try
                {
                    if (File.Exists(LogFilePath))
                    {
                        FileInfo fileInfo = new FileInfo(LogFilePath);
                        // Once the log passes 50,000,000 bytes it is deleted, so the next write
                        // starts a new file.
                        if (fileInfo.Length > 50000000)
                            fileInfo.Delete();
                    }
                    using (StreamWriter w = new StreamWriter(LogFilePath, true))
                    {
                        // Each line holds the long date, " Time: ", the long time, the
                        // milliseconds and then the message.
                        w.WriteLine(DateTime.Now.ToLongDateString() + " Time: " + DateTime.Now.ToLongTimeString() + " " +
                            DateTime.Now.Millisecond.ToString() + " " + message);
                        w.Close();
                    }
                }
                catch
                {

                }
            }
        }
        /// <summary>
        /// Stays 0 until param.ini supplies SRVPORT or the no-ini branch sets 4000.
        /// </summary>
        private int _serverPortNumber = 0;
        /// <summary>
        /// The argument constructor replaces this value. It is the filID for CheckClientFiles and
        /// the key sent in FileExists.
        /// </summary>
        private string _clientNumber = "04";
        /// <summary>
        /// Root folder for outgoing zips, downloaded files and the TMP-n and TMPKASSEnnn working
        /// folders.
        /// </summary>
        private string _clientPfad = String.Empty;
        private string _serverIP = String.Empty;
        private string _kundenname = String.Empty;
        /// <summary>
        /// Replaced by SMTPSRV from param.ini only when that value is not empty.
        /// </summary>
        private string _smtpServer = "smtp.gmail.com";

        /// <summary>
        /// OpenChannel replaces this factory on every call. Each method closes or aborts the
        /// factory from its own OpenChannel call, which holds because timer ticks run one at a time
        /// on the UI thread.
        /// </summary>
        private ChannelFactory<IDocumentLibraryService.IDocumentLibraryService> scf;

        /// <summary>
        /// Every param.ini key is read from this section.
        /// </summary>
        private const String IniSection = "FILIALVERWALTUNG-FILIALE";
        /// <summary>
        /// Allows one error mail per streak of failed uploads. The flag is set again after the next
        /// successful upload.
        /// </summary>
        private bool sendmail = true;
        private string serverfilepath = "";
        /// <summary>
        /// Set by DownloadFile to the target path it writes.
        /// </summary>
        private string filepath = "";
        /// <summary>
        /// Counts consecutive failed uploads. It resets after a success or once it passes 10.
        /// </summary>
        int errorCounter = 0;

        private System.Windows.Forms.Timer tmZipFiles;
        private System.Windows.Forms.Button btnClose;
        private System.Windows.Forms.ListBox lstInfo;
        private System.Windows.Forms.TextBox txtInfo;


        /// <summary>
        /// With this constructor the fields keep their initial values: port 0, empty server address
        /// and client path, and client number "04".
        /// </summary>
        public frmClient()
        {
            InitializeComponent();

        }
        public frmClient(String clientnumber, String workPath)
            : this()
        {
            // Uses param.ini from the startup folder unless workPath is an existing directory. An
            // empty workPath fails Directory.Exists, so the startup folder is used.
            String filename = Application.StartupPath + "\\param.ini";
            if (Directory.Exists(workPath))
                filename = workPath + "\\param.ini";
            _clientNumber = clientnumber;

            if (File.Exists(filename))
            {
                clsIniFile inifile = new clsIniFile(filename);
                _clientPfad = inifile.IniReadValue(IniSection, "CLPFAD");
                // CLPFAD may list several paths separated by ';'. Only the first one, trimmed, is
                // used, e.g. "D:\data ; E:\x" gives "D:\data".
                string[] strdata = _clientPfad.Split(';');
                _clientPfad = strdata[0].Trim();
                if (!Directory.Exists(_clientPfad))
                {
                    // OK creates the folder. Cancel requests Application.Exit.
                    if (MessageBox.Show("Pfad für Dateien auf dem Client existiert nicht - Anlegen?", "Warnung", MessageBoxButtons.OKCancel) == DialogResult.OK)
                        Directory.CreateDirectory(_clientPfad);
                    else
                        Application.Exit();
                }
                try
                {
                    // SRVPORT is parsed first. If it is missing or not a number, Int32.Parse
                    // throws and the remaining three keys are not read, so they keep their
                    // defaults.
                    _serverPortNumber = Int32.Parse(inifile.IniReadValue(IniSection, "SRVPORT"));
                    _serverIP = inifile.IniReadValue(IniSection, "SRVIP");
                    _kundenname = inifile.IniReadValue(IniSection, "KUNDE");
                    string smtpServer = inifile.IniReadValue(IniSection, "SMTPSRV");
                    if (smtpServer != String.Empty)
                        _smtpServer = smtpServer;

                }
                catch (Exception ext)
                {
                    MessageBox.Show("Fehler beim ServerPort bitte kontrollieren sie die param.ini zb. SRVPORT=4000 ");
                }

            }
            else
            {
                // Without param.ini the client uses fixed defaults: port 4000 on localhost and a
                // fixed local folder.
                _serverPortNumber = 4000;
                _serverIP = "localhost";
                _clientPfad = "c:\\elvorix\\filiale";

            }
            cWriteLog.WriteLogFile("******************** START CLIENT " + clientnumber + " ****************************");
            cWriteLog.WriteLogFile("Client verbindet zu Server: " + _serverIP + " Portnummer: " + _serverPortNumber);
            cWriteLog.WriteLogFile("Client sendet Datein von " + _clientPfad + " Arbeitsverzeichnis: " + workPath);


            this.Text = "Client: " + clientnumber;
            txtInfo.Text = "Server: " + _serverIP + " Port: " + _serverPortNumber.ToString() + " Dateipfad: " + _clientPfad;
            // The form opens minimized. The timer is only started in frmClient_Load.
            this.WindowState = FormWindowState.Minimized;
        }

        /// <summary>
        /// Builds a NetTcpBinding with every size and reader quota at Int32.MaxValue, so a whole
        /// file travels as one byte array, and sets security mode None. If construction fails it
        /// shows a message box and returns null. The caller's first proxy call then throws and
        /// lands in its own catch block.
        /// </summary>
        private  IDocumentLibraryService.IDocumentLibraryService OpenChannel()
        {

            IDocumentLibraryService.IDocumentLibraryService proxy = null;
            

            try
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
                scf = new ChannelFactory<IDocumentLibraryService.IDocumentLibraryService>(b,
                    "net.tcp://" +_serverIP + ":"+_serverPortNumber);
                scf.Opening += new EventHandler(scf_Opening);
                scf.Opened += new EventHandler(scf_Opened);
                scf.Faulted += new EventHandler(scf_Faulted);


                // Creates the proxy from the factory now stored in scf. Callers read the factory
                // state through that field afterwards.
                proxy = scf.CreateChannel(); 
            }
            catch (Exception ex)
            {
                MessageBox.Show("Open Channel Fehler: " + ex.Message+" Stack: "+ex.StackTrace);
            }
            return proxy;
        }

        void scf_Faulted(object sender, EventArgs e)
        {
        }

        void scf_Opened(object sender, EventArgs e)
        {
        }

        void scf_Opening(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Reads the whole file into memory and sends it under its bare file name, then closes the
        /// factory. On success it returns true. Any exception is logged, an open factory is aborted
        /// and false is returned, which the timer counts as a failure.
        /// </summary>
        private Boolean UploadFile(String filename)
        {
            try
            {
                IDocumentLibraryService.IDocumentLibraryService proxy = OpenChannel();
                byte[] buffer = null;

                // FileShare.Read lets other readers open the file while it is being loaded.
                using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    buffer = new byte[fs.Length];
                    fs.Read(buffer, 0, (int)fs.Length);
                }

                if (buffer != null)
                {
                    cWriteLog.WriteLogFile("Client Upload File to Server: " + filename);
                    // Only the file name is sent, so the server never sees the local folder.
                    proxy.UploadFile(Path.GetFileName(filename), buffer);
                }
                if (scf.State == CommunicationState.Opened)
                    scf.Close();
           
                    return true;

            }
            catch (Exception e)
            {
                cWriteLog.WriteLogFile("Client Fehler bei UploadFile: " + e.Message + " Stack: " + e.StackTrace);
                if (scf != null)
                    if (scf.State == CommunicationState.Opened)
                        scf.Abort();
                return false;

            }
        }

        /// <summary>
        /// Asks the server for a file for this client number, with "ANY" as the first argument. On
        /// any exception it aborts the factory and returns "NACK", which the timer treats as "no
        /// file on server".
        /// </summary>
        private String FileExists()
        {
            try
            {
                IDocumentLibraryService.IDocumentLibraryService proxy = OpenChannel();
                String filename = proxy.FileExists("ANY", _clientNumber);
                scf.Close();
                return filename;

            }
            catch (Exception e)
            {
                cWriteLog.WriteLogFile("Client Fehler bei FileExists: " + e.Message + " Stack: " + e.StackTrace);
                if (scf != null)
                    scf.Abort();
                return "NACK";
            }
        }

        /// <summary>
        /// Downloads the named file into the client folder, overwriting any file with the same name
        /// through FileMode.Create. A name that resolves outside the folder throws and ends in the
        /// catch block, which returns false. A null payload writes nothing but still returns true.
        /// </summary>
        private Boolean DownloadFile(string filename)
        {
            try
            {
                IDocumentLibraryService.IDocumentLibraryService proxy = OpenChannel();
                byte[] fileInBytes=proxy.DownloadFile(filename);
                string targetPath = _clientPfad + "\\" + filename;
                // Example: "..\x.zip" resolves to the parent of the client folder, so it is
                // rejected before anything is written.
                if (!IsInsideFolder(_clientPfad, targetPath))
                    throw new InvalidOperationException("Ungültiger Dateiname vom Server: " + filename);
                filepath = targetPath;
                
                  
                if (fileInBytes != null)
                {
                    cWriteLog.WriteLogFile("Client Download File from Server: " + filename);
                    using (System.IO.FileStream fileStream = new System.IO.FileStream(filepath, System.IO.FileMode.Create, System.IO.FileAccess.Write))
                        fileStream.Write(fileInBytes, 0, fileInBytes.Length);
                    // After this Close the state is no longer Opened, so the next check only
                    // closes the factory when nothing was written.
                    scf.Close();
                    
                }
                if (scf.State == CommunicationState.Opened)
                    scf.Close();

                return true;

            }
            catch (Exception e)
            {
                if (scf != null)
                    if (scf.State == CommunicationState.Opened)
                        scf.Close();
                cWriteLog.WriteLogFile("Client Fehler bei DownloadFile: " + e.Message + " Stack: " + e.StackTrace);
                return false;

            }
        }

        /// <summary>
        /// Appends a backslash before resolving, so base C:\data does not accept the sibling
        /// C:\data2\f. The candidate must also be strictly longer than the root, so the folder
        /// itself does not count. Comparison ignores case. Example: C:\data\..\x.zip becomes
        /// C:\x.zip and fails, while C:\data\f.zip passes.
        /// </summary>
        private static bool IsInsideFolder(string baseDir, string candidate)
        {
            string root = Path.GetFullPath(baseDir + "\\");
            string full = Path.GetFullPath(candidate);
            return full.Length > root.Length && full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
        }

        private void button2_Click(object sender, EventArgs e)
        {
        }


        /// <summary>
        /// Builds size capital letters from A to Z. Example: a draw of 0.5 gives floor(26*0.5+65) =
        /// 78, which is 'N'.
        /// </summary>
        private string RandomString(int size)
        {
            StringBuilder builder = new StringBuilder();
            Random random = new Random();
            char ch;
            for (int i = 0; i < size; i++)
            {
                ch = Convert.ToChar(Convert.ToInt32(Math.Floor(26 * random.NextDouble() + 65)));
                builder.Append(ch);
            }
            return builder.ToString();
        }

        /// <summary>
        /// Recreates the zip, then adds every file in path that matches each pattern in turn, using
        /// only the file name as the entry name, at compression level 2. The check file, if
        /// present, goes in as the last entry. Returns true when the finished archive is longer
        /// than zero bytes. On an exception it closes any open streams and returns false.
        /// </summary>
        private Boolean PutSpecifiedFilesToZipFile(String[] filePattern, String zipname, String chkfile,String path)
        {
            ZipOutputStream ziplist = null;
            FileStream fs = null;
            try
            {
                if (File.Exists(zipname))
                    File.Delete(zipname);

                ziplist = new ZipOutputStream(File.Create(zipname));

               for(int filecount=0;filecount<filePattern.Length;filecount++)
               {
                   
                String[] filenames = Directory.GetFiles(path, filePattern[filecount]);

                ziplist.SetLevel(2);

                foreach (string file in filenames)
                {
                    fs = File.OpenRead(file);

                    byte[] buffer = new byte[fs.Length];
                    fs.Read(buffer, 0, buffer.Length);

                    ZipEntry entry = new ZipEntry(Path.GetFileName(file));
                    ziplist.PutNextEntry(entry);
                    ziplist.Write(buffer, 0, buffer.Length);
                    fs.Close();
                }
               }

                // The check file is added after all data files, so it is the last entry in the
                // archive.
                if (File.Exists(chkfile))
                {
                    fs = File.OpenRead(chkfile);

                    byte[] buffer = new byte[fs.Length];
                    fs.Read(buffer, 0, buffer.Length);

                    ZipEntry entry = new ZipEntry(Path.GetFileName(chkfile));
                    ziplist.PutNextEntry(entry);
                    ziplist.Write(buffer, 0, buffer.Length);
                    fs.Close();
                }

                ziplist.Finish();
                ziplist.Close();

                FileInfo zipfile = new FileInfo(zipname);
                if (zipfile.Length > 0)
                    return true;
                return false;
            }
            catch (Exception)
            {
                if (fs != null)
                    fs.Close();
                if (ziplist != null)
                    ziplist.Close();
                return false;

            }
        }

        /// <summary>
        /// Deletes the files matching each pattern and the check file, then removes path itself
        /// when its name contains TMPKASSE or TMPTCP. The check file is deleted inside the pattern
        /// loop, so an empty pattern array leaves it in place. Any exception returns false.
        /// </summary>
        private Boolean DeleteSpecifiedFiles(String[] filePattern, String chkFile,string path)
        {
            try
            {
               for(int filecount=0;filecount<filePattern.Length;filecount++)
               {
                   
                String[] filenames = Directory.GetFiles(path, filePattern[filecount]);

                if (File.Exists(chkFile))
                    File.Delete(chkFile);


                foreach (string file in filenames)
                {
                    File.Delete(file);
                }
               }
                if (Directory.Exists(path))
                {
                    // Contains is case-sensitive here. MoveFilesFromSourceToDest creates
                    // TMPKASSEnnn folders in upper case, so they match.
                    if (path.Contains("TMPKASSE") || path.Contains("TMPTCP"))
                    {
                        // A non-recursive delete throws if the folder still holds files. The catch
                        // then returns false, and ZipAndMakeTasks returns an empty string.
                        Directory.Delete(path);
                    }
                }

                return true;

            }
            catch (Exception ext)
            {
              
                return false;

            }
        }

        /// <summary>
        /// Returns the zip path only when zipping and the deletion of the source files both
        /// succeed. Otherwise it returns String.Empty and the timer uploads nothing.
        /// </summary>
        public string ZipAndMakeTasks(String zipfile, String[] filePattern, String file,String filID,string path)
        {
            if (PutSpecifiedFilesToZipFile(filePattern, zipfile, file,path))
            {
                if(DeleteSpecifiedFiles(filePattern,file,path))
                {
                
                return zipfile;
                }
                return String.Empty;
            }
            return String.Empty;
        }

        /// <summary>
        /// Scans path for *.chk files and acts on the first one that fits a rule. If it is this
        /// client's chkx file, the five own data patterns are zipped. If it is a chku file for
        /// another ID from 00 to 30, the matching -U transfer files are zipped. Returns the zip
        /// path, String.Empty when no file fits, or null on an exception.
        /// </summary>
        private string CheckClientFiles(String filID,string path)
        {
            string chkxfile = "chkx" + filID + ".chk";
            string chkufile = "chku" + filID + ".chk";
            try
            {

              
                String[] files = Directory.GetFiles(path, "*.chk");
                foreach (string file in files)
                {
                    string fileName = Path.GetFileName(file).ToLower();
                    // This is a substring test on the lowercased name. For filID "04", both
                    // chkx04.chk and chku04.chk pass it.
                    if (fileName.Contains(filID))
                    {
                        if (fileName == chkxfile.ToLower())
                        {
                            // Example: path C:\d and filID "04" give C:\d\04-kapr plus four random
                            // letters plus .zip, zipping kapr*.F04, karz*.F04, karp*.F04,
                            // kawz*.F04 and kawp*.F04.
                            string zipname = path + "\\" + filID + "-kapr" + RandomString(4) + ".zip";
                            string[] filePattern = new string[5];
                            filePattern[0] = "kapr*.F" + filID;
                            filePattern[1] = "karz*.F" + filID;
                            filePattern[2] = "karp*.F" + filID;
                            filePattern[3] = "kawz*.F" + filID;
                            filePattern[4] = "kawp*.F" + filID;
                            return ZipAndMakeTasks(zipname, filePattern, file,filID,path);


                        }
                    }
                    else
                    {
                        if (!fileName.Contains(filID) && fileName.ToLower().Contains("chku"))
                        {
                            // i from 0 to 30 is formatted with D2 into "00" to "30". The client's
                            // own ID is skipped.
                            for (int i = 0; i < 31; i++)
                            {


                               
                                string compareID = string.Format("{0:D2}", i);

                                string otherchkufile = "chku"+ compareID + ".chk";
                                if (compareID != filID)
                                {
                                     if (fileName == otherchkufile.ToLower())
                                            {
                                                // This zip is written to the client folder even when
                                                // path is a TMP folder.
                                                string zipname = _clientPfad + "\\" + compareID + "-kaum" + RandomString(4) + ".zip";
                                                string[] filePattern = new string[2];
                                                // Example: own ID "04" and file chku07.chk give
                                                // patterns kawzsql-U.F04-07 and kawpsql-U.F04-07.
                                                // The zip is named 07-kaum plus four random letters,
                                                // and chku07.chk goes in as the last entry.
                                                filePattern[0] = "kawzsql-U.F" + filID+"-"+compareID;
                                                filePattern[1] = "kawpsql-U.F" + filID+"-"+compareID;
                                                return ZipAndMakeTasks(zipname, filePattern, file, compareID, path);


                                            }
                                        
                                }
                                 

                            }
                        }
                    }



                }
                // Only the .chk count is tested. A TMPKASSE or TMPTCP folder that still holds
                // other files makes Directory.Delete throw, and the method returns null.
                if (files.Length == 0)
                {
                    if (Directory.Exists(path))
                    {
                        if (path.Contains("TMPKASSE") || path.Contains("TMPTCP"))
                        {
                            Directory.Delete(path);
                        }
                    }

                }
             

            }
            catch (Exception ext)
            {
                return null;
            }
            return String.Empty;
        }

        /// <summary>
        /// Runs every 10 seconds, or every 60 seconds after a failure streak. It handles an upload
        /// when CheckClientFiles yields a zip. Only otherwise does it check for a download and move
        /// TMPKASSE folders back.
        /// </summary>
        private void tmZipFiles_Tick(object sender, EventArgs e)
        {
            // Keeps the list short by clearing it once it holds more than 50 entries.
            if (lstInfo.Items.Count > 50)
                lstInfo.Items.Clear();
            try
            {

                string FileToUpload = CheckClientFiles(_clientNumber, _clientPfad);
                // Both null (an error while scanning) and an empty string mean there is nothing to
                // upload.
                if (!String.IsNullOrEmpty(FileToUpload))
                {
                    if (File.Exists(FileToUpload))
                    {
                        if (UploadFile(FileToUpload))
                        {
                            // A success resets the failure count, deletes the sent zip, restores
                            // the 10-second interval and allows mail again.
                            errorCounter = 0;

                            File.Delete(FileToUpload);
                            if(tmZipFiles.Interval==60000)
                                tmZipFiles.Interval=10000;
                            sendmail = true;
                            
                        }
                        else
                        {
                            errorCounter++;
                            // The 11th consecutive failure triggers the mail (if allowed) and the
                            // 60-second interval, then resets the count. The next trigger needs
                            // another 11 failures.
                            if (errorCounter > 10)
                            {
                                errorCounter = 0;
                                if (sendmail)
                                {
                                    sendmail = false;
                                    SendErrorMail("Fehler Übertragung Client " + _clientNumber + "Kunde: " + _kundenname+" "+Environment.MachineName, "Daten konnten 10 mal nicht übertragen werden");
                                }
                                tmZipFiles.Interval = 60000;
                            }
                            cWriteLog.WriteLogFile("Client kann keine Upload machen File to Server: " + FileToUpload);
                            // The failed zip is unpacked back into a TMP-n folder and moved into
                            // the client folder, so the data and check files are there for a later
                            // tick. If the check file name already exists there, the files remain
                            // in the TMP-n folder.
                            ExtrahiereDateienÜbertragungsFehler(Path.GetFileName(FileToUpload));
                        }
                    }
                }
                else
                {
                    //nachsehen ob es ein File gibt
                    String filename = FileExists();
                    // The download branch runs only when this tick had nothing to upload.
                    if (filename != "NACK")
                    {
                        lstInfo.Items.Add("File auf Server vorhanden -> " + filename);
                        if (DownloadFile(filename))
                        {
                            if (ExtrahiereDateien(filename))
                                lstInfo.Items.Add("File entpackt: " + filename);
                        }

                    }
                    else
                    {
                        lstInfo.Items.Add("Kein File auf Server vorhanden");
                    }


                    /// hier Verzeichinis lesen wenn TMP vorhanden zurück move

                    String[] dirs = Directory.GetDirectories(_clientPfad);
                    // Folders whose names contain "tmpkasse" in any case are moved back with
                    // isTempkasse true. Their files only move once no file with the same check
                    // file name is left in the client folder.
                    foreach (String dir in dirs)
                    {
                        if (dir.ToLower().Contains("tmpkasse"))
                        {
                            MoveFilesFromSourceToDest(dir, _clientPfad, true);
                        }
                    }

                }
            }
            catch (Exception ext)
            {
                // Any exception in this tick is reported in the list. The timer keeps running.
                lstInfo.Items.Add("Fehler tmpZipFiles_Tick " + ext.Message);

            }
        }


        /// <summary>
        /// Picks the first free TMP-n folder, e.g. TMP-2 when TMP-0 and TMP-1 exist. It extracts
        /// the downloaded zip there, deletes the zip and moves the contents into the client folder.
        /// Returns the result of the move, or false when the zip is missing or an exception is
        /// logged. The TMP folder is created in either case.
        /// </summary>
        private Boolean ExtrahiereDateien(String filename)
        {

            try
            {
                String zipfile = _clientPfad + "\\" + filename;
                int tmpcount = 0;
                string tmpDir = _clientPfad + "\\TMP-" + tmpcount;
                while (Directory.Exists(tmpDir))
                {
                    tmpcount++;
                    tmpDir = _clientPfad + "\\TMP-" + tmpcount;
                }
                if (!Directory.Exists(tmpDir))
                    Directory.CreateDirectory(tmpDir);
                FastZip fastZip = new FastZip();
                if (File.Exists(zipfile))
                {
                    // The empty file filter extracts every entry.
                    fastZip.ExtractZip(zipfile, tmpDir, "");
                    File.Delete(zipfile);
                    return MoveFilesFromSourceToDest(tmpDir, _clientPfad,false);

                }
            }
            catch (Exception ext)
            {
                cWriteLog.WriteLogFile("Client Fehler bei ExtrahiereDateien: " + ext.Message + " Stack: " + ext.StackTrace);
            }
            return false;

        }

        /// <summary>
        /// Works like ExtrahiereDateien for a zip whose upload failed, but passes isTempkasse true.
        /// The result is ignored and exceptions are dropped.
        /// </summary>
        private void ExtrahiereDateienÜbertragungsFehler(String filename)
        {

            try
            {
                String zipfile = _clientPfad + "\\" + filename;
                int tmpcount = 0;
                string tmpDir = _clientPfad + "\\TMP-" + tmpcount;
                while (Directory.Exists(tmpDir))
                {
                    tmpcount++;
                    tmpDir = _clientPfad + "\\TMP-" + tmpcount;
                }
                if (!Directory.Exists(tmpDir))
                    Directory.CreateDirectory(tmpDir);
                FastZip fastZip = new FastZip();
                if (File.Exists(zipfile))
                {
                    fastZip.ExtractZip(zipfile, tmpDir, "");
                    File.Delete(zipfile);
                    MoveFilesFromSourceToDest(tmpDir, _clientPfad, true);

                }
            }
            catch (Exception ext)
            {

            }


        }

        /// <summary>
        /// The lowercased name of the last .chk file in the source decides where files go. If any
        /// path in the destination contains that name, there is a clash. Without a clash, every
        /// source file moves to the destination. With a clash, isTempkasse true leaves everything
        /// in place and returns true; otherwise the files move to the first free TMPKASSEnnn
        /// folder. An emptied source folder is deleted. Exceptions are logged and return false.
        /// </summary>
        private Boolean MoveFilesFromSourceToDest(string sPath, string dPath, bool isTempkasse)
        {
            try
            {

                string dest = string.Empty;
                bool existFile=true;
                String[] chkfiles = Directory.GetFiles(sPath);
                foreach (String upfile in chkfiles)
                {
                    // The test runs on the full lowercased path. When there are several check
                    // files, the last one listed wins.
                    if (upfile.ToLower().Contains(".chk"))
                    {
                        dest = Path.GetFileName(upfile).ToLower();

                    }

                }
                String[] files = Directory.GetFiles(dPath);
                foreach (String exfile in files)
                {
                    // This is a substring match, so "chku04.chk" also clashes with an existing
                    // "xchku04.chk". A source without any .chk file never clashes.
                    if (dest != string.Empty && exfile.ToLower().Contains(dest))
                    {
                        existFile=false;
                    }
                }
                if (existFile)
                {
                foreach (String newPath in chkfiles)
                    {
                        
                        String destPath = dPath + "\\" + Path.GetFileName(newPath);
                        // File.Move throws if the target name already exists. The catch then
                        // returns false, and files moved before that point stay moved.
                        File.Move(newPath, destPath);
                    }
                    chkfiles = Directory.GetFiles(sPath);
                    if (chkfiles.Length == 0)
                        Directory.Delete(sPath);
                    
                }
                else
                {
                    if (isTempkasse)
                        return true;

                    int tmpcount = 0;

                    // D3 formatting gives TMPKASSE000, TMPKASSE001 and so on. These names are what
                    // the timer and DeleteSpecifiedFiles look for.
                    string tmpDir = _clientPfad + "\\TMPKASSE" + string.Format("{0:D3}", tmpcount);
                    while (Directory.Exists(tmpDir))
                    {
                        tmpcount++;
                        tmpDir = _clientPfad + "\\TMPKASSE" + string.Format("{0:D3}", tmpcount);
                    }
                    if (!Directory.Exists(tmpDir))
                        Directory.CreateDirectory(tmpDir);

                    foreach (String newPath in chkfiles)
                    {

                        String destPath = tmpDir + "\\" + Path.GetFileName(newPath);
                        File.Move(newPath, destPath);
                    }
                    chkfiles = Directory.GetFiles(sPath);
                    if (chkfiles.Length == 0)
                        Directory.Delete(sPath);
                }
                return true;
            }
            catch (Exception ext)
            {
                cWriteLog.WriteLogFile("Client Fehler bei MoveFilesFromSourceToDest: " + ext.Message + " Stack: " + ext.StackTrace);
                return false;
            }
        }




        private void button3_Click(object sender, EventArgs e)
        {
            FileExists();
        }

        /// <summary>
        /// Polling starts only after the form has loaded, so the constructor has finished reading
        /// the settings before the first tick.
        /// </summary>
        private void frmClient_Load(object sender, EventArgs e)
        {
            tmZipFiles.Enabled = true;
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Uploads a fixed local test file under the server name test1.txt. It overwrites the
        /// filepath field that DownloadFile also sets, and it ignores all exceptions.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            /// simple Test datei laden

            try
            {
                IDocumentLibraryService.IDocumentLibraryService proxy = OpenChannel();
                filepath = "c:\\elvorix\\test.txt";
                serverfilepath = "test1.txt";
                byte[] buffer = null;

                using (FileStream fs = new FileStream(filepath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    buffer = new byte[fs.Length];
                    fs.Read(buffer, 0, (int)fs.Length);
                }

                if (buffer != null)
                {
                   proxy.UploadFile(serverfilepath, buffer);
                }
                scf.Close();

                


            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Sends the message through the configured SMTP host on port 587 with SSL and fixed
        /// credentials. A failure is only logged, together with the subject, text and customer
        /// name.
        /// </summary>
        private void SendErrorMail(String subj, String text)
        {
            try
            {
                SmtpClient smtpClient = new SmtpClient(_smtpServer, 587);
                smtpClient.UseDefaultCredentials = false;
                smtpClient.Credentials = new NetworkCredential("monitor.sender@service.example", "<SMTP_PASSWORD>");
                smtpClient.EnableSsl = true;

                System.Net.Mail.MailAddress from = new System.Net.Mail.MailAddress("sender@service.example");
                System.Net.Mail.MailAddress to = new System.Net.Mail.MailAddress("monitor.admin@service.example");
                System.Net.Mail.MailMessage message = new System.Net.Mail.MailMessage(from, to);
                message.Subject = subj;
                message.Body = text;
                smtpClient.Send(message);
            }
            catch (Exception e)
            {
                cWriteLog.WriteLogFile("Fehler beim Senden vom Email: " + subj + " " + text + " "+_kundenname);
            }

        }

        private void button2_Click_1(object sender, EventArgs e)
        {

        }
    }
}
