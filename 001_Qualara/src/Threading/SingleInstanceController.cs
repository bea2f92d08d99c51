using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;

using Qualara.Common;
using Qualara.Config;

namespace Qualara.Threading {
    /// <summary>
    /// Ensures that at most one instance of the calling application exists on any system
    /// (within a particular installation directory)
    /// </summary>
    public class SingleInstanceController : IDisposable {
        private readonly object SyncRoot = new object();

        private static readonly char[] NEWLINE_CHARS = new [] {'\r', '\n'};

        private readonly Guid guid;
        private Form mainForm;
        private bool autoBringToFront;
        private NameValueCollection arguments;
        private bool lenient;
        private readonly string pipeName;

        private FileSystemWatcher watcher;
        private readonly IApplicationArgumentsProvider argsProvider;
        private bool isDisposed;
        // The last write of the control file whose message was received.
        private DateTime receivedWrite;

        /// <summary>
        /// Whether no other process of this application (same module name and file version) is running
        /// </summary>
        public bool AllowNewInstance {
            get {
                // Only processes sharing this process name are candidates, and a match also needs
                // the same module name and file version, so another version of the same executable
                // running at the same time is not counted as a second instance.
                var current = Process.GetCurrentProcess();
                var processes = IsMono ? Process.GetProcesses() : Process.GetProcessesByName(current.ProcessName);
                var currentProgram = ProgramOf(current);
                if (currentProgram.Item1 != null) {
                    foreach (var process in processes) {
                        // The current process is always in the list, so it is skipped by Id or it
                        // would block itself every time.
                        if (process.Id != current.Id && Equals(ProgramOf(process), currentProgram)) {
                            return false;
                        }
                    }
                }
                // When the module name cannot be read, the check gives up and allows the new
                // instance.
                return true;
            }
        }

        private static readonly bool IsMono = Type.GetType("Mono.Runtime") != null;

        /// <summary>
        /// The module name and file version of the program that a process runs. Under Mono the main
        /// module of every other process is the runtime, so the program is the first argument of a
        /// runtime's command line that is not an option (Linux's /proc), read against its directory;
        /// a process of no runtime runs no program.
        /// </summary>
        private static Tuple<string, string> ProgramOf(Process process) {
            try {
                if (!IsMono)
                    return Tuple.Create(process.MainModule?.ModuleName, process.MainModule?.FileVersionInfo?.FileVersion);
                var proc = "/proc/" + process.Id;
                var args = File.ReadAllText(proc + "/cmdline").Split('\0');
                if (!Path.GetFileName(args[0]).StartsWith("mono"))
                    return Tuple.Create<string, string>(null, null);
                var program = args.Skip(1).First(a => !a.StartsWith("-"));
                return Tuple.Create(Path.GetFileName(program), FileVersionInfo.GetVersionInfo(Path.Combine(proc + "/cwd", program)).FileVersion);
            } catch (Exception) when (IsMono) {
                return Tuple.Create<string, string>(null, null);
            }
        }

        /// <summary>
        /// Indicates if this instance shall be brought to front when arguments are receive.
        /// The default value is <code>true</code>
        /// </summary>
        public bool AutoBringToFront {
            get {
                lock (SyncRoot) {
                    return autoBringToFront;
                }
            }
            set {
                lock(SyncRoot) {
                    autoBringToFront = value;
                }
            }
        }

        /// <summary>
        /// Returns a copy of the current arguments (collected after they were received).
        /// Also, assigning arguments produces a copy of the supplied values.
        ///
        /// This is called from the form to get the arguments and adjust its behavior
        /// -- therefore it should be using a copy of an immutable structure
        /// </summary>
        public NameValueCollection Arguments {
            get {
                lock (SyncRoot) {
                    // A fresh copy is returned on each read, so callers can change it without
                    // affecting the stored collection or taking the lock.
                    return new NameValueCollection(arguments);
                }
            }
            set {
                lock(SyncRoot) {
                    // A null assignment stores an empty collection, so the getter never copies
                    // null.
                    arguments = value == null ? new NameValueCollection() : new NameValueCollection(value);
                }
            }
        }

        /// <summary>
        /// If true, errors will be written to trace, but not exceptions will be thrown.
        /// Default value is <code>true</code>
        /// </summary>
        public bool Lenient {
            get {
                lock (SyncRoot) {
                    return lenient;
                }
            }
            set {
                lock (SyncRoot) {
                    lenient = value;
                }
            }
        }

        /// <summary>
        /// Creates an instance controller, sharing arguments received by other instances of this application.
        /// </summary>
        /// <param name="guid">The instance controller's GUID. The GUID must uniquely identify
        /// this installation of the application in the system.
        /// For example, testing and production instances of the same application should hold different GUIDs</param>
        /// <param name="argsProvider">An application's argument provider.</param>
        public SingleInstanceController(Guid guid, IApplicationArgumentsProvider argsProvider) {
            this.guid = guid;
            this.argsProvider = argsProvider;
            // The control file name is derived only from the GUID, so every controller built with
            // the same GUID shares a single file in the temp directory.
            pipeName = GetPipeName(guid);
            AutoBringToFront = true;
            lenient = true;
            arguments = new NameValueCollection();
            watcher = null;
            isDisposed = false;
        }

        /// <summary>
        /// Creates an instance controller, sharing arguments received by other instances of this application.
        /// Same as <code>Controller(new Guid(guid), argsProvider)</code>
        /// </summary>
        /// <param name="guid">The instance controller's GUID. The GUID must uniquely identify
        /// this installation of the application in the system.
        /// For example, testing and production instances of the same application should hold different GUIDs</param>
        /// <param name="argsProvider">An application's argument provider.</param>
        public SingleInstanceController(string guid, IApplicationArgumentsProvider argsProvider)
            : this(new Guid(guid), argsProvider) { }

        private static string GetPipeName(Guid guid) {
            // For example, a GUID of all zeros gives
            // "00000000-0000-0000-0000-000000000000.singleInstance".
            return guid + ".singleInstance";
        }

        /// <summary>
        /// Whether the instance controller with the specified GUID is running.
        /// </summary>
        public static bool IsInstanceRunning(Guid guid) {
            var controlFile = Path.Combine(GetControlFileDir(), GetPipeName(guid));
            // This only checks that the control file exists; a file left behind by a process that
            // ended without Dispose still reports a running instance.
            return File.Exists(controlFile);
        }

        /// <summary>
        /// Whether the instance controller with the specified GUID is running.
        /// Same as <code>IsInstanceRunning(new Guid(guid))</code>
        /// </summary>
        public static bool IsInstanceRunning(string guid) {
            return IsInstanceRunning(new Guid(guid));
        }

        /// <summary>
        /// Event fired when the instance controller receives arguments passed by other instances of this application
        /// Note that if the controller is initialized with a main form,
        /// then the event is fired on the application's main thread.
        ///
        /// Also, note that AutoBringToFront can be used to disable bringing the main form to front.
        /// </summary>
        public event EventHandler<ArgumentsReceivedEventArgs> ArgumentsReceived;

        /// <summary>
        /// Initializes the instance controller based on the application's main form.
        /// If the main form is created in the application's main thread,
        /// event handlers of the controller are executed on the application's main thread.
        /// </summary>
        /// <param name="newMainForm">The application's main form</param>
        public void Initialize(Form newMainForm) {
            lock (SyncRoot) {
                mainForm = newMainForm;
                // The server starts only once the form loads, so its handle exists when received
                // arguments are marshalled to the UI thread.
                mainForm.Load += (s, e) => {
                    // start my server
                    if (AllowNewInstance) {
                        // The first instance writes its own startup arguments to its own control
                        // file, so they arrive through the same Changed path as arguments from
                        // later launches.
                        StartServer();
                        // send the arguments of the first instance
                        var args = argsProvider.GetApplicationArguments();
                        if (args.Count > 0) {
                            SendArguments(ArgumentUtils.ToQueryString(args));
                        }
                    }
                };
            }
        }

        /// <summary>
        /// Sends the arguments to a potentially running instance of this application, in the background
        /// Safe to use from the UI thread, since it spawns a worker thread.
        /// </summary>
        /// <param name="args">Arguments to send</param>
        public void SendArgumentsAsync(NameValueCollection args) {
            // The worker is never disposed or cancelled; its completion only logs to the console.
            var backgroundWorker = new BackgroundWorker() {WorkerSupportsCancellation = false, WorkerReportsProgress = false};

            backgroundWorker.DoWork += (s, e) => {
                var argAsString = (string) e.Argument;
                DoSendArguments(argAsString);
                e.Result = argAsString;
            };

            backgroundWorker.RunWorkerCompleted += (s, e) => {
                Console.WriteLine(@"Sent arguments: " + e.Result);
            };

            backgroundWorker.RunWorkerAsync(ArgumentUtils.ToQueryString(args));
        }

        /// <summary>
        /// Sends the arguments to a potentially running instance of this application.
        /// If the controller has not been initialized, or is initialized without a main form
        /// this method will block until the transfer completes.
        /// </summary>
        /// <param name="args">Arguments to send</param>
        public void SendArguments(string args) {
            DoSendArguments(args);
        }

        /// <summary>
        /// Sends the supplied arguments to a potentially running instance of this application
        /// and sets <code>IsDisposed</code> to true.
        /// Can be used in the copy instance of the application (a single instance that's done its work).
        /// 
        /// Note that, as opposed to other methods, once this method is called, the instance will
        /// not receive any passed arguments through the installed <code>ArgumentsReceived</code> event handler.
        /// </summary>
        /// <param name="args">Arguments to send</param>
        public void SendArgumentsAndQuit(string args) {
            SendArguments(args);
            // Marking the controller disposed here makes a later Dispose do nothing, so this
            // instance never stops a watcher or deletes the control file.
            isDisposed = true;
        }

        /// <summary>
        /// Sends this instance's arguments to a potentially running instance of this application.
        /// Arguments are collected using the controller's <code>ArgumentsProvider</code>
        /// If the controller has not been initialized, or is initialized without a main form
        /// this method will block until the transfer completes.
        /// </summary>
        public void SendArguments() {
            DoSendArguments(ArgumentUtils.ToQueryString(argsProvider.GetApplicationArguments()));
        }

        /// <summary>
        /// Sends this instance's arguments to a potentially running instance of this application
        /// and sets <code>IsDisposed</code> to true.
        /// Can be used in the copy instance of the application (a single instance that's done its work).
        ///
        /// Note that, as opposed to other methods, once this method is called, the instance will
        /// not receive any passed arguments through the installed <code>ArgumentsReceived</code> event handler.
        /// </summary>
        public void SendArgumentsAndQuit() {
            SendArguments();
            // Same as above: a later Dispose will not stop any watcher or delete the control file.
            isDisposed = true;
        }

        /// <summary>
        /// Actual worker for SendArguments():
        /// sends the supplied arguments to a potentially running instance of this application
        /// </summary>
        /// <remarks>
        /// Since Arguments is a copied collection, we don't need to lock anything here
        /// </remarks>
        /// <param name="args">Arguments to send</param>
        private void DoSendArguments(string args) {
            // send the arguments to the application through IPC
            try {
                // Note that tried with NamedPipes (binary mode),
                // but there were too many things that could go wrong.
                // So making this file-based: using the common temp dir,
                // control file name based on the named pipe name (which is a GUID).
                using (FileStream fileStream = new FileStream(GetControlFilePath(), FileMode.OpenOrCreate, FileAccess.Write)) {
                    // OpenOrCreate without truncation overwrites from offset zero, so a shorter
                    // message can leave the tail of an older one behind it. The reader stops at
                    // the first empty line, which is why the blank commit line is written.
                    using (StreamWriter writer = new StreamWriter(fileStream)) {
                        writer.WriteLine(args);
                        // write an empty line to "commit"
                        writer.WriteLine();
                        writer.Flush();
                    }
                }
            } catch (Exception ex) {
                ThrowIfNeeded(ex);
            }
        }

        /// <summary>
        /// Internal worker: starts the server listening to arguments passed by
        /// other instances of this application.
        /// </summary>
        private void StartServer() {
            // Repeated calls are ignored, so a second form Load does not add a second watcher.
            if (watcher != null) return;

            // first let's create the control file
            string controlFile = GetControlFilePath();
            // The file is created up front because the watcher raises Changed only for writes to
            // an existing file, and IsInstanceRunning tests for it.
            if (!File.Exists(controlFile)) {
                using (var file = File.CreateText(controlFile)) {
                    file.WriteLine();
                }
            }

            // Due to a bug: https://connect.microsoft.com/VisualStudio/feedback/details/695649/file-system-watcher-still-firing-after-exe-closes
            // I had to re-jig this to use a FileSystemWatcher rather than just locking the binary reader.
            watcher = new FileSystemWatcher(GetControlFileDir(), pipeName);
            watcher.Changed += watcher_Changed;
            watcher.EnableRaisingEvents = true;
        }
        
        private void StopServer() {
            try {
                if (watcher != null) {
                    watcher.Changed -= watcher_Changed;
                    watcher.Dispose();
                    watcher = null;
                }

                // Deleting the file is what makes IsInstanceRunning return false for this GUID
                // afterwards.
                string controlFile = GetControlFilePath();
                if (File.Exists(controlFile)) {
                    File.Delete(controlFile);
                }
            } catch (Exception ex) {
                ThrowIfNeeded(ex);
            }
        }
        
        private void watcher_Changed(object sender, FileSystemEventArgs e) {
            string contents;

            // The name is compared again because the watcher can still report other names to the
            // handler.
            if (!Equals(pipeName, e.Name))
                return;
            try {
                if (File.Exists(e.FullPath)) {
                    NameValueCollection args;
                    var written = File.GetLastWriteTimeUtc(e.FullPath);
                    var builder = new StringBuilder();
                    // A writer may still hold the file open at this point; the resulting IO error
                    // is passed to ThrowIfNeeded, which traces it when Lenient is true.
                    using (var reader = new StreamReader(e.FullPath)) {
                        string line;
                        while ((line = reader.ReadLine()) != null) {
                            line = line.Trim(NEWLINE_CHARS);
                            // Reading stops at the first empty line, the commit marker, so
                            // anything after it in the file is ignored. An empty file gives empty
                            // contents.
                            if (line.Length == 0) break;
                            builder.AppendLine(line);
                        }

                        contents = builder.ToString();

                        args = ArgumentUtils.ParseQueryString(contents);
                    }

                    lock (SyncRoot) {
                        // One send can raise Changed more than once, so a write whose message was
                        // received already is not received again.
                        if (written == receivedWrite) return;
                        receivedWrite = written;
                        // Arguments are replaced, not merged, so only the most recent message is
                        // kept.
                        arguments = args;
                    }

                    if (mainForm != null) {
                        // FileSystemWatcher raises events on a pool thread, so form calls and the
                        // event go through UIThread when a form is set.
                        mainForm.UIThread(() => {
                            // automatically bring to front on any event
                            if (AutoBringToFront) {
                                mainForm.BringToFront();
                                mainForm.Activate();
                            }
                            // trigger event
                            OnArgumentsReceived(new ArgumentsReceivedEventArgs(contents));
                        });
                    } else {
                        // Without a form, handlers run on the watcher's pool thread.
                        OnArgumentsReceived(new ArgumentsReceivedEventArgs(contents));
                    }
                }
            } catch (Exception ex) {
                ThrowIfNeeded(ex);
            }
        }

        /// <summary>
        /// Gets the directory where the control files created by instance controllers are stored.
        /// Currently simply the temp directory.
        /// </summary>
        private static string GetControlFileDir() {
            return Path.GetTempPath();
        }

        /// <summary>
        /// Gets the path of the control file corresponding to this instance controller.
        /// </summary>
        private string GetControlFilePath() {
            return Path.Combine(GetControlFileDir(), pipeName);
        }


        /// <summary>
        /// Raises the <code>ArgumentsReceived</code> event
        /// </summary>
        protected virtual void OnArgumentsReceived(ArgumentsReceivedEventArgs e) {
            this.ArgumentsReceived?.Invoke(this, e);
        }

        /// <summary>
        /// If <code>Lenient</code> is false, rethrows the supplied exception.
        /// Otherwise just writes the trace to the log.
        /// </summary>
        private void ThrowIfNeeded(Exception ex) {
            if (Lenient) {
                Trace.TraceError("Error handling single instance arguments: {0}\n{1}", ex.Message, ex.StackTrace);
            } else {
                // Rethrowing with "throw ex" resets the stack trace. From watcher_Changed this
                // exception is raised on a pool thread.
                throw ex;
            }
        }

        /// <summary>
        /// Essentially stops the server, sets IsDisposed to true
        /// </summary>
        public void Dispose() {
            if (!isDisposed) {
                // The flag is set before StopServer so a second call, including one from the
                // finalizer, does nothing.
                isDisposed = true;
                if (watcher != null) {
                    StopServer();
                }
            }
        }

        /// <summary>
        /// Destructor: if Dispose hasn't been called, will stop the watcher.
        /// </summary>
        ~SingleInstanceController() {
            // This runs on the finalizer thread, so an exception from StopServer here can end the
            // process when Lenient is false.
            if (watcher != null) {
                Trace.TraceError("Use Dispose() for SingleInstanceController");
                Dispose();
            }
        }
    }
    
    /// <summary>
    /// Event args used by SingleInstanceController during arguments receipt
    /// Currently only contains arguments of the actual event
    /// </summary>
    public class ArgumentsReceivedEventArgs : EventArgs {
        /// <summary>
        /// The QueryString received from a different instance of the application
        /// </summary>
        public readonly string Args;

        /// <summary>
        /// Constructor - assigns the <code>Args</code> readonly field
        /// </summary>
        public ArgumentsReceivedEventArgs(string args) {
            Args = args;
        }
    }
}
