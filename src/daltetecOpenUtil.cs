using System;
using DaltetecOpen.LaunchHandler;
using System.Diagnostics;
using SecureTSLaunch;
using System.ServiceModel;
using System.Globalization;
using System.Resources;
using log4net;

namespace Daltetec.LaunchEpc
{
    /// <summary>
    /// Util class for daltetec-Open with constants and common utility functions
    /// </summary>
    public class DaltetecOpenUtil
    {
        /// <summary>
        /// These statics hold process-wide state that the DaltetecOpenMain constructor fills in once;
        /// instance members read it afterwards.
        /// </summary>
        private static string oemName;        
        private static EventHelper eventHelper;
        private static string targetSystemAddress;
        private static DaltetecLaunchRegistry.IDaltetecLaunchRegistry daltetecLaunchRegistry;        
        private static ResourceManager resources;
        private static string user;
        private static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        ///  UserName for service context
        /// </summary>
        public static string UserName
        {
            set
            {
                user = value;
            }
        }
        /// <summary>
        /// DALTETEC launch Registry object
        /// </summary>
        public static DaltetecLaunchRegistry.IDaltetecLaunchRegistry DALTETECLaunchRegistry
        {
            set
            {
                daltetecLaunchRegistry = value;
            }
        }

        /// <summary>
        /// Accessor for Resource Manager.
        /// </summary>
        public static ResourceManager Resources
        {
            get
            {
                return resources;
            }
            set
            {
                resources = value;
            }
        }        
       
        /// <summary>
        /// set the oem name
        /// </summary>
        public static string OemName
        {
            set
            {
                oemName = value;
            }
        }

        /// <summary>
        /// Get or Set the Target System Address dynamically.
        /// </summary> 
        public static string TargetSystemAddress
        {
            get
            {
                return targetSystemAddress;
            }
            set
            {
                targetSystemAddress = value;
            }
        }

        /// <summary>
        /// Get or set the Event Helper Delegate for daltetec-open
        /// </summary>
        public static EventHelper EventHelperDelegate
        {
            get
            {
                return eventHelper;
            }
            set
            {
                eventHelper = value;
            }
        }

        /// <summary>
        /// Get a string from the resource data
        /// </summary>
        /// <param name="resourcesKey">key for resource needed.</param>
        /// <returns>localised string</returns>
        public static string GetResourceString(string resourcesKey, string culture)
        {
            CultureInfo cultureInfo = new CultureInfo(culture);
            return resources.GetString(resourcesKey, cultureInfo);
        }

        /// <summary>
        /// Get a string from the resource data
        /// </summary>
        /// <param name="resourceKey">key for resource needed.</param>
        /// <returns>localised string</returns>
        public static string GetResourceString(string resourceKey)
        {            
            return resources.GetString(resourceKey);
        }

        /// <summary>
        /// Parses a launchparameter and returns the value of the keyparameter
        /// </summary>
        /// <param name="launchParameter">launchparameter</param>
        /// <param name="key">key to use to parse the launch parameter</param>
        /// <returns>value for the keyparameter</returns>
        public static string GetValue(string launchParameter, string key)
        {

            if (launchParameter != null && launchParameter.Length > 0)
            {
                string[] keyValue;
                char[] parsingDelimiters = new char[] { '&' };
                // remove everything in front of : (like epc:)
                int colonPosition = launchParameter.IndexOf(":", 0);
                if (colonPosition > 0)
                {
                    // remove everything in front of and including the :
                    launchParameter = launchParameter.Remove(0, colonPosition + 1);
                }

                string[] paramList = launchParameter.Split(parsingDelimiters);

                foreach (string param in paramList)
                {
                    char[] keyValueDelimiters = new char[] { '=' };
                    keyValue = param.Split(keyValueDelimiters);
                    if (keyValue[0] == key)
                    {
                        return keyValue.Length > 1 ? keyValue[1] : "";
                    }
                }
            }
            return "";
        }
        
        /// <summary>
        /// Do not allow UI based trace if there is an error
        /// </summary>
        /// <param name="location"></param>
        /// <param name="message"></param>
        public static void HandleInformation(string location, string message)
        {
            eventHelper.HandleInformation(location, message);
        }

        /// <summary>
        /// Do not allow UI based trace if there is an error
        /// </summary>
        /// <param name="location"></param>
        /// <param name="message"></param>
        public static void HandleError(string location, string message)
        {
            eventHelper.HandleError(location, message);            
        }

        /// <summary>
        /// Launches a terminal
        /// </summary>
        /// <param name="launchParameter">the launchparameter to be passed in</param>
        public bool LaunchTerminal(string namedPipeURL, string launchParameter)
        {
            bool isSuccess = false;
            log.Debug("daltetec-open::main, launchParameter::" + launchParameter);
            try
            {
                if ((launchParameter != null && launchParameter.Length > 0) && (SendEpcParameters(namedPipeURL, launchParameter)))
                {
                    isSuccess = true;
                }
            }
            catch (Exception ex)
            {
                log.Error("DaltetecOpenUtil:LaunchTerminal exception  occured sending launch parameters to EPC:: " + ex.Message);
                isSuccess = false;
            }
            return isSuccess;
        }
        
        /// <summary>
        /// Launches the EPC using the base URL
        /// </summary>
        /// <param name="baseUrl"></param>
        public static void LaunchEPC(string baseUrl)
        {
            try
            {
                if (baseUrl == null || baseUrl.Length == 0)
                {
                    log.Debug("daltetec-open::main, failed to retrieve base url for oem");
                }
                else
                {
                    log.Debug("daltetec-open::LaunchEPC, handler url::" + baseUrl);                    
                     Process.Start(baseUrl);
                }
            }
            catch (Exception ex)
            {
                log.Error("daltetec-open::LaunchEPC, failed to launch epc window with url>>" + baseUrl);
                log.Error("daltetec-open::LaunchEPC, Exception while launching EPC.", ex);
            }
        }

        /// <summary>
        /// Sends the epc params to the named pipe.
        /// </summary>
        /// <param name="namedPipeURL"></param>
        /// <param name="launchParams"></param>
        /// <returns></returns>
        private bool SendEpcParameters(string namedPipeURL, string launchParams)
        {
            bool result = false;
            LaunchEPCInterface pipeProxy = null;
            log.Debug("daltetec-open::SendEpcParameters::launchParameter::" + launchParams);
            try
            {
                // The binding has to match the one the catalogue's pipe endpoint listens with, or
                // the call throws and is reported as false.
                NetNamedPipeBinding netPipeBinding = new NetNamedPipeBinding(NetNamedPipeSecurityMode.None);
                EndpointAddress endpointAddress = new EndpointAddress(namedPipeURL);
                pipeProxy = ChannelFactory<LaunchEPCInterface>.CreateChannel(netPipeBinding, endpointAddress);
                log.Debug("daltetec-open::daltetec-open Connected to Named Pipe LaunchEPCMonitor Server ");
                pipeProxy.SendEPCParams(launchParams);
                result = true;
            }
            catch (Exception ex)
            {
                log.Error("daltetec-open::LaunchEPC, Exception while launching EPC.", ex);
                result = false;
            }
            finally
            {
                if (pipeProxy != null)
                {
                    ((IClientChannel)pipeProxy).Abort();
                }
            }
            log.Debug("daltetec-open::SendEpcParameters::result::" + result.ToString());
            return result;
        }

        /// <summary>
        /// Checks if Named pipe is present/alive.
        /// </summary>
        /// <param name="namedPipeUrl"></param>
        /// <returns></returns>
        public bool IsAppRunning(string namedPipeUrl)
        {
            bool isAppRunning;
            NetNamedPipeBinding netPipeBinding = new NetNamedPipeBinding(NetNamedPipeSecurityMode.None);
            EndpointAddress endpointAddress = new EndpointAddress(new Uri(namedPipeUrl));
            LaunchEPCInterface pipeProxy = ChannelFactory<LaunchEPCInterface>.CreateChannel(netPipeBinding, endpointAddress);
            try
            {
                isAppRunning = pipeProxy.IsAlive();
            }
            catch (Exception e)
            {
                log.Error(e.Message);
                isAppRunning = false;
            }
            finally
            {
                ((IClientChannel)pipeProxy).Abort();
            }
            return isAppRunning;
        }
    }
}
