// Stand-in for WiX's Burn engine: variables in memory, a small registration file in place of the
// machine's records of installed bundles, and Detect, Plan and Apply carried out one at a time on
// the engine's own thread, raising the bootstrapper application's events in Burn's order.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using WixToolset.Mba.Core;
using ErrorEventArgs = WixToolset.Mba.Core.ErrorEventArgs;

namespace Burn
{
    public class Engine : IEngine
    {
        private const int ErrorFileNotFound = unchecked((int)0x80070002);
        private const int ErrorCancelled = unchecked((int)0x800704C7);

        private readonly string m_Folder;
        private readonly string m_RegistrationFile;
        private readonly ConcurrentDictionary<string, string> m_Variables;
        private readonly BlockingCollection<Action> m_Operations = new BlockingCollection<Action>();
        private readonly List<PlanMsiFeatureEventArgs> m_PlannedFeatures = new List<PlanMsiFeatureEventArgs>();
        private Thread m_Worker;
        private LaunchAction m_PlannedAction;
        private XElement m_Update;

        /// <summary>
        /// The bundle is the folder's BootstrapperApplicationData.xml, its payloads, its
        /// BundleVariables.txt (NAME=VALUE lines) and, if there is one, its UpdateFeed.xml.
        /// </summary>
        public Engine(string bundleFolder)
        {
            m_Folder = bundleFolder;
            m_Variables = new ConcurrentDictionary<string, string>(ReadPairs(Path.Combine(bundleFolder, "BundleVariables.txt")));
            m_RegistrationFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "BurnStandIn", "Registration.txt");
        }

        public IBootstrapperApplication Application { get; set; }

        public int ExitCode { get; private set; }

        /// <summary>
        /// -install (the default), -uninstall, -repair, -modify, -layout [DIR]; -quiet, -passive (the
        /// default display is Full); NAME=VALUE sets a variable; the rest is the command's CommandLine.
        /// </summary>
        public BootstrapperCommand ParseCommandLine(string[] args)
        {
            var action = LaunchAction.Install;
            var display = Display.Full;
            string layoutDirectory = null;
            var rest = new List<string>();
            for (int i = 0; i < args.Length; i++)
            {
                switch (args[i].ToLowerInvariant())
                {
                    case "-install": action = LaunchAction.Install; break;
                    case "-uninstall": action = LaunchAction.Uninstall; break;
                    case "-repair": action = LaunchAction.Repair; break;
                    case "-modify": action = LaunchAction.Modify; break;
                    case "-quiet": display = Display.Quiet; break;
                    case "-passive": display = Display.Passive; break;
                    case "-layout":
                        action = LaunchAction.Layout;
                        if (i + 1 < args.Length && !args[i + 1].StartsWith("-") && !args[i + 1].Contains("="))
                        {
                            layoutDirectory = args[++i];
                        }
                        break;
                    default:
                        if (!AddPair(m_Variables, args[i]))
                        {
                            rest.Add(args[i].Contains(" ") ? "\"" + args[i] + "\"" : args[i]);
                        }
                        break;
                }
            }
            return new BootstrapperCommand(action, display, layoutDirectory, string.Join(" ", rest), ResumeType.None);
        }

        #region IEngine

        /// <summary>
        /// Writes to the console only, whereas Burn's Log writes the message into the bundle's log
        /// file.
        /// </summary>
        public void Log(LogLevel level, string message) => Console.WriteLine("[{0}] {1}", level, message);

        public void Detect() => Enqueue(RunDetect);

        public void Plan(LaunchAction action) => Enqueue(() => RunPlan(action));

        /// <summary>
        /// hwndParent is ignored here, whereas Burn uses it as the parent window of the elevation
        /// prompt.
        /// </summary>
        public void Apply(IntPtr hwndParent) => Enqueue(RunApply);

        /// <summary>
        /// Only records the code, which Program returns once Start ends; Burn's Quit also tells the
        /// engine to shut down.
        /// </summary>
        public void Quit(int exitCode) => ExitCode = exitCode;

        public bool ContainsVariable(string name) => m_Variables.ContainsKey(name);

        public string GetVariableString(string name) => m_Variables[name];

        public string GetVariableVersion(string name) => m_Variables[name];

        public long GetVariableNumeric(string name) => long.Parse(m_Variables[name]);

        /// <summary>
        /// The formatted flag is ignored and the value is stored as given, whereas Burn records
        /// whether a string variable is formatted.
        /// </summary>
        public void SetVariableString(string name, string value, bool formatted) => m_Variables[name] = value;

        public void SetVariableNumeric(string name, long value) => m_Variables[name] = value.ToString();

        /// <summary>
        /// Empty here, whereas Burn closes the splash screen it shows while the application loads.
        /// </summary>
        public void CloseSplashScreen()
        {
        }

        /// <summary>
        /// Compares dotted versions part by part, a missing part counting as 0; a leading "v" is ignored.
        /// </summary>
        public int CompareVersions(string version1, string version2)
        {
            long[] first = ParseVersion(version1);
            long[] second = ParseVersion(version2);
            for (int i = 0; i < Math.Max(first.Length, second.Length); i++)
            {
                int result = (i < first.Length ? first[i] : 0).CompareTo(i < second.Length ? second[i] : 0);
                if (result != 0)
                {
                    return result;
                }
            }
            return 0;
        }

        /// <summary>
        /// Records the update feed's entry at that location as the update, and tells the application its id.
        /// </summary>
        public void SetUpdate(string localSource, string downloadSource, long size, UpdateHashType hashType, string hash)
        {
            // Size, hash type and hash are ignored, and First throws unless UpdateFeed.xml lists
            // that location. Burn instead acquires the update from the given source and checks it
            // against the hash.
            m_Update = ReadFeed().First(update => (string)update.Attribute("Location") == (localSource ?? downloadSource));
            Application.OnSetUpdateComplete(new SetUpdateCompleteEventArgs((string)m_Update.Attribute("Id")));
        }

        #endregion

        #region Operations

        /// <summary>
        /// Detect, Plan and Apply return at once and run in order on the engine's thread, so a Plan
        /// asked for inside a handler runs after the current operation.
        /// </summary>
        private void Enqueue(Action operation)
        {
            if (m_Worker == null)
            {
                m_Worker = new Thread(() =>
                {
                    foreach (Action next in m_Operations.GetConsumingEnumerable())
                    {
                        next();
                    }
                });
                m_Worker.IsBackground = true;
                m_Worker.Start();
            }
            m_Operations.Add(operation);
        }

        private void RunDetect()
        {
            XElement data = ReadBundleData();
            string bundleId = BundleId(data);
            Dictionary<string, string> registered = ReadPairs(m_RegistrationFile);

            Application.OnDetectBegin(new DetectBeginEventArgs(registered.ContainsKey(bundleId) ? RegistrationType.Full : RegistrationType.None));
            // Every other registered bundle is reported as an Upgrade. Burn reports only bundles
            // whose related codes match this bundle's, with the relation those codes give.
            foreach (KeyValuePair<string, string> related in registered.Where(bundle => bundle.Key != bundleId))
            {
                Application.OnDetectRelatedBundle(new DetectRelatedBundleEventArgs(related.Key, RelationType.Upgrade, related.Value));
            }

            List<XElement> feed = ReadFeed();
            if (feed != null)
            {
                var begin = new DetectUpdateBeginEventArgs();
                Application.OnDetectUpdateBegin(begin);
                foreach (XElement update in begin.Skip ? new List<XElement>() : feed)
                {
                    string hash = (string)update.Attribute("Hash");
                    var args = new DetectUpdateEventArgs((string)update.Attribute("Location"), (long)update.Attribute("Size"),
                        string.IsNullOrEmpty(hash) ? UpdateHashType.None : UpdateHashType.Sha512, hash, (string)update.Attribute("Version"), update.Value);
                    Application.OnDetectUpdate(args);
                    if (args.StopProcessingUpdates)
                    {
                        break;
                    }
                }
                Application.OnDetectUpdateComplete(new DetectUpdateCompleteEventArgs(0));
            }

            foreach (XElement feature in data.Elements("WixPackageFeatureInfo"))
            {
                Application.OnDetectMsiFeature(new DetectMsiFeatureEventArgs((string)feature.Attribute("Feature")));
            }
            Application.OnDetectComplete(new DetectCompleteEventArgs(0));
        }

        private void RunPlan(LaunchAction action)
        {
            XElement data = ReadBundleData();
            m_PlannedAction = action;
            m_PlannedFeatures.Clear();

            foreach (XElement package in data.Elements("WixPackageProperties"))
            {
                Application.OnPlanPackageBegin(new PlanPackageBeginEventArgs());
            }
            foreach (XElement feature in data.Elements("WixPackageFeatureInfo"))
            {
                var args = new PlanMsiFeatureEventArgs((string)feature.Attribute("Feature"), LaunchAction.Uninstall == action ? FeatureState.Absent : FeatureState.Local);
                Application.OnPlanMsiFeature(args);
                m_PlannedFeatures.Add(args);
            }
            Application.OnPlanComplete(new PlanCompleteEventArgs(0));
        }

        /// <summary>
        /// The cache phase acquires each payload from the bundle folder (for Layout, copying it into
        /// WixBundleLayoutDirectory, and nothing more); the execute phase reports progress, which the
        /// application may answer with a cancel; then the registration is written.
        /// </summary>
        private void RunApply()
        {
            XElement data = ReadBundleData();
            List<XElement> packages = data.Elements("WixPackageProperties").ToList();
            Application.OnApplyBegin(new ApplyBeginEventArgs());

            int status = 0;
            for (int i = 0; i < packages.Count && status >= 0; i++)
            {
                status = Acquire(packages[i]);
            }

            if (status >= 0 && LaunchAction.Layout != m_PlannedAction)
            {
                foreach (PlanMsiFeatureEventArgs feature in m_PlannedFeatures)
                {
                    Log(LogLevel.Verbose, string.Format("Feature {0}: {1}", feature.FeatureId, feature.State));
                }
                // No package is installed here, unlike Burn; only the events are raised, with
                // progress in equal steps. For example, 3 packages give 33, 66 and then 100.
                for (int i = 0; i < packages.Count && status >= 0; i++)
                {
                    string id = (string)packages[i].Attribute("Package");
                    Application.OnExecutePackageBegin(new ExecutePackageBeginEventArgs(id, true));
                    var progress = new ProgressEventArgs((i + 1) * 100 / packages.Count);
                    Application.OnProgress(progress);
                    if (progress.Cancel)
                    {
                        Application.OnError(new ErrorEventArgs(ErrorType.Windows, 1223, "The operation was canceled by the user.", 0));
                        status = ErrorCancelled;
                    }
                    else
                    {
                        Application.OnExecutePackageComplete(new ExecutePackageCompleteEventArgs(id, 0));
                    }
                }
                if (status >= 0)
                {
                    Register(BundleId(data));
                }
            }
            Application.OnApplyComplete(new ApplyCompleteEventArgs(status));
        }

        /// <summary>
        /// A payload missing from the bundle folder fails with 0x80070002, after an error the
        /// application may answer with Retry; a Retry from either answer acquires it again.
        /// </summary>
        private int Acquire(XElement package)
        {
            string id = (string)package.Attribute("Package");
            string payload = Path.Combine(m_Folder, (string)package.Attribute("Payload"));
            Application.OnCacheAcquireBegin(new CacheAcquireBeginEventArgs(id));
            while (true)
            {
                Application.OnCacheAcquireResolving(new CacheAcquireResolvingEventArgs(id, CacheResolveOperation.Local));
                int status = 0;
                if (!File.Exists(payload))
                {
                    status = ErrorFileNotFound;
                    var error = new ErrorEventArgs(ErrorType.Windows, 2, "Failed to acquire payload: " + payload, MessageBoxButtonsRetryCancel);
                    Application.OnError(error);
                    if (Result.Retry == error.Result)
                    {
                        continue;
                    }
                }
                else if (LaunchAction.Layout == m_PlannedAction)
                {
                    string layoutDirectory = m_Variables["WixBundleLayoutDirectory"];
                    Directory.CreateDirectory(layoutDirectory);
                    File.Copy(payload, Path.Combine(layoutDirectory, Path.GetFileName(payload)), true);
                }

                var complete = new CacheAcquireCompleteEventArgs(id, status);
                Application.OnCacheAcquireComplete(complete);
                if (BOOTSTRAPPER_CACHEACQUIRECOMPLETE_ACTION.Retry != complete.Action)
                {
                    return status;
                }
            }
        }

        /// <summary>
        /// Install and Repair register this bundle in place of the related ones; an UpdateReplace
        /// registers the update SetUpdate recorded (or, with none, this bundle); Uninstall removes it.
        /// </summary>
        private void Register(string bundleId)
        {
            // A text file of NAME=VERSION lines under LocalApplicationData stands where Burn
            // writes the bundle's registration into the Windows registry.
            Dictionary<string, string> registered = ReadPairs(m_RegistrationFile);
            if (LaunchAction.Uninstall == m_PlannedAction)
            {
                registered.Remove(bundleId);
            }
            else if (LaunchAction.UpdateReplace == m_PlannedAction && m_Update != null)
            {
                registered.Remove(bundleId);
                registered[(string)m_Update.Attribute("Id")] = (string)m_Update.Attribute("Version");
            }
            else
            {
                registered.Clear();
                registered[bundleId] = m_Variables["WixBundleVersion"];
            }
            Directory.CreateDirectory(Path.GetDirectoryName(m_RegistrationFile));
            File.WriteAllLines(m_RegistrationFile, registered.Select(bundle => bundle.Key + "=" + bundle.Value));
        }

        #endregion

        #region Helpers

        private const int MessageBoxButtonsRetryCancel = 5;

        private XElement ReadBundleData() => XDocument.Load(Path.Combine(m_Folder, BootstrapperApplicationData.DefaultFileName)).Root;

        private static string BundleId(XElement data) => (string)data.Element("WixBundleProperties").Attribute("Id");

        private List<XElement> ReadFeed()
        {
            string file = Path.Combine(m_Folder, "UpdateFeed.xml");
            return File.Exists(file) ? XDocument.Load(file).Root.Elements("Update").ToList() : null;
        }

        private static long[] ParseVersion(string version) => version.TrimStart('v', 'V').Split('.').Select(long.Parse).ToArray();

        private static bool AddPair(IDictionary<string, string> pairs, string text)
        {
            int equals = text.IndexOf('=');
            if (equals > 0)
            {
                pairs[text.Substring(0, equals)] = text.Substring(equals + 1);
            }
            return equals > 0;
        }

        private static Dictionary<string, string> ReadPairs(string file)
        {
            var pairs = new Dictionary<string, string>();
            foreach (string line in File.Exists(file) ? File.ReadAllLines(file) : new string[0])
            {
                AddPair(pairs, line);
            }
            return pairs;
        }

        #endregion
    }
}
