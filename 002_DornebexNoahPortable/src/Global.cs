using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Configuration;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using Dornebex.Noah.Portable.NoahFilesService;
using Dornebex.Noah.Portable.NoahWebService;
using Dornebex.Noah.Portable.Tools;
using Dornebex.Velnelin.BluetoothServices;
using Directory = System.IO.Directory;

namespace Dornebex.Noah.Portable
{
    /// <summary>
    /// What the whole program shares: the service connection, the session (User, Company), the
    /// thread pool and scheduler, the cache, the log and small helpers. App's start-up sets the
    /// parts that need the running application (Dispatcher, ApplicationDirectory, the connection
    /// testers, the Bluetooth listener) and starts the thread pool.
    /// </summary>
    public static class Global
    {
        /// <summary>
        /// The endpoint in the program's .config file that the service client uses.
        /// </summary>
        public const string EndpointName = "NoahWebService";

        /// <summary>
        /// The endpoint of the files API (the server's streamed service for the files' bytes).
        /// </summary>
        public const string FilesEndpointName = "NoahFiles";

        private static readonly object apiLock = new object();
        private static WebServiceClient client;
        private static ChannelFactory<IAPIFiles> apiFilesFactory;

        private static readonly object logLock = new object();
        private static StreamWriter logWriter;
        private static string logFilename;

        private static bool? isInDesignMode;

        public static User User { get; set; }
        public static Company Company { get; set; }

        /// <summary>
        /// The install directory, without a trailing separator.
        /// </summary>
        public static string ApplicationDirectory { get; set; }
        public static string CurrentVersion { get; set; }

        /// <summary>
        /// The UI thread's dispatcher; without one (no application running) Action runs in place.
        /// </summary>
        public static Dispatcher Dispatcher { get; set; }

        public static NoahThreadPool ThreadPool { get; } = new NoahThreadPool(8);
        public static JobSchedule JobSchedule { get; } = new JobSchedule();
        public static Cache Cache { get; } = new Cache();
        public static EventNotifications EventNotifications { get; } = new EventNotifications();

        /// <summary>
        /// Null when Bluetooth services are disabled.
        /// </summary>
        public static Listener BluetoothListener { get; set; }

        public static TestInternetConnection TestInternetConnectionToNoah { get; set; }
        public static TestInternetConnection TestInternetConnectionToDNS { get; set; }

        public static bool IsInDesignMode
        {
            get
            {
                if (isInDesignMode == null)
                    isInDesignMode = DesignerProperties.GetIsInDesignMode(new DependencyObject());
                return isInDesignMode.Value;
            }
        }

        public static long MilliTime => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();

        /// <summary>
        /// The service's address, as the .config file's endpoint names it.
        /// </summary>
        public static Uri ServiceAddress
        {
            get
            {
                var section = (ClientSection)ConfigurationManager.GetSection("system.serviceModel/client");
                return section.Endpoints.Cast<ChannelEndpointElement>().First(x => x.Name == EndpointName).Address;
            }
        }

        #region Service

        /// <summary>
        /// Creates the service client (if there is none); with open, it connects now, so that an
        /// unreachable server throws here instead of at the first call.
        /// </summary>
        public static void StartAPI(bool open)
        {
            lock (apiLock)
            {
                if (client == null)
                    client = new WebServiceClient(new InstanceContext(new ClientCallback()), EndpointName);
                if (open)
                    client.Open();
            }
        }

        /// <summary>
        /// Closes the client gracefully; one that cannot close (faulted) is aborted.
        /// </summary>
        public static void CloseAPI()
        {
            lock (apiLock)
            {
                if (client == null)
                    return;
                try
                {
                    client.Close();
                }
                catch (Exception)
                {
                    client.Abort();
                }
                client = null;
            }
        }

        public static void StopAPI()
        {
            lock (apiLock)
            {
                client?.Abort();
                client = null;
            }
        }

        /// <summary>
        /// A faulted or closed client is replaced, so one lost connection does not fail every
        /// later call.
        /// </summary>
        private static WebServiceClient GetClient()
        {
            lock (apiLock)
            {
                if (client != null && (client.State == CommunicationState.Faulted || client.State == CommunicationState.Closed))
                    StopAPI();
                StartAPI(false);
                return client;
            }
        }

        /// <summary>
        /// A new channel to the files API, one per transfer: the caller closes it (as an
        /// IServiceChannel) when its stream is done.
        /// </summary>
        public static IAPIFiles CreateAPIFiles()
        {
            lock (apiLock)
            {
                if (apiFilesFactory == null)
                    apiFilesFactory = new ChannelFactory<IAPIFiles>(FilesEndpointName);
                return apiFilesFactory.CreateChannel();
            }
        }

        /// <summary>
        /// A new client of the second service (cached reads, characterization grades); the caller
        /// disposes it.
        /// </summary>
        public static NoahWebServiceClient CreateWebServiceClient()
        {
            return new NoahWebServiceClient();
        }

        private static NoahWebServiceClient classCapture;

        /// <summary>
        /// The second service's client that the characterization grades are read with, kept open;
        /// a faulted one is replaced.
        /// </summary>
        public static NoahWebServiceClient ClassCapture
        {
            get
            {
                lock (apiLock)
                {
                    if (classCapture != null && classCapture.State == CommunicationState.Faulted)
                        classCapture.Abort();
                    if (classCapture == null || classCapture.State != CommunicationState.Created && classCapture.State != CommunicationState.Opened)
                        classCapture = CreateWebServiceClient();
                    return classCapture;
                }
            }
        }

        /// <summary>
        /// A species' labels (its characterization types), from the second service.
        /// </summary>
        public static IEnumerable<SpeciesLabelLite> ListSpeciesLabels(Guid idSpecies)
        {
            using (var client = CreateWebServiceClient())
            {
                return client.ListSpeciesLabels(idSpecies) ?? new SpeciesLabelLite[0];
            }
        }

        /// <summary>
        /// Runs call on the service. A failure throws, unless silentError and it is not the
        /// server's fault (FaultException): then it is logged and the call gives default(T).
        /// </summary>
        public static T CallAPI<T>(Func<IWebService, T> call, bool silentError = false)
        {
            try
            {
                return call(GetClient());
            }
            catch (Exception ex)
            {
                if (!silentError || ex is FaultException)
                    throw;
                Log("Global", "CallAPI", ex.ToString());
                return default(T);
            }
        }

        /// <summary>
        /// Opens the session on the service, then loads the user (who keeps the password, for the
        /// keep-alive's new login) and the user's company. False: wrong user or password.
        /// </summary>
        public static bool Login(string login, string password, Guid? idCompany)
        {
            if (!CallAPI(x => x.Login(login, password, idCompany ?? Guid.Empty, Guid.Empty)))
                return false;
            var user = CallAPI(x => x.GetCurrentUser());
            user.Password = password;
            Company = CallAPI(x => x.LoadCompany(user.IdCompany));
            User = user;
            return true;
        }

        public static string GetNoahErrorDescription(FaultException<NoahException> ex)
        {
            return ex.Reason?.ToString() ?? ex.Message;
        }

        #endregion

        #region Threads

        /// <summary>
        /// Runs action on the UI thread and waits for it.
        /// </summary>
        public static void Action(Action action)
        {
            var dispatcher = Dispatcher;
            if (dispatcher == null || dispatcher.CheckAccess())
                action();
            else
                Invoke(dispatcher, action);
        }

        /// <summary>
        /// Invoke(Action): at Send priority, the action's exception thrown back to the caller; through
        /// the overload that Mono's Dispatcher also has, which would leave the exception to the UI thread.
        /// </summary>
        private static void Invoke(Dispatcher dispatcher, Action action)
        {
            System.Runtime.ExceptionServices.ExceptionDispatchInfo error = null;
            dispatcher.Invoke(DispatcherPriority.Send, (Action)(() =>
            {
                try { action(); }
                catch (Exception ex) { error = System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex); }
            }));
            error?.Throw();
        }

        public static void Action<T>(T state, Action<T> action)
        {
            Action(() => action(state));
        }

        /// <summary>
        /// Queues action on the UI thread; without one, on the framework's thread pool.
        /// </summary>
        public static System.Threading.Tasks.Task ActionAsync(Action action)
        {
            var dispatcher = Dispatcher;
            if (dispatcher == null)
                return System.Threading.Tasks.Task.Run(action);
            return InvokeAsync(dispatcher, action);
        }

        private static System.Threading.Tasks.Task InvokeAsync(Dispatcher dispatcher, Action action)
        {
            return dispatcher.InvokeAsync(action).Task;
        }

        /// <summary>
        /// Lets a screen's background task (a flush of the cache files …) run on its own: nothing
        /// waits for it, and its failure is logged under the screen's signature.
        /// </summary>
        public static void ExecuteAsyncCompressTask(System.Threading.Tasks.Task task, string signature)
        {
            task.ContinueWith(t => Log(signature, "ExecuteAsyncCompressTask", t.Exception.ToString()), System.Threading.Tasks.TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        /// Brings window to the front; while another window keeps the focus, tries again every
        /// 100 ms after delay, at most retries times.
        /// </summary>
        public static void ActivateWindow(Window window, int delay, int retries)
        {
            if (!window.Activate() && retries > 0)
                JobSchedule.AddDispatcher(delay + 100, () => ActivateWindow(window, delay, retries - 1));
        }

        /// <summary>
        /// The window becomes the application's main window, so that Application.MainWindow does
        /// not keep pointing at the closed splash or login.
        /// </summary>
        public static void InstallWindowPlugins(Window window)
        {
            Application.Current.MainWindow = window;
        }

        #endregion

        #region Log

        public static void Log(string message)
        {
            Log(null, null, message);
        }

        public static void Log(Exception exception)
        {
            Log(null, "Exception", exception.ToString());
        }

        /// <summary>
        /// Appends a line to the day's file in the Logs directory of the install. Lines are
        /// buffered until FlushLog; a failure to write is ignored (logging never stops the caller).
        /// </summary>
        public static void Log(string source, string category, string message)
        {
            lock (logLock)
            {
                try
                {
                    var filename = Path.Combine(ApplicationDirectory, "Logs", DateTime.Now.ToString("yyyy-MM-dd") + ".log");
                    if (filename != logFilename)
                    {
                        logWriter?.Dispose();
                        Directory.CreateDirectory(Path.GetDirectoryName(filename));
                        logWriter = new StreamWriter(new FileStream(filename, FileMode.Append, FileAccess.Write, FileShare.ReadWrite), Encoding.UTF8);
                        logFilename = filename;
                    }
                    logWriter.WriteLine($"{DateTime.Now:HH:mm:ss.fff} [{Thread.CurrentThread.ManagedThreadId}] {source} {category}: {message}");
                }
                catch (Exception ex)
                {
                    Trace.TraceError("Log: " + ex.Message);
                }
            }
        }

        public static void Log(string source, string category, string format, params object[] args)
        {
            Log(source, category, args.Length == 0 ? format : string.Format(format, args));
        }

        public static void FlushLog()
        {
            lock (logLock)
            {
                logWriter?.Flush();
            }
        }

        #endregion

        #region Local data

        /// <summary>
        /// LocalData in the install directory (the program is portable).
        /// </summary>
        public static string GetLocalDataDirectory()
        {
            return Directory.CreateDirectory(Path.Combine(ApplicationDirectory, "LocalData")).FullName;
        }

        public static string GetLocalDataUserTempDirectory()
        {
            return Directory.CreateDirectory(Path.Combine(GetLocalDataDirectory(), "Temp", User.Id.ToString("N"))).FullName;
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Converts a converter parameter's text to the binding's target type (Visibility, bool,
        /// double …).
        /// </summary>
        public static object Parse(string text, Type targetType)
        {
            if (targetType == typeof(object) || targetType == typeof(string))
                return text;
            return TypeDescriptor.GetConverter(targetType).ConvertFromInvariantString(text.Trim());
        }

        public static string RemoveDiacritics(string text)
        {
            var result = new StringBuilder();
            foreach (var c in text.Normalize(NormalizationForm.FormD))
            {
                if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
                    result.Append(c);
            }
            return result.ToString().Normalize(NormalizationForm.FormC);
        }

        public static string TrimNewLines(string text)
        {
            return text.Trim('\r', '\n');
        }

        /// <summary>
        /// Copies every public read-write property of source onto target (a shallow copy);
        /// copyNulls false keeps target's value where source's is null, ignore names properties
        /// left as they are.
        /// </summary>
        public static void CopyProperties(object source, object target, bool copyNulls = true, string[] ignore = null)
        {
            foreach (var property in target.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                var sourceProperty = source.GetType().GetProperty(property.Name, BindingFlags.Public | BindingFlags.Instance);
                if (!property.CanWrite || sourceProperty == null || !sourceProperty.CanRead || property.GetIndexParameters().Length > 0
                    || !property.PropertyType.IsAssignableFrom(sourceProperty.PropertyType) || (ignore?.Contains(property.Name) ?? false))
                    continue;
                var value = sourceProperty.GetValue(source);
                if (value != null || copyNulls)
                    property.SetValue(target, value);
            }
        }

        /// <summary>
        /// Puts item at every index of target whose id in ids is item's key.
        /// </summary>
        public static void FillArrayParallel<T>(T[] target, Guid[] ids, T item, Func<T, Guid> key)
        {
            var id = key(item);
            for (int i = 0; i < ids.Length; i++)
            {
                if (ids[i] == id)
                    target[i] = item;
            }
        }

        /// <summary>
        /// True when the calling setter runs inside Newtonsoft.Json's deserialization.
        /// </summary>
        public static bool SetMethodCalledByNewtonsoftJson()
        {
            var json = typeof(Newtonsoft.Json.JsonConvert).Assembly;
            return new StackTrace().GetFrames().Any(x => x.GetMethod()?.DeclaringType?.Assembly == json);
        }

        /// <summary>
        /// Weeks start on the current culture's first day of the week.
        /// </summary>
        public static bool DatesAreInTheSameWeek(DateTime date1, DateTime date2)
        {
            var firstDay = CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek;
            DateTime StartOfWeek(DateTime d) => d.Date.AddDays(-(((int)d.DayOfWeek - (int)firstDay + 7) % 7));
            return StartOfWeek(date1) == StartOfWeek(date2);
        }

        /// <summary>
        /// The value of a data value id as the editor's cells hold it: bool, long (Int, Enum and
        /// MultiEnum's flags), decimal, DateTime, the file (Audio, Photo) or string; null for no id.
        /// </summary>
        public static object GetValueFromGuid(Guid? idDataValue, DataType type)
        {
            if (idDataValue == null)
            {
                return null;
            }
            switch (type)
            {
                case DataType.Bit: return CacheObject.GetDataBitValue(idDataValue.Value);
                case DataType.Int:
                case DataType.Enum:
                case DataType.MultiEnum: return CacheObject.GetDataIntValue(idDataValue.Value);
                case DataType.Decimal: return CacheObject.GetDataDecimalValue(idDataValue.Value);
                case DataType.Date: return CacheObject.GetDataDateValue(idDataValue.Value);
                case DataType.Audio:
                case DataType.Photo: return CacheObject.LoadDataFileValue(idDataValue.Value);
                default: return CacheObject.GetDataStringValue(idDataValue.Value);
            }
        }

        /// <summary>
        /// True when there is a previous value and it differs from the current one, in value or in
        /// segregation (no segregation counts as false).
        /// </summary>
        public static bool ShowPreviousDistinctMark(Accession accession, object currentValue, bool? isSegregate, bool hasPrevious, object previousValue, bool? previousIsSegregate)
        {
            return hasPrevious && (!Equals(currentValue, previousValue) || (isSegregate ?? false) != (previousIsSegregate ?? false));
        }

        /// <summary>
        /// A trial's label: its code (withTrial) and, for one of its fields (item), the field's
        /// client, joined by " - ".
        /// </summary>
        public static string GetTrialItemLabel(Trial trial, TrialItem item, bool withTrial)
        {
            var parts = new[]
            {
                withTrial ? trial?.Code : null,
                item != null ? CacheObject.LoadClient(item.IdClient)?.Name : null,
            };
            return string.Join(" - ", parts.Where(x => !string.IsNullOrEmpty(x)));
        }

        public static Brush MakeSolidColorBrush(Color color)
        {
            var brush = new SolidColorBrush(color);
            brush.Freeze();
            return brush;
        }

        public static void PlayBeepSound()
        {
            System.Media.SystemSounds.Beep.Play();
        }

        /// <summary>
        /// The first element of type T named name below root in the visual tree, or null.
        /// </summary>
        public static T FindVisualChild<T>(DependencyObject root, string name) where T : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(root); i++)
            {
                var child = VisualTreeHelper.GetChild(root, i);
                if (child is T found && (child as FrameworkElement)?.Name == name)
                    return found;
                var result = FindVisualChild<T>(child, name);
                if (result != null)
                    return result;
            }
            return null;
        }

        /// <summary>
        /// The element of type T under point (relative to reference) or one of its ancestors; null
        /// when there is none.
        /// </summary>
        public static T TryFindFromPoint<T>(UIElement reference, Point point) where T : DependencyObject
        {
            var element = reference.InputHitTest(point) as DependencyObject;
            while (element != null && !(element is T))
                element = VisualTreeHelper.GetParent(element);
            return element as T;
        }

        /// <summary>
        /// The element named name in root's logical tree (including elements added from code), or
        /// null.
        /// </summary>
        public static object FindControlByName(FrameworkElement root, string name)
        {
            if (root.Name == name)
                return root;
            foreach (var child in LogicalTreeHelper.GetChildren(root).OfType<FrameworkElement>())
            {
                var result = FindControlByName(child, name);
                if (result != null)
                    return result;
            }
            return null;
        }

        #endregion
    }
}
