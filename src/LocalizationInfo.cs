/*
 * Reads a localization's name and culture from an XML file and attaches a flag.png found in the
 * same folder, if there is one.
 */
using System;
using System.Drawing;
using System.IO;
using System.Xml.Serialization;

namespace Genesis.Localization
{
    [Serializable]
    public sealed class LocalizationInfo : ILocalizationInfo
    {
        [XmlElement]
        public String Name
        {
            get;
            set;
        }

        [XmlElement]
        public String Culture
        {
            get;
            set;
        }

        /// <summary>
        /// Not part of the XML; FromFile sets it from the image file.
        /// </summary>
        [XmlIgnore]
        public Image Flag
        {
            get;
            set;
        }

        public LocalizationInfo()
        {

        }

        public static LocalizationInfo FromFile(String filename)
        {
            LocalizationInfo info;
            // Open and deserialization failures propagate to the caller; DetectAllLocalizations
            // then skips the folder.
            using (Stream reader = new FileStream(filename, FileMode.Open, FileAccess.Read))
            {
                var xs = new XmlSerializer(typeof(LocalizationInfo));
                info= xs.Deserialize(reader) as LocalizationInfo;
            }

            var flagFilename = Path.Combine(Path.GetDirectoryName(filename), "flag.png");
            if (File.Exists(flagFilename))
                info.Flag = Image.FromFile(flagFilename);

            return info;
        }
    }
}
