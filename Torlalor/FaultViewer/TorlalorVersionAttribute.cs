/*
 * Assembly-level attribute that keeps a dotted version string and, when constructed, splits it
 * into four integer parts read back through read-only properties.
 */
using System;

namespace Torlalor.FaultViewer
{
    [AttributeUsage(System.AttributeTargets.Assembly, AllowMultiple=false)]
    public class TorlalorVersionAttribute : System.Attribute
    {
        //Version-1.4.1.11
        private string version;
        private int major;
        private int minor;
        private int featurePack;
        private int build;

        public TorlalorVersionAttribute(string Version)  
        {
            version = Version;
            // parse reads the Version property, which returns the field just set, so it must run
            // after the assignment; a null string fails at Split.
            parse();
        }

        private void parse()
        {
            String[] ar = Version.Split('.');
            major = Int32.Parse(ar[0]);
            // left is given the part's full length, so Minor parses the whole second part.
            minor = Int32.Parse(left(ar[1], ar[1].Length));
            featurePack = Int32.Parse(ar[2]);
            build = Int32.Parse(ar[3]);
        }

        private string left(string inStr, int len)
        {
            return inStr.Substring(0, len);
        }

        private string right(string inStr, int len)
        {
            return inStr.Substring(inStr.Length - len);
        }

        public string Version { get { return version; } } 
        public int Major { get { return major; } }
        public int Minor { get { return minor; } }
        public int FeaturePack { get { return featurePack; } }
        public int Build { get { return build; } }

    }
}
