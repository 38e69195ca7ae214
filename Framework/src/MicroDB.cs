/*
 * Singleton that loads and saves XML documents in a db folder beside the running assembly. Open
 * and Save append the given relative path to that folder. A missing file or I/O error surfaces
 * from XElement.Load or Save.
 */
using System.IO;
using System.Xml.Linq;
using System.Reflection;

namespace Framework
{
    public class MicroDB
    {
        private static MicroDB _instance = new MicroDB();
        private string localDirectory;

        private MicroDB()
        {
            localDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\db\\";
        }

        public static MicroDB Instance
        {
            get
            {
                return _instance;
            }
        }

        public XElement Open(string path)
        {
            string strPath = localDirectory + path;
            return XElement.Load(strPath);
        }

        public void Save(string path, XElement data)
        {
            string strPath = localDirectory + path;
            data.Save(strPath);
        }
    }
}
