/*
 * Backs up, unpacks, copies and removes service folders, and stops, starts and checks services and
 * processes, choosing for each call between a Linux path and a Windows path through
 * RuntimeInformation. On Linux most steps are shell commands run through ShellHelper.Bash, with
 * each path or name wrapped by QuoteForBash. On Windows they go through ServiceController,
 * DotNetZip or cmd via ShellHelper.Cmd. Most public methods log any exception with Serilog and
 * return false or null; ServiceEnabled logs and rethrows, and GetApiVersion does not catch at all.
 * The class holds no state, so its calls need no particular order.
 */
using Ionic.Zip;
using Microsoft.Extensions.Configuration;
using Renrevel.ServiceUpdater.Entities;
using Renrevel.ServiceUpdater.Settings;
using Serilog;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Threading;

namespace Renrevel.ServiceUpdater.Helper
{
    public static class CommandHelper
    {
        /// <summary>
        /// For each name, the folder sourcePath/name is zipped into
        /// destinationPath/name/&lt;CurrentVersion&gt;.zip; for example, sourcePath "/opt/app",
        /// name "api" and version "1.2" give destinationPath/api/1.2.zip. The first failed zip ends
        /// the loop with false and leaves the archives already written; an empty list returns true
        /// without writing anything.
        /// </summary>
        public static bool CreateBackUp(string sourcePath, string destinationPath, JobModel model, List<string> servicesNames)
        {
            try
            {
                if (!Directory.Exists(sourcePath))
                {
                    Log.Error("Catalog " + sourcePath + " does not exist!");
                    return false;
                }
                foreach (var name in servicesNames)
                {
                    var destPath = Path.Combine(destinationPath, name);
                    var sourcePathServ = Path.Combine(sourcePath, name);
                    // The folder gets its permissions only when it is created here; an existing
                    // folder is used as it is.
                    if (!Directory.Exists(destPath))
                    {
                        Directory.CreateDirectory(destPath);
                        SetPermission(destPath);
                        Log.Information("Folder " + destinationPath + " created successfully with permission 777!");
                    }
                    bool isSuccess = ZipFolder(sourcePathServ, destPath, model.CurrentVersion);
                    if(!isSuccess) return false;
                }                
                return true;
            }
            catch (Exception e)
            {
                Log.Error("Error in Creating Services BacUp " + e);
                return false;
            }
        }
        /// <summary>
        /// Writes srcPath into destPath/&lt;zipFileName&gt;.zip and adds the extension itself,
        /// unlike UnzipFolder, which expects the extension in the name it is given.
        /// </summary>
        public static bool ZipFolder(string srcPath, string destPath, string zipFileName)
        {
            try
            {
                var createdZip = Path.Join(destPath, zipFileName + ".zip");
                using var zip = new Ionic.Zip.ZipFile();
                zip.SaveProgress += (object o, SaveProgressEventArgs args) =>
                {
                    // Share of bytes written so far, printed to the console; for example, 512 of
                    // 2048 bytes gives (1/2048)*512*100 = 25.
                    var percentage = (int)((1.00 / args.TotalBytesToTransfer) * args.BytesTransferred * 100.00);
                    Console.WriteLine(percentage);
                };
                zip.UseUnicodeAsNecessary = true;
                zip.AddDirectory(srcPath);
                zip.Save(createdZip);
                return true;
            }
            catch (Exception e)
            {
                Log.Error(e, e.Message);
                return false;
            }
        }
        /// <summary>
        /// zipFileName is joined to srcPath as it stands, so it has to carry its own extension. On
        /// a platform that is neither Linux nor Windows nothing is extracted and true is still
        /// returned.
        /// </summary>
        public static bool UnzipFolder(string srcPath, string destPath, string zipFileName)
        {
            try
            {
                var createdZip = Path.Join(srcPath, zipFileName);

                if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                {
                    Log.Information($"+++++++++++++++Unzip from {createdZip} to {destPath}");
                    // The shell result is not checked, so a failed unzip on Linux still returns
                    // true. -o overwrites existing files, as ExtractAll does on Windows.
                    ShellHelper.Bash($"sudo unzip -o {QuoteForBash(createdZip)} -d {QuoteForBash(destPath)}");
                }
                else if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    using ZipFile zip = ZipFile.Read(createdZip);
                    zip.ParallelDeflateThreshold = -1;
                    Log.Information($"+++++++++++++++Unzip from {createdZip} to {destPath}");
                    zip.ExtractAll(destPath, ExtractExistingFileAction.OverwriteSilently);
                }
                return true;
            }
            catch (Exception e)
            {
                Log.Error(e, e.Message);
                return false;
            }
        }

        /// <summary>
        /// On Linux the item itself is removed; on Windows a file is deleted, and of a folder only
        /// its contents are deleted and the folder stays.
        /// </summary>
        public static bool RemoveFileOrFolder(string pathToDeleteItem)
        {
            // As with unzipping, the Linux shell result is not read, so true only means no
            // exception was thrown; any other platform returns true with nothing removed.
            try
            {
                //remove
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                {
                    ShellHelper.Bash($"sudo rm -r {QuoteForBash(pathToDeleteItem)}");

                }
                else if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    if (File.Exists(pathToDeleteItem)) File.Delete(pathToDeleteItem);
                    else ClearFolder(pathToDeleteItem);
                }
                return true;
            }
            catch (Exception e)
            {
                Log.Error(e, e.Message);
                return false;
            }
        }
        public static bool FileOrDirectoryExists(string name)
        {
            return Directory.Exists(name) || File.Exists(name);
        }
        /// <summary>
        /// Deletes the files first, then empties each subfolder recursively before deleting it,
        /// because DirectoryInfo.Delete without recursion only removes an empty folder. A file or
        /// folder that cannot be deleted is skipped silently and the rest carry on; the folder
        /// passed in is never removed itself.
        /// </summary>
        private static void ClearFolder(string folderName)
        {
            DirectoryInfo dir = new DirectoryInfo(folderName);

            foreach (FileInfo fi in dir.GetFiles())
            {
                try
                {
                    fi.Delete();
                }
                catch (Exception)
                {

                }
            }

            foreach (DirectoryInfo di in dir.GetDirectories())
            {
                ClearFolder(di.FullName);
                try
                {
                    di.Delete();
                }
                catch (Exception)
                {

                }
            }
        }
        /// <summary>
        /// On Linux the path and everything under it get mode 777; Windows returns true without
        /// changing anything; any other platform returns false.
        /// </summary>
        public static bool SetPermission(string path)
        {
            try
            {
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                {
                    ShellHelper.Bash($"sudo chmod -R 777 {QuoteForBash(path)}");
                    return true;
                }
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    return true;
                }
                return false;
            }
            catch (Exception e)
            {
                Log.Error(e, e.Message);
                return false;
            }
        }

        /// <summary>
        /// On Linux it waits a fixed 15 seconds after systemctl stop instead of checking the state.
        /// The closing ServiceEnabled call only adds a log line and does not change the result; if
        /// that call throws, the catch turns it into false.
        /// </summary>
        public static bool DisableService(string serviceName)
        {
            //Can't use the SErvice Controller class for Linux
            //because Linux There is no account's service repository 
            try
            {
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                {
                    ShellHelper.Bash($"sudo systemctl stop {QuoteForBash(serviceName)}");
                    Thread.Sleep(15000); // Need time to stop service                    
                }
                else if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    ServiceController sc = new ServiceController(serviceName);
                    // Stop only sends the request, so the service is waited for, as long as on
                    // Linux; one still not stopped by then throws and the catch returns false.
                    sc.Stop();
                    sc.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(15));
                    Log.Information("Disabling " + serviceName);

                }
                if (!ServiceEnabled(serviceName))
                {
                    Log.Information(serviceName + " has been disabled");
                }
                return true;
            }
            catch (Exception e)
            {
                Log.Error($"DisableService Error - {e}");
                return false;
            }
        }


        /// <summary>
        /// Tells whether the service is running, not whether it is set to start at boot. On Windows
        /// any status but Stopped counts, so StartPending, StopPending or Paused give true. It logs
        /// and rethrows, so callers see every error, including the one for an unknown platform.
        /// </summary>
        public static bool ServiceEnabled(string serviceName)
        {
            try
            {
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                {
                    var checkStatusCommand = $"sudo systemctl is-active {QuoteForBash(serviceName)}";
                    var result = ShellHelper.Bash(checkStatusCommand);
                    // Any output without "inactive" or "failed", including an empty result, counts
                    // as running.
                    bool isEnabled = !result.Contains("inactive") && !result.Contains("failed");
                    if (isEnabled)
                    {
                        Log.Information(serviceName + " is enabled");
                        return true;
                    }
                    Log.Information(serviceName + " is disabled");
                    return false;
                }
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    var scontroller = new ServiceController(serviceName);
                    if (scontroller.Status != ServiceControllerStatus.Stopped) { return true; }
                    return false;
                }
                throw new Exception("Cannot determine operating system!");
            }
            catch (Exception e)
            {
                Log.Error(e, e.Message);
                throw;
            }
        }

        /// <summary>
        /// Returns true whenever no exception occurs, whether or not a process matched; the command
        /// output is only logged. On Linux pkill -f matches the pattern against the full command
        /// line, so any process whose arguments contain the name is killed; on Windows taskkill /F
        /// forcibly ends processes with that image name.
        /// </summary>
        public static bool StopProcesses(string processName)
        {
            //Can't use the Process Controller class for Linux
            //because Process list in Linux has more than 300 determing processes
            try
            {
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                {
                    var command = "pkill -f " + QuoteForBash(processName);
                    var log = ShellHelper.Bash(command);
                    Log.Information("Stop process " + processName + ": " + log);
                }
                else if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    var command = "taskkill /IM \"" + processName + "\" /F";
                    var log = ShellHelper.Cmd(command, true);
                    Log.Information("Stop process " + processName + ": " + log);
                }
                return true;
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
                return false;
            }
        }

        public static bool ProcessesRunning(string processName)
        {
            try
            {
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    // find /i matches the name case-insensitively anywhere in the tasklist lines,
                    // so "api" also matches "myapi.exe"; its exit code decides whether RUNNING or
                    // STOPPED. is echoed.
                    var command = "tasklist /fo list | find /i \"" + processName + "\" && echo RUNNING || echo STOPPED.";
                    var isRunning = ShellHelper.Cmd(command, false);
                    if (isRunning.Contains("RUNNING"))
                    {
                        Log.Information(processName + " is Running");
                        return true;
                    }
                    Log.Information(processName + " is Stopped");
                    return false;
                }
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                {
                    // -f matches the whole command line, as pkill in StopProcesses does; pgrep
                    // prints the ids it finds and nothing when none runs.
                    var isRunning = ShellHelper.Bash("pgrep -f " + QuoteForBash(processName));
                    if (!string.IsNullOrWhiteSpace(isRunning))
                    {
                        Log.Information(processName + " is Running");
                        return true;
                    }
                    Log.Information(processName + " is Stopped");
                    return false;
                }
                // Caught just below, so an unknown platform yields false with the error logged.
                throw new Exception("Cannot determine operating system!");
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
                return false;
            }
        }

        public static string CheckDllVersion(string dllPath, string dllNane)
        {
            try
            {
                var path = Path.Join(dllPath, dllNane);
                var version = GetApiVersion(path);
                return version.ToString();
            }
            catch (Exception ex)
            {
                Log.Error(ex, ex.Message);
                return null;
            }
        }
        /// <summary>
        /// GetAssemblyName reads the identity from the file without loading the assembly for use,
        /// and any exception passes to the caller.
        /// </summary>
        public static Version GetApiVersion(string path)
        {
            var assemblyName = AssemblyName.GetAssemblyName(path);
            Log.Information($"Assembly version is - {assemblyName}");

            var v = assemblyName.Version;
            Log.Information($"API verion is - {v}");
            return v;
        }
        /// <summary>
        /// Services are handled one at a time. The first one ServiceExist cannot find returns
        /// false, and the services before it stay started. The final ServiceEnabled check only
        /// logs, so a service that fails to start still leaves the result true, while an exception
        /// from that check returns false.
        /// </summary>
        public static bool EnableServices(List<string> services)
        {
            try
            {
                foreach (var serviceName in services)
                {
                    if (!ServiceExist(serviceName))
                    {
                        Log.Error("Service " + serviceName + " from update has NOT been enabled");
                        return false;
                    }


                    // The service is started and then enabled so it also starts at boot; on
                    // Windows the start type is set to automatic before the start.
                    if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                    {
                        ShellHelper.Bash($"sudo systemctl start {QuoteForBash(serviceName)}");
                        ShellHelper.Bash($"sudo systemctl enable {QuoteForBash(serviceName)}");
                    }
                    else if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                    {
                        ShellHelper.Cmd($"sc config \"{serviceName}\" start=auto", false);
                        ShellHelper.Cmd($"sc start \"{serviceName}\"", false);
                    }

                    if (ServiceEnabled(serviceName))
                    {
                        Log.Information("Service " + serviceName + " from update has been enabled");
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error("Service from update has NOT been enabled EXCEPTION " + e);
                return false;
            }
            return true;
        }
        /// <summary>
        /// On Linux the name has to match a unit file name directly under /etc/systemd/system, so
        /// units installed elsewhere are not found. On Windows, reading DisplayName throws for a
        /// service that is not installed, and the catch turns that into false.
        /// </summary>
        public static bool ServiceExist(string serviceName)
        {
            try
            {
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
                {
                    var isExist = File.Exists("/etc/systemd/system/" + serviceName);
                    if (isExist) return true;
                }
                else if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    var scontroller = new ServiceController(serviceName);
                    string s = scontroller.DisplayName;
                    return true;
                }
                return false;
            }
            catch (Exception e)
            {
                Log.Error(e, e.Message);
                return false;
            }
        }

        public static bool CopyFilesCommand(string fromPath, string toPath, JobModel model)
        {
            try
            {
                Log.Information("WORKING DIRECTORY COPY");
                Log.Information(ShellHelper.Bash("sudo pwd"));
                ShellHelper.Bash($"sudo cp -r {QuoteForBash(Path.Join(fromPath, model.UpdateVersion))}/* {QuoteForBash(toPath)}");
                return true;
            }
            catch (Exception e)
            {
                Log.Error(e, e.Message);
                return false;
            }
        }

        /// <summary>
        /// Recursive managed copy of sourceDirectory into targetDirectory. It overwrites files of
        /// the same name and keeps target files that the source lacks.
        /// </summary>
        public static bool CopyFiles(string sourceDirectory, string targetDirectory)
        {
            try
            {
                Log.Information("WORKING DIRECTORY COPY");
                var diSource = new DirectoryInfo(sourceDirectory);
                var diTarget = new DirectoryInfo(targetDirectory);

                CopyAll(diSource, diTarget);
                return true;
            }
            catch (Exception e)
            {
                Log.Error(e, e.Message);
                return false;
            }
        }

        /// <summary>
        /// The result of SetPermission is ignored, so true only says that the folder exists.
        /// </summary>
        public static bool CreateFolderIfNotExist(string path)
        {
            try
            {
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                    SetPermission(path);
                }
                return true;
            }
            catch (Exception e)
            {
                Log.Error(e, e.Message);
                return false;
            }
        }

        /// <summary>
        /// CreateDirectory does nothing when the folder already exists, so copying into an existing
        /// target merges into it.
        /// </summary>
        private static void CopyAll(DirectoryInfo source, DirectoryInfo target)
        {
            try
            {
                Directory.CreateDirectory(target.FullName);

                // Copy each file into the new directory.
                foreach (FileInfo fi in source.GetFiles())
                {
                    Console.WriteLine(@"Copying {0}\{1}", target.FullName, fi.Name);
                    fi.CopyTo(Path.Combine(target.FullName, fi.Name), true);
                }

                // Copy each subdirectory using recursion.
                foreach (DirectoryInfo diSourceSubDir in source.GetDirectories())
                {
                    var nextTargetSubDir =
                        target.CreateSubdirectory(diSourceSubDir.Name);
                    CopyAll(diSourceSubDir, nextTargetSubDir);
                }
            }
            catch (Exception e)
            {

                // Rethrown, so CopyFiles returns false after a partial copy.
                Log.Error(e, e.Message);
                throw;
            }
        }

        /// <summary>
        /// Wraps the value in single quotes so bash takes it as one literal word, with no expansion
        /// of $, spaces or globs. Each embedded quote becomes '\'' (close, escaped quote, reopen),
        /// so it's becomes 'it'\''s', and null becomes ''.
        /// </summary>
        private static string QuoteForBash(string value)
        {
            return "'" + (value ?? string.Empty).Replace("'", "'\\''") + "'";
        }
    }
}
