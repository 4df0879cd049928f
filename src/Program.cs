/*
 * Entry point, which runs Main twice. The first call, in the default AppDomain, creates a new
 * domain with application-base probing disabled and re-executes the assembly there. The second
 * call enforces a single instance with a named mutex, shows a splash screen unless the arguments
 * ask for silent or help, and resolves dependencies from assemblies embedded as manifest
 * resources. It then hands control to AppProxy. Static helpers here also show fatal errors as a
 * message box or on the console for App.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Linq;
using System.Collections.Generic;
using System.Security;
using System.Security.Permissions;
using System.Security.Principal;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Controls;
using System.Threading;
using System.Windows.Threading;

namespace SetupRST
{
    class Program
    {
        private const int LoadLibrarySearchSystem32 = 0x00000800;
        private const int ErrorInstallAlreadyRunning = 1618;
        private const int ErrorInstallFailure = 1603;

        [DllImport("kernel32.dll")]
        public static extern bool SetDefaultDllDirectories(int directoryFlags);

        [STAThread]
        public static int Main(string[] args)
        {
            try
            {
                // Limits native DLL search to System32 before anything else loads.
                SetDefaultDllDirectories(LoadLibrarySearchSystem32);
                if (AppDomain.CurrentDomain.IsDefaultAppDomain())
                {
                    AppDomainSetup setup = AppDomain.CurrentDomain.SetupInformation;
                    // With probing off, dependencies must come through Resolve from embedded
                    // resources.
                    setup.DisallowApplicationBaseProbing = true;

                    PermissionSet permissionSet = new PermissionSet(PermissionState.Unrestricted);

                    AppDomain domain = AppDomain.CreateDomain("SetupRSTDomain", null, setup, permissionSet);
                    // The inner Main's return value becomes the process exit code.
                    return domain.ExecuteAssembly(typeof(Program).Assembly.Location, args);
                }

                // The mutex is held for the whole run. A second instance returns 1618 at once,
                // without a splash screen or window.
                using (new Mutex(true, "SetupRST_Mutex", out bool mutexCreated))
                {
                    if (!mutexCreated)
                    { 
                        return ErrorInstallAlreadyRunning;
                    }

                    if (!IsSilent(args))
                    {
                        var splash = new SplashScreen("SetupRST.splash.png");
                        splash.Show();
                    }

                    // Installed before AppProxy is created, so the assemblies it references can be
                    // resolved from embedded resources.
                    AppDomain.CurrentDomain.AssemblyResolve += Resolve;
                    AppDomain.CurrentDomain.ReflectionOnlyAssemblyResolve += Resolve;
                    AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;

                    AppProxy appProxy = new AppProxy();
                    return appProxy.RunApp(args);
                }
            }
            catch (Exception e)
            {
                // Anything that escapes setup is shown in a message box and ends with 1603.
                HandleFatalExceptionWithPrompt(e.HResult);
                return ErrorInstallFailure;
            }
        }

        /// <param name="errorCode">Managed exception's HResult</param>
        public static void HandleFatalExceptionWithPrompt(int errorCode)
        {
            // English fallback for when localization is not loaded yet. The code is printed as
            // eight hex digits, so 1603 appears as 0x00000643.
            string newLine = Environment.NewLine;

            string message = $"The Intel® Rapid Storage Technology installer ran into problem.{newLine}" +
                             $" {newLine}" +
                             $" Internal error code: 0x{errorCode:X8} {newLine}" +
                             $" {newLine}" +
                             $" Visit support.example for help.";

            string caption = "APPLICATION FAILED TO LAUNCH";

            if (IsLocalizationLoaded())
            {
                message = CreateLocalizedErrorMessage(errorCode);
                caption = CreateLocalizedErrorCaption();
            }

            MessageBox.Show(message, caption, MessageBoxButton.OK, MessageBoxImage.Exclamation);
        }

        public static void HandleExceptionToConsole(int errorCode)
        {
            // Always uses the localized resource, which resolves the localization assembly through
            // Resolve if needed.
            string errorMessage = CreateLocalizedErrorMessage(errorCode);
            ConsoleManager.AttachConsole();
            Console.WriteLine(string.Empty);
            Console.Write(errorMessage);
            ConsoleManager.DetachConsole();
        }

        public static bool IsOsSupported()
        {
            // Requires version 10.0 or later; for example, 6.3 fails.
            var min_supported_os = new Version(10, 0);
            return (Environment.OSVersion.Version >= min_supported_os);
        }

        /// <summary>
        /// Only shows the prompt; it neither sets an exit code nor marks the exception handled.
        /// </summary>
        private static void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            if (e.ExceptionObject is Exception ex)
            {
                HandleFatalExceptionWithPrompt(ex.HResult);
            }
        }

        private static Assembly Resolve(object sender, ResolveEventArgs args)
        {
            AppDomain domain = (AppDomain)sender;

            // Returns an assembly already loaded under the same full name, so it is not loaded a
            // second time.
            IEnumerable<Assembly> loadedAssemblies = domain.GetAssemblies().Where(a => a.FullName == args.Name);
            if (loadedAssemblies.Any())
            {
                // we already loaded an assembly
                return loadedAssemblies.FirstOrDefault();
            }

            AssemblyName assemblyNameObject = new AssemblyName(args.Name);

            if (assemblyNameObject.Name == "SetupRST.resources")
            {
                // it's localization culture neutral assembly always present
                return domain.GetAssemblies().FirstOrDefault();

            }

            string resourceName;
            if (assemblyNameObject.Name == "Localization.resources")
            {
                resourceName = GetLocalizationResourcesAssemblyName(assemblyNameObject);
            }
            else
            {
                // Example: a request for "Core, Version=..." looks for the resource
                // "SetupRST.Core.dll". A missing resource returns null and the load fails
                // normally.
                resourceName = $"SetupRST.{assemblyNameObject.Name}.dll";
            }

            if (string.IsNullOrEmpty(resourceName))
            {
                return null;
            }

            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName))
            {
                if (stream == null)
                {
                    return null;
                }

                byte[] assemblyRawBytes = new byte[stream.Length];
                stream.Read(assemblyRawBytes, 0, assemblyRawBytes.Length);

                return Assembly.Load(assemblyRawBytes);
            }
        }

        /// <summary>
        /// Picks the localization resource by culture. Chinese uses the parent tag (zh-CN gives
        /// zh-Hans). Otherwise the full culture name is used if embedded, then the two-letter name,
        /// then "no" for Norwegian variants, and "en" for everything else. For example, fr-CA with
        /// only "fr" embedded gives "fr".
        /// </summary>
        private static string GetLocalizationResourcesAssemblyName(AssemblyName assemblyNameObject)
        {
            List<string> supportedPrefixes = GetSupportedPrefixes();

            string twoLetterISOLanguageName = assemblyNameObject.CultureInfo.TwoLetterISOLanguageName;
            string culture = assemblyNameObject.CultureInfo.Name;
            string ietf_prefix = "en";
            if (twoLetterISOLanguageName == "zh")
            {
                ietf_prefix = assemblyNameObject.CultureInfo.Parent.IetfLanguageTag;
            }
            else if (supportedPrefixes.Contains(culture))
            {
                ietf_prefix = culture;
            }
            else if (supportedPrefixes.Contains(twoLetterISOLanguageName))
            {
                ietf_prefix = twoLetterISOLanguageName;
            }
            else if (twoLetterISOLanguageName == "no" || twoLetterISOLanguageName == "nb" || twoLetterISOLanguageName == "nn")
            {
                // Norwegian specific case
                ietf_prefix = "no";
            }

            return $"SetupRST.Localization.resources.{ietf_prefix}.dll";
        }

        private static bool IsLocalizationLoaded()
        {
            return AppDomain.CurrentDomain.GetAssemblies().Any(a => a.FullName.StartsWith("Localization.resources"));
        }

        private static List<string> GetSupportedPrefixes()
        {
            // Extract all supported cultures from embedded resources
            Regex pattern = new Regex(@"SetupRST.Localization.resources.(.*).dll");
            string[] resourceNames = Assembly.GetExecutingAssembly().GetManifestResourceNames();
            List<string> supportedPrefixes = new List<string>();

            foreach (string name in resourceNames)
            {
                Match match = pattern.Match(name);

                if (match.Success)
                {
                    // Group 1 is the text between the prefix and ".dll", such as a culture name.
                    supportedPrefixes.Add(match.Groups[1].Value);
                }
            }

            return supportedPrefixes;
        }

        private static string CreateLocalizedErrorMessage(int errorCode)
        {
            return string.Format(Localization.Languages.Resources.ERROR_FATAL_GENERIC, errorCode);
        }

        private static string CreateLocalizedErrorCaption()
        {
            return Localization.Languages.Resources.APP_FAILED_CAPTION;
        }

        /// <summary>
        /// Determines if there any run parameters for the program that indicate it is to be launched silently
        /// </summary>
        /// <param name="args">The commnad line arguments for the program</param>
        /// <returns> True if any silent run parameters are found, false if not</returns>
        private static bool IsSilent(string[] args)
        {
            // Accepts one or two leading dashes or a slash. For example, "--Silent" becomes
            // "silent", "/S" becomes "s", and "-?" matches, while "-" alone is too short.
            bool silentMode = args.Any(x =>
            {
                if (!String.IsNullOrEmpty(x)
                    && x.Length >= 2
                    && (x[0] == '-' || x[0] == '/'))
                {
                    string option = x.ToLower();
                    option = (x[0] == '-' && x[1] == '-') ? option.Remove(0, 2) : option.Remove(0, 1);
                    return option == "s"
                        || option == "silent"
                        || option == "help"
                        || option == "?";
                }

                return false;
            });
            return silentMode;
        }
    }
}
