/*
 * Loads a dictation's XML from a file path or an open stream and builds a name-to-value dictionary
 * from its DictationProperties elements. The typed getters read from that dictionary.
 * SetPropertyValue changes both the XML and the dictionary, and Save writes the XML back to
 * wherever it came from. The constructor used decides the target: when a stream was given, Save
 * rewrites that stream in place; otherwise it writes to the original path. Getters for required
 * properties throw when the property is absent. Optional getters fall back to a default.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.XPath;
using Zentevik.GALNENIA.SpeechExec;
using Zentevik.GALNENIA.SpeechExec.Common.Utility;
using Zentevik.GALNENIA.SpeechExec.Core;
using Zentevik.GALNENIA.SpeechExec.DictController;
using SpeechService.Common.Service.Exceptions.DictationExceptions;

namespace SpeechService.Common.Service.DataAccess
{
    public class DictationInformation
    {
        /// <summary>
        /// Only one of these two is set, depending on the constructor; Save tests _fileStream to
        /// choose where to write.
        /// </summary>
        private string _filePath;
        private FileStream _fileStream;
        private XmlDocument _xmlContent;
        /// <summary>
        /// Cache of identifier to value text, filled by Initialize and kept in step by
        /// SetPropertyValue.
        /// </summary>
        private Dictionary<string, string> _properties;

        public DictationInformation(string dictationXmlFilePath)
        {
            Trace.LogEnter(nameof(DictationInformation), nameof(DictationInformation), "dictationXmlFilePath: {0}", dictationXmlFilePath);

            _filePath = dictationXmlFilePath;

            // The whole file is read into memory and no handle is kept, so Save later writes to
            // the path again.
            byte[] data = FileHelper.ReadAllBytesWithRetry(dictationXmlFilePath);
            Initialize(data);
        }

        public DictationInformation(FileStream dictationXmlFileStream)
        {
            Trace.LogEnter(nameof(DictationInformation), nameof(DictationInformation));

            _fileStream = dictationXmlFileStream;

            // The reader is not disposed, because disposing it would close the stream that Save
            // still writes into. Position is reset so the whole stream is read, wherever the
            // caller left it.
            BinaryReader reader = new BinaryReader(_fileStream);
            reader.BaseStream.Position = 0;
            byte[] data = reader.ReadBytes((int)_fileStream.Length);
            Initialize(data);
        }

        private void Initialize(byte[] xmlContent)
        {
            Trace.LogEnter(nameof(DictationInformation), MethodBase.GetCurrentMethod().Name);

            using (MemoryStream memoryStream = new MemoryStream(xmlContent))
            {
                _xmlContent = new XmlDocument();
                // With no resolver, loading does not fetch external DTDs or entities.
                _xmlContent.XmlResolver = null;
                try
                {
                    // Any load error, such as malformed XML, is replaced by
                    // DictationXmlLoadFailedException, and the original exception is not kept.
                    _xmlContent.Load(memoryStream);
                }
                catch
                {
                    throw new DictationXmlLoadFailedException();
                }

                _properties = new Dictionary<string, string>();
                // Each DictationProperties element under the NewDataSet root is one property. The
                // first child element is taken as the identifier and the second as the value, by
                // position and not by element name. An element with no children is skipped. One
                // that has only an identifier throws DictationXmlMissingValueException.
                XPathNodeIterator itr = _xmlContent.CreateNavigator().Select("/NewDataSet/DictationProperties");
                while (itr.MoveNext())
                {
                    XPathNodeIterator children = itr.Current.SelectChildren(XPathNodeType.Element);
                    if (children.MoveNext())
                    {
                        string identifier = children.Current.Value;

                        string value = null;
                        if (children.MoveNext())
                        {
                            value = children.Current.Value;
                        }
                        else
                        {
                            throw new DictationXmlMissingValueException(identifier);
                        }

                        // Add throws on a repeated identifier, so a document that lists the same
                        // property twice fails to load.
                        _properties.Add(identifier, value);
                    }
                }
            }
        }

        public void Save()
        {
            Trace.LogEnter(nameof(DictationInformation), MethodBase.GetCurrentMethod().Name);

            if (_fileStream != null)
            {
                byte[] data = GetXmlContent();
                // Truncating first means a shorter document leaves no stale bytes from the old
                // content at the end.
                _fileStream.SetLength(0);
                _fileStream.Write(data, 0, data.Length);
                _fileStream.Flush();
            }
            else
            {
                FileHelper.WriteAllBytesWithRetry(_filePath, GetXmlContent());
            }
        }

        public byte[] GetXmlContent()
        {
            Trace.LogEnter(nameof(DictationInformation), MethodBase.GetCurrentMethod().Name);

            string xmlUTF8 = "";
            // UTF-8 without a byte order mark, so the output does not start with EF BB BF.
            UTF8Encoding utf8noBOM = new UTF8Encoding(false);
            using (MemoryStream memoryStream = new MemoryStream())
            {
                XmlWriterSettings xmlSettings = new XmlWriterSettings();
                // Entitizing keeps line breaks inside text values intact when the XML is read
                // back.
                xmlSettings.NewLineHandling = NewLineHandling.Entitize;
                xmlSettings.Indent = true;
                xmlSettings.Encoding = utf8noBOM;
                using (XmlWriter writer = XmlWriter.Create(memoryStream, xmlSettings))
                {
                    _xmlContent.Save(writer);
                    writer.Flush();
                }
                byte[] rawData = memoryStream.ToArray();

                xmlUTF8 = utf8noBOM.GetString(rawData);
                // Drops the encoding attribute from the declaration, but only when the written
                // text matches this exact string. For example, <?xml version="1.0"
                // encoding="utf-8" standalone="yes"?> becomes <?xml version="1.0"
                // standalone="yes"?>. A declaration without standalone="yes" is left unchanged.
                xmlUTF8 = xmlUTF8.Replace(@"<?xml version=""1.0"" encoding=""utf-8"" standalone=""yes""?>", @"<?xml version=""1.0"" standalone=""yes""?>");
            }
            return utf8noBOM.GetBytes(xmlUTF8);
        }

        /// <summary>
        /// A missing optional property returns defaultValue. A missing required property makes the
        /// indexer throw, and the catch turns that into DictationXmlMissingPropertyException.
        /// </summary>
        public string GetStringPropertyValue(string identitifer, bool optional = false, string defaultValue = "")
        {
            try
            {
                if (optional && !_properties.ContainsKey(identitifer))
                {
                    return defaultValue;
                }

                return _properties[identitifer];
            }
            catch
            {
                throw new DictationXmlMissingPropertyException(identitifer);
            }
        }

        public int GetIntPropertyValue(string identitifer, bool optional = false, int defaultValue = 0)
        {
            // The default is passed as text so it goes through the same parse. For example, an
            // absent optional SELiveLastDictationErrorCode gives "0", which parses to 0. Empty or
            // non-numeric text throws DictationXmlInvalidValueException.
            string value = GetStringPropertyValue(identitifer, optional, defaultValue.ToString());

            try
            {
                return int.Parse(value);
            }
            catch
            {
                throw new DictationXmlInvalidValueException(identitifer);
            }
        }

        public bool GetBoolPropertyValue(string identitifer, bool optional = false, bool defaultValue = false)
        {
            // The default becomes "True" or "False", which bool.Parse accepts. Stored text other
            // than true or false, in any letter case, throws DictationXmlInvalidValueException.
            string value = GetStringPropertyValue(identitifer, optional, defaultValue.ToString());

            try
            {
                return bool.Parse(value);
            }
            catch
            {
                throw new DictationXmlInvalidValueException(identitifer);
            }
        }

        public void SetPropertyValue(string propertyName, string propertyValue)
        {
            // An existing entry is found by the child element names PropertyIdentifier and
            // PropertyValue, whereas Initialize reads the children by position.
            XPathNodeIterator itr = _xmlContent.CreateNavigator().Select(string.Format("/NewDataSet/DictationProperties[PropertyIdentifier='{0}']/PropertyValue", propertyName));
            if (itr.MoveNext())
            {
                // The XML gets an empty string for null, while the cache below keeps the raw
                // value, null included.
                itr.Current.SetValue(propertyValue ?? "");
                if (_properties.ContainsKey(propertyName))
                {
                    _properties[propertyName] = propertyValue;
                }
            }
            else
            {
                // A new property is appended at the end of the root element, with the identifier
                // before the value, which is the order Initialize needs to read it back.
                XmlNode node = _xmlContent.CreateNode(XmlNodeType.Element, "DictationProperties", "");
                _xmlContent.DocumentElement.AppendChild(node);

                XmlElement nodeElement = _xmlContent.CreateElement("PropertyIdentifier");
                nodeElement.InnerText = propertyName;
                node.AppendChild(nodeElement);

                nodeElement = _xmlContent.CreateElement("PropertyValue");
                nodeElement.InnerText = propertyValue;
                node.AppendChild(nodeElement);

                _properties.Add(propertyName, propertyValue);
            }
        }

        public enDictationState State
        {
            get
            {
                // Required, so a dictation without Status throws
                // DictationXmlMissingPropertyException; the enum is stored as its integer value.
                return (enDictationState)GetIntPropertyValue("Status");
            }
            set
            {
                SetPropertyValue("Status", ((int)value).ToString());
            }
        }

        public string Author
        {
            get
            {
                // Optional, so an absent author reads as an empty string.
                return GetStringPropertyValue("Author", true);
            }
            set
            {
                SetPropertyValue("Author", value);
            }
        }

        public int? NumberOfSpeakers
        {
            get
            {
                // An empty value, which is what setting null stores, reads back as null; int.MaxValue
                // is the sentinel for an absent value, so a stored int.MaxValue also reads back as null.
                if (GetStringPropertyValue("NumberOfSpeakers", true, null) == "")
                {
                    return null;
                }
                int value = GetIntPropertyValue("NumberOfSpeakers", true, int.MaxValue);
                if (value == int.MaxValue)
                {
                    return null;
                }
                return value;
            }
            set
            {
                // Setting null stores an empty string.
                SetPropertyValue("NumberOfSpeakers", value.ToString());
            }
        }

        public int SELiveLastDictationErrorCode
        {
            get
            {
                // Optional, so an absent code reads as 0.
                return GetIntPropertyValue("SELiveLastDictationErrorCode", true);
            }
            set
            {
                SetPropertyValue("SELiveLastDictationErrorCode", value.ToString());
            }
        }

        public string SELiveLastDictationErrorText
        {
            get
            {
                return GetStringPropertyValue("SELiveLastDictationErrorText", true);
            }
            set
            {
                SetPropertyValue("SELiveLastDictationErrorText", value);
            }
        }

        public string SELiveLanguageCode6Char
        {
            get
            {
                // The XML key is SELiveSpeechRecLanguageCode6Char, which differs from the property
                // name.
                return GetStringPropertyValue("SELiveSpeechRecLanguageCode6Char", true);
            }
            set
            {
                SetPropertyValue("SELiveSpeechRecLanguageCode6Char", value);
            }
        }

        public string TranscriptionJobId
        {
            get
            {
                return GetStringPropertyValue("TranscriptionJobId", true);
            }
            set
            {
                SetPropertyValue("TranscriptionJobId", value);
            }
        }

        public string MainDocumentFileName
        {
            get
            {
                return GetStringPropertyValue("MainDocumentFileName", true);
            }
            set
            {
                SetPropertyValue("MainDocumentFileName", value);
            }
        }

        public DictationType DictationType
        {
            get
            {
                // Required, like State, and stored as the enum's integer value.
                return (DictationType)GetIntPropertyValue("DictationType");
            }
            set
            {
                SetPropertyValue("DictationType", ((int)value).ToString());
            }
        }

        public string LastUserName
        {
            get
            {
                return GetStringPropertyValue("LastUserName", true);
            }
            set
            {
                SetPropertyValue("LastUserName", value);
            }
        }

        public string DPMKeywordContent4
        {
            get
            {
                return GetStringPropertyValue("DPMKeywordContent4", true);
            }
            set
            {
                SetPropertyValue("DPMKeywordContent4", value);
            }
        }

        public virtual bool Encrypted
        {
            get
            {
                // Read-only here; an absent value reads as false.
                return GetBoolPropertyValue("Encrypted", true);
            }
        }
    }
}
