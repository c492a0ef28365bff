using System;

namespace Numerics
{
    static class StartupArguments
    {
        public static System.Collections.Generic.IList<string> GetStartupArguments()
        {
            string[] args = null;
            if (AppDomain.CurrentDomain.ActivationContext == null)
            {
                // The application was not clickonce'd, get commandline arguments normally
                string[] cmdLine = System.Environment.GetCommandLineArgs();
                // leave out executable name
                var clearCmdLine = new System.Collections.Generic.List<string>(cmdLine);
                clearCmdLine.RemoveAt(0);
                args = clearCmdLine.ToArray();
            }
            else
            {
                // The application was clickonce'd, get arguments from activation context
                args = AppDomain.CurrentDomain.SetupInformation.ActivationArguments.ActivationData;
            }

            if (args == null)
            {
                args = new string[] { };
            }
            return new System.Collections.Generic.List<string>(args);
        }
    }
}
