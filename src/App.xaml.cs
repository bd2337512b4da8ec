/*
 * Reads the command-line switches at startup and keeps the client name, connection string and
 * impersonation choice in App fields. When the AutoPost switch is present, it runs a job with no
 * window: it builds yesterday's daily report, optionally under other credentials, turns the client
 * name and report results into a URL, fetches that URL over HTTP, prints the reply and shuts the
 * application down. ArgsUtils.GetArguments turns the raw tokens into an Arguments list, and the
 * handler queries that list by name without regard to case.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net.Http;
using System.Windows;
using SelvoTec.Helpers;

namespace SelvoTec
{
    public partial class App : Application
    {
        /// <summary>
        /// Sets the static fields from the switches first, because the AutoPost branch below reads
        /// them.
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // For the tokens /client X -UseImpersonate /AutoPost, this yields the named value
            // client=X and two flags, useimpersonate and autopost.
            var arguments = ArgsUtils.GetArguments(e.Args);
            if (arguments.HasArgument("client"))
            {
                CommandLineClientName = arguments.GetArgument("client");
            }
            if (arguments.HasArgument("connectionstring"))
            {
                // The lookup ignores case, so this mixed-case name still finds the stored
                // lowercase name connectionstring.
                ConnectionString = arguments.GetArgument("ConnectionString");
            }
            // Only the presence of the name is checked here, so the switch counts even if a value
            // follows it.
            if (arguments.HasArgument("UseImpersonate"))
            {
                UseImpersonate = true;
            }
            Report report = null;
            if (arguments.HasArgument("AutoPost"))
            {
                try
                {
                    // A non-empty command-line client overrides the ClientName app setting. An
                    // empty string counts as not given.
                    string clientName = string.Empty;
                    if (!string.IsNullOrEmpty(CommandLineClientName))
                    {
                        clientName = CommandLineClientName;
                    }
                    else
                    {
                        clientName = ConfigurationManager.AppSettings["ClientName"];
                    }
                    if (UseImpersonate)
                    {
                        ConfigurationManager.AppSettings["UseImpersonation"].AsBool(false);
                        string impersonate_domain = ConfigurationManager.AppSettings["ImpersonateDomain"];
                        string impersonate_user = ConfigurationManager.AppSettings["ImpersonateUser"];
                        string impersonate_password = ConfigurationManager.AppSettings["ImpersonatePassword"];
                        // report is assigned only inside this delegate. The URL step reads
                        // report.Results after this call, so a null report there throws and is
                        // caught below.
                        Impersonation.ImpersonateUser(impersonate_domain, impersonate_user, impersonate_password, delegate()
                        {
                            // The date is local yesterday at midnight: at 10:30 on the 15th this
                            // gives the 14th at 00:00.
                            report = Report.GetDaily(DateTime.Now.AddDays(-1).Date);
                        });
                    }
                    else
                    {
                        report = Report.GetDaily(DateTime.Now.AddDays(-1).Date);
                    }
                    string url = UrlBuilder.GetURL(clientName, report.Results);
                    using (var client = new HttpClient())
                    {
                        // .Result blocks the startup thread until the reply arrives. A failed
                        // request surfaces here as an exception and lands in the catch below.
                        string response = client.GetStringAsync(url).Result;
                        Console.WriteLine(response);
                    }
                }
                catch (Exception ex)
                {
                    // ReadLine holds the process until Enter is pressed, so the message stays
                    // readable before shutdown.
                    Console.WriteLine(ex.Message);
                    Console.ReadLine();
                }
                // Shutdown runs after both success and failure, but only in AutoPost mode. Without
                // AutoPost, startup continues normally.
                Current.Shutdown();
            }
        }

        /// <summary>
        /// An empty string means no client was given on the command line.
        /// </summary>
        public static string CommandLineClientName = string.Empty;

        public static string ConnectionString = string.Empty;

        public bool AutoPost;

        public bool UseImpersonate;
    }

    public class ArgsUtils
    {
        /// <summary>
        /// Walks the tokens once. A token starting with "/" or "-" becomes a name. A plain token
        /// that was not taken as a value is ignored. Repeated names are all kept.
        /// </summary>
        public static Arguments GetArguments(params string[] Arguments)
        {
            var arguments = new Arguments();
            for (int i = 0; i < Arguments.Length; i++)
            {
                if (Arguments[i].StartsWith("/") || Arguments[i].StartsWith("-"))
                {
                    // The value is taken only if a next token exists and it is not itself a
                    // switch. The consumed value is visited again next pass but skipped, since it
                    // does not start with a switch character.
                    if (i + 1 < Arguments.Length && !Arguments[i + 1].StartsWith("/") && !Arguments[i + 1].StartsWith("-"))
                    {
                        // Names are lowercased and lose every "-", "/" and quote anywhere in them,
                        // so --Client becomes client and /a-b becomes ab. Values only lose quotes
                        // and keep their case.
                        arguments.AddArgument(Arguments[i].ToLower().Replace("-", string.Empty).Replace("/", string.Empty).Replace("\"", string.Empty), Arguments[i + 1].Replace("\"", string.Empty));
                    }
                    else
                    {
                        arguments.AddFlag(Arguments[i].ToLower().Replace("-", string.Empty).Replace("/", string.Empty).Replace("\"", string.Empty));
                    }
                }
            }
            return arguments;
        }

        /// <summary>
        /// Read-only outside its factories. A null Value marks a flag.
        /// </summary>
        internal class Argument
        {
            public string Name { get; private set; }

            public string Value { get; private set; }

            internal static Argument Set(string Name, string Value)
            {
                return new Argument
                {
                    Name = Name,
                    Value = Value
                };
            }

            internal static Argument SetFlag(string Name)
            {
                return new Argument
                {
                    Name = Name,
                    Value = null
                };
            }
        }

        public class Arguments
        {
            /// <summary>
            /// Keeps command-line order, which decides which match the single-value lookups return.
            /// </summary>
            private List<Argument> _Arguments = new List<Argument>();

            internal Arguments()
            {
            }

            internal void AddArgument(string Name, string Value)
            {
                _Arguments.Add(Argument.Set(Name, Value));
            }

            internal void AddFlag(string Name)
            {
                _Arguments.Add(Argument.SetFlag(Name));
            }

            public bool HasArgument(string Name)
            {
                // True for both flags and named values.
                return _Arguments.Any(arg => arg.Name.Equals(Name, StringComparison.InvariantCultureIgnoreCase));
            }

            /// <summary>
            /// Returns every value for a repeated name in command-line order, with null for each
            /// flag occurrence.
            /// </summary>
            public string[] GetArguments(string Name)
            {
                return (from arg in _Arguments
                        where arg.Name.Equals(Name, StringComparison.InvariantCultureIgnoreCase)
                        select arg.Value).ToArray();
            }

            /// <summary>
            /// Returns null both when the name is missing and when it is a flag. Use HasArgument to
            /// tell these apart.
            /// </summary>
            public string GetArgument(string Name)
            {
                var argument = _Arguments.FirstOrDefault(arg => arg.Name.Equals(Name, StringComparison.InvariantCultureIgnoreCase));
                if (argument == null)
                {
                    return null;
                }
                return argument.Value;
            }

            /// <summary>
            /// Missing names and flags give default(T). For example, "42" read as int gives 42,
            /// while "abc" read as int fails every path and gives 0.
            /// </summary>
            public T GetArgument<T>(string Name)
            {
                var argument = _Arguments.FirstOrDefault(arg => arg.Name.Equals(Name, StringComparison.InvariantCultureIgnoreCase));
                if (argument == null)
                {
                    return default(T);
                }
                else if (argument.Value == null)
                {
                    return default(T);
                }
                else
                {
                    try
                    {
                        // Handles strings and IConvertible targets. Targets like Guid or nullable
                        // types throw here and fall to the TryParse chain below.
                        return (T)Convert.ChangeType(argument.Value, typeof(T));
                    }
                    catch
                    {
                        bool boolValue;
                        if (typeof(T).Equals(typeof(bool)) && bool.TryParse(argument.Value, out boolValue))
                        {
                            return (T)Convert.ChangeType(boolValue, typeof(T));
                        }
                        Guid guid;
                        if (typeof(T).Equals(typeof(Guid)) && Guid.TryParse(argument.Value, out guid))
                        {
                            return (T)Convert.ChangeType(guid, typeof(T));
                        }
                        double doubleValue;
                        if (typeof(T).Equals(typeof(double)) && double.TryParse(argument.Value, out doubleValue))
                        {
                            return (T)Convert.ChangeType(doubleValue, typeof(T));
                        }
                        float floatValue;
                        if (typeof(T).Equals(typeof(float)) && float.TryParse(argument.Value, out floatValue))
                        {
                            return (T)Convert.ChangeType(floatValue, typeof(T));
                        }
                        long longValue;
                        if (typeof(T).Equals(typeof(long)) && long.TryParse(argument.Value, out longValue))
                        {
                            return (T)Convert.ChangeType(longValue, typeof(T));
                        }
                        int intValue;
                        if (typeof(T).Equals(typeof(int)) && int.TryParse(argument.Value, out intValue))
                        {
                            return (T)Convert.ChangeType(intValue, typeof(T));
                        }
                        // The nullable branches cast through object so a parsed bool or Guid
                        // becomes a bool? or Guid?. Unparsable text gives null.
                        if (typeof(T).Equals(typeof(bool?)))
                        {
                            return bool.TryParse(argument.Value, out boolValue) ? (T)(object)boolValue : default(T);
                        }
                        if (typeof(T).Equals(typeof(Guid?)))
                        {
                            return Guid.TryParse(argument.Value, out guid) ? (T)(object)guid : default(T);
                        }
                        if (typeof(T).Equals(typeof(double)))
                        {
                            return double.TryParse(argument.Value, out doubleValue) ? (T)Convert.ChangeType(doubleValue, typeof(T)) : default(T);
                        }
                        if (typeof(T).Equals(typeof(float)))
                        {
                            return float.TryParse(argument.Value, out floatValue) ? (T)Convert.ChangeType(floatValue, typeof(T)) : default(T);
                        }
                        if (typeof(T).Equals(typeof(long)))
                        {
                            return long.TryParse(argument.Value, out longValue) ? (T)Convert.ChangeType(longValue, typeof(T)) : default(T);
                        }
                        if (typeof(T).Equals(typeof(int)))
                        {
                            return int.TryParse(argument.Value, out intValue) ? (T)Convert.ChangeType(intValue, typeof(T)) : default(T);
                        }
                        if (typeof(T).Equals(typeof(string)))
                        {
                            return (T)Convert.ChangeType(argument.Value, typeof(T));
                        }
                        // Any other target type whose conversion failed falls back to its default
                        // value.
                        return default(T);
                    }
                }
            }
        }
    }
}
