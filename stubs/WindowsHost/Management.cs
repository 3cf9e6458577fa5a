// Stand-in for WMI (System.Management), which Mono does not implement. It answers a WQL select
// on Win32_ComputerSystem with this machine's values: Domain is its DNS domain, or WORKGROUP,
// the name Windows gives a PC that is in no domain. Only the members the wizard calls are here.
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class SelectQuery
    {
        internal readonly string QueryString;

        public SelectQuery(string queryString)
        {
            QueryString = queryString;
        }
    }

    public class ManagementObjectSearcher
    {
        static readonly Regex Select = new Regex(@"^\s*select\s+.+?\s+from\s+(?<class>\w+)\s*$", RegexOptions.IgnoreCase);
        readonly SelectQuery query;

        public ManagementObjectSearcher(SelectQuery query)
        {
            this.query = query;
        }

        public List<ManagementObject> Get()
        {
            Match select = Select.Match(query.QueryString);
            if (!select.Success) throw new ArgumentException("Invalid query: " + query.QueryString);
            string className = select.Groups["class"].Value;
            if (!string.Equals(className, "Win32_ComputerSystem", StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("Invalid class: " + className);
            }

            // Linux reports an unset domain as "(none)".
            string domain = IPGlobalProperties.GetIPGlobalProperties().DomainName;
            if (string.IsNullOrEmpty(domain) || domain == "(none)") domain = "WORKGROUP";
            ManagementObject computer = new ManagementObject();
            computer.Properties["Domain"] = domain;
            return new List<ManagementObject> { computer };
        }
    }

    public class ManagementObject
    {
        internal readonly Dictionary<string, object> Properties = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public object this[string propertyName]
        {
            get { return Properties[propertyName]; }
        }
    }
}
