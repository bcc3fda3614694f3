using System;
using ZalvaVia.GlobalObjects;

namespace ZalvaVia.Provider
{
    public static class CloudBroker
    {
        /// <summary>
        /// A new provider of the class in this namespace that SiteInfo.CloudProvider names, or null.
        /// </summary>
        public static CloudProvider GetProvider(SiteInfo siteInfo)
        {
            Type type = typeof(CloudProvider).Assembly.GetType(typeof(CloudProvider).Namespace + "." + siteInfo.CloudProvider);
            if (type == null || !typeof(CloudProvider).IsAssignableFrom(type))
            {
                EventManager.WriteMessage(16, "GetProvider", EventLevel.Error, "Cloud provider " + siteInfo.CloudProvider + " of site " + siteInfo.SiteName + " doesn't exist.");
                return null;
            }
            return (CloudProvider)Activator.CreateInstance(type, siteInfo);
        }
    }
}
