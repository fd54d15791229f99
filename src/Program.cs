/*
 * Starts the WinForms client unless another process with the same name is already running. A third
 * argument of "1" skips that check. With arguments, the first goes to the form as the client
 * number and the optional second as the working path. Without arguments the parameterless form is
 * shown.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;

namespace DocumentLibraryClient
{
    static class Program
    {
        [STAThread]
        static void Main(String[] args)
        {
            Boolean overridePI = false;
            if (args.Length == 3)
            {
                // Only an exact "1" after trimming counts. Any other third argument keeps the
                // single-instance check active.
                if (args[2].Trim() == "1")
                    overridePI = true;
            }
            if (havePrevInstance() && (!overridePI))
            {

            }
            else
            {

                if (args.Length > 0)
                {
                    Application.EnableVisualStyles();
                    Application.SetCompatibleTextRenderingDefault(false);
                    Application.Run(new frmClient(args[0], args.Length > 1 ? args[1] : String.Empty));
                }
                else
                {
                    Application.EnableVisualStyles();
                    Application.SetCompatibleTextRenderingDefault(false);
                    Application.Run(new frmClient());



                }
            }
  }
   public static bool havePrevInstance()
        {
            try
            {
                // The list includes the current process, so a count above one means another copy
                // is running.
                Process[] processes = Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName);

                if (processes.Length > 1)
                {  // app is allready started
                    return true;

                }
                return false;
            }
            catch (Exception ext)
            {
                // If the processes cannot be listed, startup goes ahead as if no other copy
                // exists.
                return false;

            }
        }

        
    }
}
