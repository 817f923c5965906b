// Stand-in for Config.Net's ConfigurationBuilder: builds a live object implementing a settings
// interface whose property reads and writes go to an INI file or the app config store.
using Castle.DynamicProxy;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Config.Net
{
    /// <summary>
    /// Builds a Castle DynamicProxy object for the settings interface with no target, so every
    /// property get or set runs SettingsInterceptor against the store chosen by the last UseIniFile
    /// or UseAppConfig call. A property of interface type gets one cached child proxy that shares
    /// the store and prefixes its keys with the property name and a dot. A getter converts the
    /// stored string with the invariant culture; if no value is stored, it falls back to the Option
    /// default, then to the type's default. IniFileStore loads the file once and rewrites the whole
    /// file, sorted by section, on each write.
    /// </summary>
    public class ConfigurationBuilder<T> where T : class
    {
        private static readonly ProxyGenerator Generator = new ProxyGenerator();

        private IConfigStore _store;

        public ConfigurationBuilder<T> UseIniFile(string iniFilePath)
        {
            _store = new IniFileStore(iniFilePath);
            return this;
        }

        public ConfigurationBuilder<T> UseAppConfig()
        {
            _store = new AppConfigStore();
            return this;
        }

        public T Build()
        {
            return (T)Create(typeof(T), _store, "");
        }

        internal static object Create(Type type, IConfigStore store, string prefix)
        {
            return Generator.CreateInterfaceProxyWithoutTarget(type, new SettingsInterceptor(store, prefix));
        }
    }

    internal interface IConfigStore
    {
        string Read(string key);

        void Write(string key, string value);
    }

    internal class SettingsInterceptor : IInterceptor
    {
        private readonly IConfigStore _store;
        private readonly string _prefix;
        private readonly Dictionary<string, object> _children = new Dictionary<string, object>();

        public SettingsInterceptor(IConfigStore store, string prefix)
        {
            _store = store;
            _prefix = prefix;
        }

        public void Intercept(IInvocation invocation)
        {
            MethodInfo method = invocation.Method;
            bool isGet = method.Name.StartsWith("get_");
            PropertyInfo property = method.DeclaringType.GetProperty(method.Name.Substring(4));
            string key = _prefix + property.Name;
            if (property.PropertyType.IsInterface)
            {
                if (isGet)
                {
                    if (!_children.TryGetValue(key, out object child))
                    {
                        child = ConfigurationBuilder<object>.Create(property.PropertyType, _store, key + ".");
                        _children[key] = child;
                    }
                    invocation.ReturnValue = child;
                }
                return;
            }
            if (!isGet)
            {
                _store.Write(key, Convert.ToString(invocation.Arguments[0], CultureInfo.InvariantCulture));
                return;
            }
            string stored = _store.Read(key);
            if (stored != null)
            {
                invocation.ReturnValue = Convert.ChangeType(stored, property.PropertyType, CultureInfo.InvariantCulture);
                return;
            }
            OptionAttribute option = property.GetCustomAttribute<OptionAttribute>();
            if (option?.DefaultValue != null)
            {
                invocation.ReturnValue = Convert.ChangeType(option.DefaultValue, property.PropertyType, CultureInfo.InvariantCulture);
            }
            else
            {
                invocation.ReturnValue = property.PropertyType.IsValueType ? Activator.CreateInstance(property.PropertyType) : null;
            }
        }
    }

    /// <summary>
    /// Keys "A.B.C" live in section [A.B] as C; keys without a dot stand before any section. The
    /// file is read once; each write rewrites it.
    /// </summary>
    internal class IniFileStore : IConfigStore
    {
        private readonly string _path;
        private readonly Dictionary<string, string> _values = new Dictionary<string, string>();

        public IniFileStore(string path)
        {
            _path = path;
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
            if (!File.Exists(path))
            {
                File.WriteAllText(path, "");
            }
            string section = "";
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line.Substring(1, line.Length - 2) + ".";
                }
                else if (line.Contains("=") && !line.StartsWith(";"))
                {
                    int eq = line.IndexOf('=');
                    _values[(section == "." ? "" : section) + line.Substring(0, eq).Trim()] = line.Substring(eq + 1);
                }
            }
        }

        public string Read(string key)
        {
            lock (_values)
            {
                _values.TryGetValue(key, out string value);
                return value;
            }
        }

        public void Write(string key, string value)
        {
            lock (_values)
            {
                _values[key] = value;
                IEnumerable<string> lines = _values.GroupBy(p => SectionOf(p.Key)).OrderBy(g => g.Key)
                    .SelectMany(g => (g.Key == "" ? new string[0] : new[] { "[" + g.Key + "]" })
                        .Concat(g.Select(p => p.Key.Substring(p.Key.LastIndexOf('.') + 1) + "=" + p.Value)));
                File.WriteAllLines(_path, lines);
            }
        }

        private static string SectionOf(string key)
        {
            int dot = key.LastIndexOf('.');
            return dot < 0 ? "" : key.Substring(0, dot);
        }
    }

    /// <summary>
    /// Reads the running program's appSettings; writes stay in memory for the process.
    /// </summary>
    internal class AppConfigStore : IConfigStore
    {
        private readonly Dictionary<string, string> _written = new Dictionary<string, string>();

        public string Read(string key)
        {
            lock (_written)
            {
                return _written.TryGetValue(key, out string value) ? value : ConfigurationManager.AppSettings[key];
            }
        }

        public void Write(string key, string value)
        {
            lock (_written)
            {
                _written[key] = value;
            }
        }
    }
}
