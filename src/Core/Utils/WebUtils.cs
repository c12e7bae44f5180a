/*
 * Offers two file helpers: FileUtils finds a free file name by adding or raising a numeric "_N"
 * suffix, and WebUtils saves a posted file, creating its folder first.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.IO;

namespace Welririx.Core.Utils
{
    /// <summary>
    /// FileUtils class.
    /// Encapsulates functionality related to file system operations
    /// like retrieving a filename that does not already exist.
    /// </summary>
    public class FileUtils
    {
        public FileUtils()
        {

        }

        ~FileUtils()
        {

        }

        /// <summary>
        /// Loops while a file of the current name exists, for at most 999,999 tries, and returns
        /// only the file name. For example, "a.txt": the suffix "a" is not a number, so the result
        /// is "a_1.txt"; if that also exists, "1" is read and raised, giving "a_2.txt".
        /// "my_file.txt" becomes "my_file_1.txt".
        /// </summary>
        public string GetUniqueFileName(string fName)
        {
            string orgName = fName;

            int maxVal = 1000000;
            int nRepeats = 1;
            int nextVal = 1;

            while (File.Exists(orgName) && nRepeats < maxVal)
            {
                string prefix = Path.GetFileNameWithoutExtension(orgName);
                string name = "";
                if (prefix.LastIndexOf("_") > 0)
                    name = prefix.Substring(0, prefix.LastIndexOf("_"));
                else
                    name = prefix;
                string num = prefix.Substring(prefix.LastIndexOf("_") + 1);
                try
                {
                    nextVal = Convert.ToInt32(num);
                    nextVal++;
                }
                catch (Exception)
                {
                    name = prefix;
                }
                orgName = Path.GetDirectoryName(orgName) + Path.DirectorySeparatorChar + name + "_" + nextVal.ToString() + Path.GetExtension(orgName);
                nRepeats++;
            }

            return Path.GetFileName(orgName);
        }
    }//FileUtils

    public static class WebUtils
    {
        /// <summary>
        /// The directory of the target path is created when missing, so SaveAs does not fail on a
        /// new folder.
        /// </summary>
        public static void UploadFile(HtmlInputFile inputFile, string path)
        {
            string dir = Path.GetDirectoryName(path);
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
            inputFile.PostedFile.SaveAs(path);
        }
    }
}
