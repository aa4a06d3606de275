using System;
using System.IO;
using System.Xml.Linq;

namespace AbLiteRegistration
{
    /// <summary>
    /// What the user registered with.
    /// </summary>
    public class UserInfo
    {
        public string email;
    }

    /// <summary>
    /// Keeps the registered user's info in the file userinfo.xml of the user's Obrotia folder
    /// (ApplicationData\Obrotia), shared by the maker's applications.
    /// </summary>
    public static class UserInfoHelper
    {
        public static string FilePath
        {
            get
            {
                return Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Obrotia"), "userinfo.xml");
            }
        }

        /// <summary>
        /// With a userInfo, writes it when there is no file yet or overwrite is set, and returns it.
        /// Without one, returns the info from the file (an empty info when there is none).
        /// </summary>
        public static UserInfo SetAndReturnUserInfoFromObrotiaFolderFile(UserInfo userInfo, bool overwrite)
        {
            if (userInfo != null)
            {
                if (overwrite || !File.Exists(FilePath))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
                    new XElement("userinfo", new XElement("email", userInfo.email ?? "")).Save(FilePath);
                }
                return userInfo;
            }
            if (!File.Exists(FilePath)) return new UserInfo();
            try
            {
                return new UserInfo { email = (string)XElement.Load(FilePath).Element("email") };
            }
            catch (Exception)
            {
                return new UserInfo();
            }
        }
    }
}
