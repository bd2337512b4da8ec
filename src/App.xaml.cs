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
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // Switch names are stored lower-case without prefixes, so "/client" and "-Client" are
            // equivalent.
            ArgsUtils.Arguments arguments = ArgsUtils.GetArguments(e.Args);
            if (arguments.HasArgument("client"))
            {
                App.CommandLineClientName = arguments.GetArgument("client");
            }
            if (arguments.HasArgument("connectionstring"))
            {
                App.ConnectionString = arguments.GetArgument("ConnectionString");
            }
            if (arguments.HasArgument("UseImpersonate"))
            {
                this.UseImpersonate = true;
            }
            Report report = null;
            if (arguments.HasArgument("AutoPost"))
            {
                try
                {
                    string clientName = string.Empty;
                    // A client given on the command line takes precedence over the ClientName app
                    // setting.
                    if (!string.IsNullOrEmpty(App.CommandLineClientName))
                    {
                        clientName = App.CommandLineClientName;
                    }
                    else
                    {
                        clientName = ConfigurationManager.AppSettings["ClientName"];
                    }
                    if (this.UseImpersonate)
                    {
                        ConfigurationManager.AppSettings["UseImpersonation"].AsBool(false);
                        string impersonate_domain = ConfigurationManager.AppSettings["ImpersonateDomain"];
                        string impersonate_user = ConfigurationManager.AppSettings["ImpersonateUser"];
                        string impersonate_password = ConfigurationManager.AppSettings["ImpersonatePassword"];
                        // The report is read inside the delegate so that it runs under the
                        // impersonated account. The result reaches the outer scope only through
                        // the captured "report" variable.
                        Impersonation.ImpersonateUser(impersonate_domain, impersonate_user, impersonate_password, delegate()
                        {
                            // "Yesterday" uses local time with the time of day dropped. A run just
                            // after midnight therefore reports the day that has just ended.
                            DateTime dateTime = DateTime.Now;
                            dateTime = dateTime.AddDays(-1.0);
                            report = Report.GetDaily(dateTime.Date);
                        });
                    }
                    else
                    {
                        DateTime dateTime = DateTime.Now;
                        dateTime = dateTime.AddDays(-1.0);
                        report = Report.GetDaily(dateTime.Date);
                    }
                    // If no report was assigned, this line throws and the catch below prints the
                    // message instead of posting.
                    string url = UrlBuilder.GetURL(clientName, report.Results);
                    using (HttpClient client = new HttpClient())
                    {
                        // Blocking on Result wraps failures in AggregateException, so the printed
                        // message may be the wrapper's rather than the HTTP error's.
                        string response = client.GetStringAsync(url).Result;
                        Console.WriteLine(response);
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                    // Waits for a key so the error stays visible before the application shuts
                    // down.
                    Console.ReadLine();
                }
                // An auto-post run always ends here, whether it succeeded or failed. Without
                // AutoPost, startup continues to the window named in StartupUri.
                Current.Shutdown();
            }
        }

        /// <summary>
        /// Static so the value set at startup is visible elsewhere in the application. It stays
        /// empty unless /client is given.
        /// </summary>
        public static string CommandLineClientName = string.Empty;

        public static string ConnectionString = string.Empty;

        public bool AutoPost;

        public bool UseImpersonate;
    }

    /// <summary>
    /// Parses "/name value" or "-name value" pairs and bare "/flag" switches from the command line
    /// into a list that is searched by name.
    /// </summary>
    public class ArgsUtils
    {
        public static ArgsUtils.Arguments GetArguments(params string[] Arguments)
        {
            ArgsUtils.Arguments arguments = new ArgsUtils.Arguments();
            for (int i = 0; i < Arguments.Length; i++)
            {
                // The value token is not skipped by the loop. It is ignored on the next pass only
                // because it lacks a leading "/" or "-". Bare tokens with no preceding switch are
                // dropped the same way.
                if (Arguments[i].StartsWith("/") || Arguments[i].StartsWith("-"))
                {
                    // A token counts as the switch's value only if it does not itself start with
                    // "/" or "-". So "-limit -5" yields two flags, "limit" and "5", rather than a
                    // value of -5.
                    if (i + 1 < Arguments.Length && !Arguments[i + 1].StartsWith("/") && !Arguments[i + 1].StartsWith("-"))
                    {
                        // Every "-", "/" and quote is removed anywhere in the name, not just at
                        // the start. For example, "/Auto-Post" and "--autopost" both become
                        // "autopost". Only quotes are stripped from the value.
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

        internal class Argument
        {
            public string Name { get; private set; }

            public string Value { get; private set; }

            internal static ArgsUtils.Argument Set(string Name, string Value)
            {
                return new ArgsUtils.Argument
                {
                    Name = Name,
                    Value = Value
                };
            }

            internal static ArgsUtils.Argument SetFlag(string Name)
            {
                return new ArgsUtils.Argument
                {
                    Name = Name,
                    Value = null
                };
            }
        }

        public class Arguments
        {
            private List<ArgsUtils.Argument> _Arguments = new List<ArgsUtils.Argument>();

            internal Arguments()
            {
            }

            internal void AddArgument(string Name, string Value)
            {
                this._Arguments.Add(ArgsUtils.Argument.Set(Name, Value));
            }

            internal void AddFlag(string Name)
            {
                this._Arguments.Add(ArgsUtils.Argument.SetFlag(Name));
            }

            public bool HasArgument(string Name)
            {
                // Lookups ignore case, so "ConnectionString" finds the name stored as
                // "connectionstring".
                return this._Arguments.Any((ArgsUtils.Argument arg) => arg.Name.Equals(Name, StringComparison.InvariantCultureIgnoreCase));
            }

            public string[] GetArguments(string Name)
            {
                return (from arg in this._Arguments
                        where arg.Name.Equals(Name, StringComparison.InvariantCultureIgnoreCase)
                        select arg.Value).ToArray<string>();
            }

            public string GetArgument(string Name)
            {
                // When a switch is repeated, the first occurrence wins. Use GetArguments(name) to
                // see all of them.
                ArgsUtils.Argument argument = this._Arguments.FirstOrDefault((ArgsUtils.Argument arg) => arg.Name.Equals(Name, StringComparison.InvariantCultureIgnoreCase));
                string result2;
                // Null is returned both for an absent switch and for a flag given without a value.
                // Use HasArgument to tell these apart.
                if (argument == null)
                {
                    result2 = null;
                }
                else
                {
                    result2 = argument.Value;
                }
                return result2;
            }

            public T GetArgument<T>(string Name)
            {
                ArgsUtils.Argument argument = this._Arguments.FirstOrDefault((ArgsUtils.Argument arg) => arg.Name.Equals(Name, StringComparison.InvariantCultureIgnoreCase));
                T result2;
                // An absent switch and a value-less flag both give default(T), for example 0 for
                // int or false for bool.
                if (argument == null)
                {
                    result2 = default(T);
                }
                else if (argument.Value == null)
                {
                    result2 = default(T);
                }
                else
                {
                    try
                    {
                        // Convert.ChangeType parses with the current culture. When it throws, the
                        // type-specific TryParse calls below are tried. Any type not listed ends
                        // as default(T) instead of an exception.
                        return (T)((object)Convert.ChangeType(argument.Value, typeof(T)));
                    }
                    catch
                    {
                        bool v;
                        if (typeof(T).Equals(typeof(bool)) && bool.TryParse(argument.Value, out v))
                        {
                            return (T)((object)Convert.ChangeType(v, typeof(T)));
                        }
                        Guid guid;
                        if (typeof(T).Equals(typeof(Guid)) && Guid.TryParse(argument.Value, out guid))
                        {
                            return (T)((object)Convert.ChangeType(guid, typeof(T)));
                        }
                        double num;
                        if (typeof(T).Equals(typeof(double)) && double.TryParse(argument.Value, out num))
                        {
                            return (T)((object)Convert.ChangeType(num, typeof(T)));
                        }
                        float f;
                        if (typeof(T).Equals(typeof(float)) && float.TryParse(argument.Value, out f))
                        {
                            return (T)((object)Convert.ChangeType(f, typeof(T)));
                        }
                        long num2;
                        if (typeof(T).Equals(typeof(long)) && long.TryParse(argument.Value, out num2))
                        {
                            return (T)((object)Convert.ChangeType(num2, typeof(T)));
                        }
                        int num3;
                        if (typeof(T).Equals(typeof(int)) && int.TryParse(argument.Value, out num3))
                        {
                            return (T)((object)Convert.ChangeType(num3, typeof(T)));
                        }
                        if (typeof(T).Equals(typeof(bool?)))
                        {
                            return bool.TryParse(argument.Value, out v) ? (T)((object)v) : default(T);
                        }
                        if (typeof(T).Equals(typeof(Guid?)))
                        {
                            return Guid.TryParse(argument.Value, out guid) ? (T)((object)guid) : default(T);
                        }
                        if (typeof(T).Equals(typeof(double)))
                        {
                            return double.TryParse(argument.Value, out num) ? (T)((object)Convert.ChangeType(num, typeof(T))) : default(T);
                        }
                        if (typeof(T).Equals(typeof(float)))
                        {
                            return float.TryParse(argument.Value, out f) ? (T)((object)Convert.ChangeType(f, typeof(T))) : default(T);
                        }
                        if (typeof(T).Equals(typeof(long)))
                        {
                            return long.TryParse(argument.Value, out num2) ? (T)((object)Convert.ChangeType(num2, typeof(T))) : default(T);
                        }
                        if (typeof(T).Equals(typeof(int)))
                        {
                            return int.TryParse(argument.Value, out num3) ? (T)((object)Convert.ChangeType(num3, typeof(T))) : default(T);
                        }
                        if (typeof(T).Equals(typeof(string)))
                        {
                            return (T)((object)Convert.ChangeType(argument.Value, typeof(T)));
                        }
                        result2 = default(T);
                    }
                }
                return result2;
            }
        }
    }
}
