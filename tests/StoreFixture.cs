using System;
using System.IO;
using System.Xml.Linq;
using Pelvenia.Security;
using Xunit;

// PelveniaSecurity is a static singleton: no two tests may use it at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Pelvenia.Tests
{
    static class Store
    {
        /// <summary>
        /// Copies the shipped store, or one holding the given Security content, to a temporary
        /// folder and configures PelveniaSecurity on the copy. Returns the copy's path.
        /// </summary>
        public static string Configure(string securityContent = null)
        {
            var folder = Path.Combine(Path.GetTempPath(), "pelvenia-tests", Guid.NewGuid().ToString());
            Directory.CreateDirectory(folder);
            var file = Path.Combine(folder, "Security.xml");
            if (securityContent == null)
                File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Security.xml"), file);
            else
                File.WriteAllText(file, "<Security>" + securityContent + "</Security>");
            PelveniaSecurity.ConfigureSecurity(file);
            return file;
        }

        public static XElement Saved(string file)
        {
            return XElement.Load(file);
        }
    }
}
