/*
 * Launches commands on behalf of a small set of signed parent programs, either installing or
 * removing the service or running a command. Main hands the arguments to TvsuCommandLauncherMain,
 * which first checks the parent process by file name and Authenticode signature. It then
 * dispatches on the first argument: /i and /u run installUtil (or sc.exe on Vista) through
 * InstallService, and /execute joins all arguments and passes them to ExecuteCommandLine. That
 * method either sends the command to the service over the SUPipeServer named pipe and reads back
 * an exit code, or runs it in-process through ClientExecutor. A named mutex, held in a static
 * field from CreateCommandLauncherMutex until ReleaseCommandLauncherMutex, lets only one pipe
 * request run at a time across processes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Diagnostics;
using System.Management;
using Microsoft.Win32;
using Tvsu.Service.Common.NamedPipes;
using Tvsu.Service.Common.InterProcessComm;
using Tvsu.Service.Common.Util;
using Tvsu.Service.Common.CommandExecutor;
using Tvsu.Service.Client.CommandExecutor;
using System.ServiceProcess;
using System.Security.Cryptography.X509Certificates;
using System.Runtime.InteropServices;

namespace Tvsu.Service.Client
{
    public class CommandLauncher
    {
        /// <summary>
        /// Shared path of the installUtil.exe in use; SearchForDotNetFramework writes it as it
        /// probes, and the install and uninstall branches assign its result again.
        /// </summary>
        static string installUtil = null;
        private const string subKey = "SOFTWARE\\Microsoft\\.NETFramework";
        private const string TVSU_SERVICE_FILE = "SUService.exe";
        /// <summary>
        /// Relative to the framework InstallRoot folder read from the registry; the 2.0 folder is
        /// tried before the 4.0 one.
        /// </summary>
        private const string INSTALL_UTIL_FILE2_0 = "v2.0.50727\\installUtil.exe";
        private const string INSTALL_UTIL_FILE4_0 = "v4.0.30319\\installUtil.exe";
        private const string KEY_NAME = "InstallRoot";
        private const string INSTALL = "/i";
        private const string UNINSTALL = "/u";
        private const string EXECUTE = "/execute";
        private const string SERVICENAME = "suservice";
        private const string STOP = "stop";
        private const string DELETE = "delete";
        private const string SERVICE_CONTROLLER_FILE = "sc.exe";
        private const string DIR = "/directory";
        private const string ARGUMENTS = "/arguments";
        private const string INSTALL_TYPE = "/type";
        private const string SECURITY_CODE = " /securitycode ";
        private const int lengthOfSecurityCode = 40;
        /// <summary>
        /// Holds the named mutex only while a pipe request is in flight; null at any other time, so
        /// ReleaseCommandLauncherMutex knows whether there is anything to release.
        /// </summary>
        static Mutex commandLauncherMutex = null;
        /// <summary>
        /// File names the parent process may have; the match is exact and case-sensitive because
        /// List.Contains compares strings ordinally.
        /// </summary>
        private static List<string> listValidApps = new List<string>() { "Tvsukernel.exe", "susetsched.exe", "tvsu.exe", "tvsuShim.exe" };

        private CommandLauncher()
        {

        }

        [STAThread]
        public static int Main(string[] args)
        {
            // Stays 0 if TvsuCommandLauncherMain throws, so an escaping exception shows up to the
            // caller as exit code 0.
            int exitCode = 0;
            try
            {
                exitCode = TvsuCommandLauncherMain(args);
            }
            catch (Exception) { }
            return exitCode;
        }

        /// <summary>
        /// This is the internal main function.
        /// </summary>
        /// <param name="args">System arguments</param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static int TvsuCommandLauncherMain(string[] args)
        {
            try
            {
                // Registered before any other work, so an exception that escapes on any thread
                // ends the process through UnhandledExceptionTrapper.
                AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(UnhandledExceptionTrapper);

                // The caller check runs before the arguments are read, so a rejected parent gets
                // -1 even when it passes no arguments.
                if (!CheckValidity())
                {
                    ServiceLogger.Instance.Severe("Invalid application call, TvsuCommandLauncher will exit!");
                    return -1;
                }

                if (args.Length == 0)
                {
                    return -1;
                }

                // Exit codes: -1 for a rejected caller or no arguments, -2 when installUtil is
                // missing or the service cannot be stopped, the child or service exit code on
                // success, and int.MinValue for an unknown first argument or any caught exception.
                string arg0 = args[0];

                if (arg0.Equals(INSTALL))
                {
                    installUtil = SearchForDotNetFramework();
                    // The install argument passed to installUtil is just the service file name, so
                    // it is resolved against the current working directory.
                    return FileExists(installUtil) ? InstallService(installUtil, TVSU_SERVICE_FILE) : -2;
                }
                else if (arg0.Equals(UNINSTALL))
                {
                    if (!Tvsu.Service.Common.Util.Environment.IsWindowsVista)
                    {
                        installUtil = SearchForDotNetFramework();
                        // Uninstall passes "/u SUService.exe" as the argument string, so
                        // installUtil receives the flag before the file name.
                        return FileExists(installUtil) ? InstallService(installUtil, (UNINSTALL + " " + TVSU_SERVICE_FILE)) : -2;
                    }
                    else
                    {
                        // For Windows Vista we stop and delete the suservice service
                        try
                        {
                            // InstallService returns int.MinValue only when sc.exe could not be
                            // run, so any exit code from "sc stop", even a nonzero one, lets the
                            // delete step go ahead.
                            if (InstallService(SERVICE_CONTROLLER_FILE, (STOP + " " + SERVICENAME)) != int.MinValue)
                            {
                                return InstallService(SERVICE_CONTROLLER_FILE, (DELETE + " " + SERVICENAME));
                            }
                            else
                            {
                                ServiceLogger.Instance.Severe("Error when uninstallation: Can not stop the service.");
                                return -2;
                            }
                        }
                        catch (Exception exc)
                        {
                            // After this is logged, control falls through to the final return, so
                            // the caller receives int.MinValue.
                            ServiceLogger.Instance.Severe("Error in uninstallation", exc);
                        }
                    }
                }
                else if (arg0.Equals(EXECUTE))
                {
                    // The joined command still begins with "/execute", because every argument
                    // including the first is kept.
                    return ExecuteCommandLine(BuildCommandLine(args));
                }

            }
            catch (Exception exc)
            {
                ServiceLogger.Instance.Severe("Error launching command", exc);
            }
            return int.MinValue;
        }

        private static void UnhandledExceptionTrapper(object sender, UnhandledExceptionEventArgs e)
        {
            // Exits with code 0 whatever the exception was, so an unhandled failure is not
            // reported through the exit code.
            System.Environment.Exit(0);
        }

        /// <summary>
        /// This method builds the command line.
        /// For example: suexec /execute -type rebootrepair
        /// </summary>
        /// <param name="arguments">arguments provided by the caller</param>
        /// <returns>string command line (e.g a plugin with parameters)</returns>
        private static string BuildCommandLine(string[] arguments)
        {

            string command = "";

            for (int i = 0; i < arguments.Length; i++)
            {
                // Each argument gets a trailing space; for example {"/execute", "-type", "x"}
                // builds "/execute -type x " before the last space is removed.
                command += (arguments[i] + " ");
            }
            // Safe only because the caller has already rejected an empty argument array; with no
            // arguments the string would be empty and Remove(-1, 1) would throw.
            return command.Remove(command.Length - 1, 1);
        }

        private static bool FileExists(string file)
        {
            FileInfo info = new FileInfo(file);

            return info.Exists;
        }

        private static string SearchForDotNetFramework()
        {
            // With InstallRoot set to, for example, "<root>\", this probes
            // "<root>\v2.0.50727\installUtil.exe"; an unreadable key leaves only the relative
            // part.
            installUtil = ReadRegKey(KEY_NAME) + INSTALL_UTIL_FILE2_0;
            if (FileExists(installUtil))
            {
                return installUtil;
            }

            installUtil = ReadRegKey(KEY_NAME) + INSTALL_UTIL_FILE4_0;
            if (FileExists(installUtil))
            {
                return installUtil;
            }

            // An empty result means neither framework folder holds installUtil.exe.
            return "";
        }


        /// <summary>
        /// This function takes care of creating a proxy object for
        /// a plug-in token, it will try to run as under the administrator
        /// user context, is the user is not an administrator it will
        /// forward the request to the local service.
        /// </summary>
        /// <param name="command">plug-in token</param>
        /// <returns>process's exit code</returns>
        private static int ExecuteCommandLine(string command)
        {
            int exitCode = int.MinValue;

            DateTime dtBegin = DateTime.Now;

            // Checked first, so a command that ends with the VistaAdmin marker goes to the service
            // even when the user is an administrator.
            if (command.EndsWith("VistaAdmin"))
            {
                ServiceLogger.Instance.Info("The current user is a Vista Administrator, the request will be handled by suservice -System context-");
                IInterProcessConnection pipe = null;
                try
                {

                    // Waits for the service before taking the mutex, so a slow service start does
                    // not hold up other launcher instances.
                    WaitForService();

                    CreateCommandLauncherMutex(command);

                    // Cuts the last space and the ten characters after it; for example "/execute
                    // -type x VistaAdmin" becomes "/execute -type x". This assumes the marker is
                    // the final argument.
                    command = command.Remove(command.LastIndexOf(" "), 11);

                    pipe = new ClientPipeConnection("SUPipeServer", ".");
                    pipe.Connect();
                    // One request per connection: the command is written and the service's single
                    // reply is its exit code as text.
                    pipe.Write(command);

                    // read the exit code of the process
                    exitCode = int.Parse(pipe.Read());
                    pipe.Close();
                }
                catch (Exception exc)
                {
                    if (pipe != null)
                    {
                        // Dispose happens only on failure; on success the pipe has already been
                        // closed.
                        pipe.Dispose();
                    }
                    ServiceLogger.Instance.Severe("Error executing command(VistaAdmin-after a call to suservice): ", exc);
                }
                finally
                {
                    // Runs on success and failure alike, so a later launcher instance waiting on
                    // the mutex is not blocked.
                    ReleaseCommandLauncherMutex();
                }
            }
            // User isn't an administrator or called us with command SU to open help:
            // we'll forward the request to the local service
            else if (!Tvsu.Service.Common.Util.Environment.IsAdministrator || command.Contains("SystemUpdateHelp.chm"))
            {
                ServiceLogger.Instance.Info("The current user is a limited user, the request will be handled by suservice -System context-");
                IInterProcessConnection pipe = null;
                try
                {
                    WaitForService();

                    CreateCommandLauncherMutex(command);

                    pipe = new ClientPipeConnection("SUPipeServer", ".");
                    pipe.Connect();
                    pipe.Write(command);

                    // read the exit code of the process
                    exitCode = int.Parse(pipe.Read());
                    pipe.Close();
                }
                catch (Exception exc)
                {
                    if (pipe != null)
                    {
                        pipe.Dispose();
                    }
                    ServiceLogger.Instance.Severe("Error executing command(Limited user-after a call to suservice): ", exc);
                }
                finally
                {
                    ReleaseCommandLauncherMutex();
                }
            }
            else
            {
                ServiceLogger.Instance.Info("The current user is an administrator, we'll install under the administrator context");
                try
                {
                    // Administrators who did not ask for VistaAdmin run the command in this
                    // process, with no pipe and no mutex.
                    Executor commandExecutor = ClientExecutor.Instance(command);

                    // Execute returns its result as a string, which must parse as an int;
                    // otherwise the catch logs it and exitCode stays int.MinValue.
                    exitCode = int.Parse(commandExecutor.Execute());
                }
                catch (Exception exc)
                {
                    ServiceLogger.Instance.Severe("Error executing command(under Administrator context in TvsuCommandLauncher): " + command, exc);
                }
            }

            // The duration is measured from entry to this method, so it includes waiting for the
            // service and for the mutex.
            ServiceLogger.Instance.Info("Command execution duration was: " + (long)DateTime.Now.Subtract(dtBegin).TotalMilliseconds + " Miliseconds");
            return exitCode;
        }

        private static void CreateCommandLauncherMutex(string cmd)
        {
            // Commands naming uacsdk.exe skip the mutex and only pause one second, leaving the
            // field null so the release does nothing.
            if (cmd.IndexOf("uacsdk.exe") != -1)
            {
                Thread.Sleep(1000);
                return;
            }
            try
            {
                bool createdNew;
                // Asks for ownership at creation; if another process already owns the mutex,
                // createdNew is false and ownership has not been granted yet.
                commandLauncherMutex = new Mutex(true, "TvsuCommandLauncher", out createdNew);
                if (!createdNew)
                {
                    // Blocks with no timeout until the other launcher releases the mutex.
                    commandLauncherMutex.WaitOne();
                }
            }
            catch (Exception exc)
            {
                // A failure is only logged, and the request continues without the mutex.
                ServiceLogger.Instance.Severe("CreateCommandLauncherMutex exception:" + exc.Message);
            }
        }

        private static void ReleaseCommandLauncherMutex()
        {
            try
            {
                if (commandLauncherMutex != null)
                {
                    // ReleaseMutex must run on the thread that acquired it; here both calls happen
                    // on the main thread.
                    commandLauncherMutex.ReleaseMutex();
                    commandLauncherMutex = null;
                }
            }
            catch (Exception exc)
            {
                ServiceLogger.Instance.Severe("ReleaseCommandLauncherMutex exception:" + exc.Message);
            }
        }

        private static void WaitForService()
        {
            using (ServiceController sc = new ServiceController("SUService", "."))
            {
                // Throws if the service is not running within five minutes; the calling branch
                // catches that and returns int.MinValue.
                sc.WaitForStatus(ServiceControllerStatus.Running, new TimeSpan(0, 5, 0));
            }
        }

        private static string ReadRegKey(string keyName)
        {
            string returns = "";
            try
            {
                using (RegistryKey frameworkKey = Registry.LocalMachine.OpenSubKey(subKey))
                {
                    if (frameworkKey == null)
                    {
                        // A missing framework key gives "", so the caller only probes the relative
                        // installUtil paths.
                        return returns;
                    }
                    // A missing InstallRoot value makes GetValue return null, so ToString throws;
                    // the catch logs it and the method returns "".
                    returns = frameworkKey.GetValue(keyName).ToString();
                }
                ServiceLogger.Instance.Info("Reading registry " + keyName);
            }
            catch (Exception exc)
            {
                ServiceLogger.Instance.Severe("Error reading registry key: " + keyName, exc);
            }
            return returns;
        }

        /// <summary>
        /// Runs the given command hidden and waits for it to finish
        /// </summary>
        /// <returns>service install exit code</returns>
        private static int InstallService(String cmd, String args)
        {
            int exitCode = int.MinValue;
            try
            {

                using (Process p = new Process())
                {
                    ProcessStartInfo startInfo = new ProcessStartInfo(cmd, args);
                    // Runs hidden, so neither installUtil nor sc.exe shows a console window to the
                    // user.
                    startInfo.WindowStyle = ProcessWindowStyle.Hidden;

                    p.StartInfo = startInfo;
                    p.Start();

                    // WaitForExit with no timeout blocks until the process ends, so the loop
                    // normally runs once.
                    while (!p.HasExited)
                    {
                        p.WaitForExit();
                    }
                    // Read before Close, because the exit code is no longer available after the
                    // process object is closed.
                    exitCode = p.ExitCode;

                    p.Close();
                }
                ServiceLogger.Instance.Info("service install return code:" + exitCode);


            }
            catch (Exception exc)
            {
                // The only failure signal is the int.MinValue return, which callers such as the
                // Vista uninstall branch test for.
                ServiceLogger.Instance.Severe("Error installing service", exc);
            }


            return exitCode;
        }

        private static int GetParentProcessID()
        {
            int parentPID = 0;
            // The parent is found by asking WMI for the Win32_Process row whose handle equals this
            // process ID and reading its ParentProcessId.
            int myPID = Process.GetCurrentProcess().Id;
            try
            {
                using (ManagementObjectSearcher mgmtSearcher = new ManagementObjectSearcher("Select * from win32_process where handle=" + myPID))
                if (mgmtSearcher != null)
                {
                    using (ManagementObjectCollection processCollection = mgmtSearcher.Get())
                    if (processCollection != null)
                    {
                        foreach (ManagementObject mgmtObject in processCollection)
                        {
                            if (mgmtObject["ParentProcessId"] != null)
                            {
                                // Takes the first row that has a parent ID; if none is found or
                                // parsing fails, 0 is returned.
                                Int32.TryParse(mgmtObject["ParentProcessId"].ToString(), out parentPID);
                                break;
                            }
                        }

                    }
                }
            }
            catch (Exception) { }
            // Query failures are swallowed, so the caller sees 0 and the lookup that follows
            // decides the outcome.
            return parentPID;
        }
        
        private static bool CheckValidity()
        {
            try
            {
                // Any exception here, such as a parent that has exited or a module that cannot be
                // read, goes to the outer catch and the result is false.
                Process parentApp = Process.GetProcessById(GetParentProcessID());
                if (parentApp != null)
                {
                    string parentModuleFile = parentApp.MainModule.FileName;
                    string parentAppFileName = Path.GetFileName(parentModuleFile);
                    // The name check runs first, so the more costly signature checks apply only to
                    // parents on the allowed list.
                    if (!listValidApps.Contains(parentAppFileName))
                    {
                        ServiceLogger.Instance.Severe("Invalid application try to launch TvsuCommandLauncher!:" + parentAppFileName);
                        return false;
                    }

                    //Check DigitalSignature
                    bool digitalSignatureChecked = false;

                    X509Certificate cert;
                    try
                    {
                        cert = X509Certificate.CreateFromSignedFile(parentModuleFile);
                        // All three must hold: the signer subject contains the expected CN text,
                        // the certificate chain builds, and WinVerifyTrust accepts the file
                        // itself.
                        if (cert.Subject.Contains("CN=\"Evritra Information Products (Shenzhen) Co.,Ltd\"") && IsCertificateChainValid(new X509Certificate2(cert))
                            && IsFileSignatureValid(parentModuleFile))
                        {
                            digitalSignatureChecked = true;
                        }
                    }
                    catch (Exception) { }

                    // A throw from CreateFromSignedFile (for example an unsigned file) or from
                    // either check leaves the flag false.
                    if (digitalSignatureChecked == false)
                    {
                        ServiceLogger.Instance.Severe("Digital signature validation failed!");
                        return false;
                    }

                    return true;
                }
            }
            catch(Exception exc)
            {
                ServiceLogger.Instance.Severe("CheckValidity exception!" + exc.Message);
            }

            return false;

        }

        private static bool IsCertificateChainValid(X509Certificate2 certificate)
        {
            X509Chain chain = new X509Chain();
            // Revocation is checked online, but an unknown revocation status at any level is
            // ignored, as is an expired certificate, so only a known revocation or a chain fault
            // fails the build.
            chain.ChainPolicy.RevocationMode = X509RevocationMode.Online;
            chain.ChainPolicy.VerificationFlags = X509VerificationFlags.IgnoreNotTimeValid
                | X509VerificationFlags.IgnoreEndRevocationUnknown
                | X509VerificationFlags.IgnoreCertificateAuthorityRevocationUnknown
                | X509VerificationFlags.IgnoreRootRevocationUnknown
                | X509VerificationFlags.IgnoreCtlSignerRevocationUnknown;
            return chain.Build(certificate);
        }

        /// <summary>
        /// Verifies the file's Authenticode signature against the file's contents, so a copied
        /// signature block on a changed file is refused.
        /// </summary>
        private static bool IsFileSignatureValid(string file)
        {
            // Builds the WINTRUST_FILE_INFO and WINTRUST_DATA structures; the file info is
            // marshaled into unmanaged memory that WinTrustData points to.
            WinTrustFileInfo fileInfo = new WinTrustFileInfo();
            fileInfo.cbStruct = Marshal.SizeOf(typeof(WinTrustFileInfo));
            fileInfo.pcwszFilePath = file;
            WinTrustData data = new WinTrustData();
            data.cbStruct = Marshal.SizeOf(typeof(WinTrustData));
            data.dwUIChoice = WTD_UI_NONE;
            data.dwUnionChoice = WTD_CHOICE_FILE;
            data.pFile = Marshal.AllocHGlobal(fileInfo.cbStruct);
            try
            {
                // false because the freshly allocated block holds no earlier structure to free.
                Marshal.StructureToPtr(fileInfo, data.pFile, false);
                // WinVerifyTrust returns 0 only when the signature is trusted; any other value,
                // including an error code, counts as not valid.
                return WinVerifyTrust(IntPtr.Zero, WINTRUST_ACTION_GENERIC_VERIFY_V2, ref data) == 0;
            }
            finally
            {
                // DestroyStructure frees the marshaled path string inside the block before
                // FreeHGlobal frees the block itself.
                Marshal.DestroyStructure(data.pFile, typeof(WinTrustFileInfo));
                Marshal.FreeHGlobal(data.pFile);
            }
        }

        /// <summary>
        /// WinTrust values: no UI may be shown, and the union member in use is the file info.
        /// </summary>
        private const int WTD_UI_NONE = 2;
        private const int WTD_CHOICE_FILE = 1;
        private static readonly Guid WINTRUST_ACTION_GENERIC_VERIFY_V2 = new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE");

        /// <summary>
        /// Field order and types must match the native WINTRUST_FILE_INFO layout, because the
        /// structure is copied to unmanaged memory by position.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct WinTrustFileInfo
        {
            public int cbStruct;
            public string pcwszFilePath;
            public IntPtr hFile;
            public IntPtr pgKnownSubject;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct WinTrustData
        {
            public int cbStruct;
            public IntPtr pPolicyCallbackData;
            public IntPtr pSIPClientData;
            public int dwUIChoice;
            public int fdwRevocationChecks;
            public int dwUnionChoice;
            public IntPtr pFile;
            public int dwStateAction;
            public IntPtr hWVTStateData;
            public IntPtr pwszURLReference;
            public int dwProvFlags;
            public int dwUIContext;
        }

        [DllImport("wintrust.dll", CharSet = CharSet.Unicode)]
        private static extern int WinVerifyTrust(IntPtr hwnd, [MarshalAs(UnmanagedType.LPStruct)] Guid pgActionID, ref WinTrustData pWVTData);

    }
}
