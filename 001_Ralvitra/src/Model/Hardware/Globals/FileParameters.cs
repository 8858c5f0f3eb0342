/*
 * Converts four sensor serials and a file version to and from XML held in a fixed-size byte block,
 * through the nested FileFormat type that XmlSerializer works on. Reading Serialized builds a
 * FileFormat from the properties and writes its XML into a zeroed 2592-byte array. Assigning
 * Serialized parses XML back into the properties.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace Ralvitra.Model.Hardware.Globals
{
    public class FileParameters
    {
        public bool ParametersLoaded { get; set; }


        public string FileVersion { get; set; } = "";
        public string LoadCellSn { get; set; } = "";
        public string Geo1Sn { get; set; } = "";
        public string Geo2Sn { get; set; } = "";
        public string Geo3Sn { get; set; } = "";

        public byte[] Serialized
        {
            get
            {
                try
                {
                    FileFormat temp = new FileFormat();
                    temp._fileVersion = FileVersion;
                    temp._loadCellSN = LoadCellSn;
                    temp._geo1SN = Geo1Sn;
                    temp._geo2SN = Geo2Sn;
                    temp._geo3SN = Geo3Sn;

                    // Bytes after the XML stay zero. XML longer than 2592 bytes makes Array.Copy
                    // throw, and the catch then returns null.
                    byte[] byteArray = new byte[2592];
                    Array.Clear(byteArray, 0, byteArray.Length);

                    MemoryStream ms = new MemoryStream();
                    XmlSerializer xs = new XmlSerializer(temp.GetType());
                    xs.Serialize(ms, temp);
                    Array.Copy(ms.ToArray(), byteArray, ms.ToArray().Length);

                    return byteArray;
                }
                catch
                {
                    // Any failure in serializing or copying yields null, so callers must check for
                    // it before using the block.
                    return null;
                }
            }

            set
            {
                try
                {
                    // If parsing throws, including for a null value, none of the five assignments
                    // run and the properties keep their previous values.
                    FileFormat temp = new FileFormat();
                    XmlSerializer xs = new XmlSerializer(temp.GetType());
                    MemoryStream ms = new MemoryStream(value);
                    temp = (FileFormat)xs.Deserialize(ms);
                    FileVersion = temp._fileVersion;
                    LoadCellSn = temp._loadCellSN;
                    Geo1Sn = temp._geo1SN;
                    Geo2Sn = temp._geo2SN;
                    Geo3Sn = temp._geo3SN;
                }
                catch
                {
                    // this exception will happen if XML is saved in different language, if that happens we can't keep XML
                    // but we need values in FPA (last connected) from the XML.
                }
            }
        }
        /// <summary>
        /// Public, with settable properties and an implicit parameterless constructor, as
        /// XmlSerializer requires; its property names become the XML element names.
        /// </summary>
        public class FileFormat
        {
            public string _fileVersion { get; set; }
            public string _loadCellSN { get; set; }
            public string _geo1SN { get; set; }
            public string _geo2SN { get; set; }
            public string _geo3SN { get; set; }

        }
    }
}
