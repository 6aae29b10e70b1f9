/*
 * Turns one launch argument into either a message to a running EPC or a browser-style URL launch.
 * Main pulls the oem value out of the argument, and the constructor loads the resource set and the
 * registry object and copies them into the DaltetecOpenUtil statics. Main then reads baseUrl and
 * NamedPipeURL for that oem from the registry. If the pipe answers, the parameter goes through it;
 * otherwise a URL checked by BuildLaunchUrl is opened. The constructor must run before any
 * DaltetecOpenUtil resource lookup, because those statics start out null.
 */
using System;
using System.Resources;
using log4net;
using System.ServiceModel;
using DaltetecOpen.LaunchHandler;

namespace Daltetec.LaunchEpc
{
    /// <summary>
    /// Class that initiates a call to open EPC window
    /// </summary>
    public class DaltetecOpenMain
    {
        private const string resource = "Daltetec.LaunchEpc.Resources.messages";
        private ResourceManager resources;
        private EventHelper eventHelper;

        /// <summary>
        /// Stays null if the constructor threw before the registry object was created, which Main
        /// checks before reading any setting.
        /// </summary>
        protected DaltetecLaunchRegistry.IDaltetecLaunchRegistry daltetecLaunchRegistry;
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        #region Constants        
        private const string LAUNCHPROBLEM = "launchProblem";        
        #endregion
        
        /// <summary>
        /// Constructor for DaltetecOpenMain class
        /// </summary>
        public DaltetecOpenMain(string oem)
        {
            eventHelper = new EventHelper("daltetec-tslaunch Delegate");
            try
            {
                resources = new ResourceManager(resource, System.Reflection.Assembly.GetExecutingAssembly());
                DaltetecOpenUtil.Resources = resources;
                DaltetecOpenUtil.GetResourceString(LAUNCHPROBLEM);

                DaltetecOpenUtil.OemName = oem;
                daltetecLaunchRegistry = new DaltetecLaunchRegistry.CCoDaltetecLaunchRegistry();
                DaltetecOpenUtil.UserName = daltetecLaunchRegistry.GetParameter(@"Delegate\daltetec-tslaunch", "user");
                DaltetecOpenUtil.DALTETECLaunchRegistry = daltetecLaunchRegistry;
                DaltetecOpenUtil.EventHelperDelegate = eventHelper;
            }
            catch (Exception e)
            {
                // Failures are only logged, so the object can come back half set up, for example
                // with the registry assigned but UserName never set.
                log.Error("daltetec-open::main::Exception occured::" + e.GetBaseException());                
            }            
        }

        /// <summary>
        /// Main method that handles the EPC launch an initiates the call to launch Epc
        /// </summary>
        /// <param name="args"></param>
        [STAThread]
        private static int Main(String[] args)
        {
            // Only a successful named-pipe delivery sets this to 0, so launching through a URL
            // still exits with 1.
            int status = 1;

            if (args.Length == 0)
            {
                return status;
            }

            // GetValue returns an empty string rather than null when the key is absent, and it
            // reads the lowercased argument, so the oem value is lowercase.
            string oem = DaltetecOpenUtil.GetValue(args[0].ToLower(), "oem");            
            if (oem == null || oem.Length == 0)
            {
                return 1;
            }
            DaltetecOpenMain daltetecMain = new DaltetecOpenMain(oem);
            // The constructor leaves this null when it failed early, for example when the resource
            // set or the registry object could not be created.
            if (daltetecMain.daltetecLaunchRegistry == null)
            {
                return 1;
            }
            string launchParameter;
            DaltetecOpenUtil daltetecOpenUtil = new DaltetecOpenUtil();
            string baseUrl = daltetecMain.daltetecLaunchRegistry.GetParameter(oem, "baseUrl");
            log.Debug("<< daltetec-open::main >> value of baseUrl is " + baseUrl);
            // replacing all backslashes with forward slashes
            baseUrl = baseUrl.Replace("\\", "/");
            string namedPipeURL = daltetecMain.daltetecLaunchRegistry.GetParameter(oem, "NamedPipeURL");
            log.Debug("<< daltetec-open::main >> value of namedPipeURL is " + namedPipeURL);
            // replacing all backslashes with forward slashes
            namedPipeURL = namedPipeURL.Replace("\\", "/");
            try
            {
                // Keeps everything after the first colon of the original-case argument. For
                // example, "epc:oem=x&vin=1" gives "oem=x&vin=1". With no colon, IndexOf gives -1,
                // so the whole string is kept.
                launchParameter = args[0].Substring(args[0].IndexOf(":") + 1);
                // With extra arguments nothing is launched and the exit status stays 1.
                if (args.Length != 1)
                {
                    log.Debug("daltetec-open::main, More than 1 arguments passed. ");
                }
                else if (namedPipeURL == null || namedPipeURL.Length == 0)
                {
                    log.Debug("daltetec-open::main, Target  Named Pipe/Address not Configured");
                    log.Debug("Launching EPC with URL: " + baseUrl + launchParameter);
                    DaltetecOpenUtil.LaunchEPC(BuildLaunchUrl(baseUrl, launchParameter));
                }
                else
                {
                    // Any failure to reach the pipe, including a thrown exception, counts as not
                    // running.
                    bool namedPipeStatus = daltetecOpenUtil.IsAppRunning(namedPipeURL);
                    log.Debug("daltetec-open::main, isNamedPipeRunning : " + namedPipeStatus);
                    if (namedPipeStatus)
                    {
                        log.Debug("daltetec-open::main, Named Pipe is running and the url is : " + namedPipeURL);
                        // LaunchTerminal also returns false for an empty parameter.
                        if (!daltetecOpenUtil.LaunchTerminal(namedPipeURL, launchParameter))
                        {                            
                            log.Error("daltetec-open::main, " + DaltetecOpenUtil.GetResourceString(LAUNCHPROBLEM));
                        }
                        else
                        {
                            status = 0;
                        }
                    }
                    else
                    {
                        log.Debug("daltetec-open::main, EPC is not running");
                        log.Debug("Launching EPC with URL:: " + baseUrl + launchParameter);
                        DaltetecOpenUtil.LaunchEPC(BuildLaunchUrl(baseUrl, launchParameter));
                    }
                }
            }
            catch (Exception e)
            {
                log.Error("daltetec-open::main, Exception occured ::" + e.GetBaseException());                
                status = 1;
            }
            return status;
        }

        /// <summary>
        /// Combines the configured base URL with the launch parameter, keeping the result on the base URL's scheme and authority
        /// </summary>
        private static string BuildLaunchUrl(string baseUrl, string launchParameter)
        {
            Uri baseUri;
            Uri launchUri;
            if (string.IsNullOrEmpty(baseUrl)
                || !Uri.TryCreate(baseUrl, UriKind.Absolute, out baseUri)
                || !Uri.TryCreate(baseUrl + launchParameter, UriKind.Absolute, out launchUri)
                || !string.Equals(baseUri.Scheme, launchUri.Scheme, StringComparison.OrdinalIgnoreCase)
                || !string.Equals(baseUri.GetLeftPart(UriPartial.Authority), launchUri.GetLeftPart(UriPartial.Authority), StringComparison.OrdinalIgnoreCase))
            {
                log.Error("daltetec-open::main, launch url does not match the configured base url");
                // LaunchEPC only logs a null URL and opens nothing.
                return null;
            }
            return launchUri.AbsoluteUri;
        }
    }
}
