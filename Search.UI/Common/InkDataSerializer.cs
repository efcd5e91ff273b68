/*
 * Turns the strokes held by an InkManager into an XML file in a SearchInputData folder under the
 * user's Personal folder, and reads such a file back. SaveInkData saves the strokes to an
 * in-memory stream, Base64-encodes the bytes and writes them with the culture name and recognition
 * results. LoadInkData finds the StrokeData element, decodes it back into a stream and reloads it
 * through a new InkManager. It then wraps the strokes in InkData through AddInkStrokes, which
 * clones each stroke into an InkLine. The two methods share only the folder name and the element
 * names.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Windows.Storage;
using Windows.Storage.Streams;
using Windows.UI.Input.Inking;
using Search.Toolkit.Logger;
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Text.RegularExpressions;

namespace Search.UI.Common
{
    /// <summary>
    /// Provides a mechanism to serialize and deserialize InkData fields.
    /// </summary>
    public static class InkDataSerializer
    {
        /// <summary>
        /// Serializes the Ink data to a file on disk.
        /// </summary>
        /// <param name="cache">The ink strokes container that needs to be serialized</param>
        /// <param name="recognitionResults">Result of the ink recognition to be cached as a part of the ink recognition cache</param>
        /// <param name="cultureInfo">Culture info that is required by search</param>
        /// <returns>Returns true if the caching was successful else false</returns>
        public static async Task<bool> SaveInkData(InkManager cache, IList<string> recognitionResults, CultureInfo cultureInfo)
        {
            // Stays false when cache is null or no ink bytes were produced, so callers can tell
            // that no file was written.
            bool isCached = false;
            if (cache != null)
            {
                using (InMemoryRandomAccessStream ras = new InMemoryRandomAccessStream())
                {
                    // SaveAsync leaves the stream position at its end, so the bytes are read
                    // through a new input stream that starts at offset 0.
                    await cache.SaveAsync(ras);

                    await ras.FlushAsync();
                    // The buffer is sized from the stream after the flush, so it holds exactly the
                    // saved ink.
                    byte[] inkBytes = new byte[ras.Size];
                    ulong inkSize = ras.Size;
                    using (IInputStream currStream = ras.GetInputStreamAt(0))
                    {
                        using (DataReader reader = new DataReader(currStream))
                        {
                            await reader.LoadAsync((uint)ras.Size);
                            reader.ReadBytes(inkBytes);
                        }
                    }

                    // An empty stream gives an empty Base64 string, which skips the file write and
                    // leaves the result false.
                    string serialized = Convert.ToBase64String(inkBytes);
                    if (string.IsNullOrEmpty(serialized) == false)
                    {
                        // This path must match the one LoadInkData builds when it is not given a
                        // full path.
                        string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "SearchInputData");
                        if (!Directory.Exists(path))
                        {
                            Directory.CreateDirectory(path);
                        }

                        StorageFolder appData = await StorageFolder.GetFolderFromPathAsync(path);
                        string currFile = null;
                        // For example, culture "en-US" with a first result of "hello" gives
                        // "en-US_hello.xml". A first result such as "a/b" holds an invalid
                        // file-name character, so the name falls back to a GUID.
                        if (recognitionResults != null && recognitionResults.Count > 0)
                        {
                            Regex containsABadCharacter = new Regex("[" + Regex.Escape(new string(Path.GetInvalidFileNameChars())) + "]");
                            if (containsABadCharacter.IsMatch(recognitionResults[0]) == false)
                            {
                                // cultureInfo is dereferenced here and in the XML body, so it must
                                // not be null whenever cache is non-null.
                                currFile = cultureInfo.TextInfo.CultureName + "_" + recognitionResults[0] + ".xml";
                            }
                        }

                        if (string.IsNullOrEmpty(currFile))
                        {
                            currFile = cultureInfo.TextInfo.CultureName + "_" + Guid.NewGuid() + ".xml";
                        }

                        // GenerateUniqueName makes the call pick a new name when the file already
                        // exists, so an earlier save with the same first result is kept.
                        StorageFile writeToFile = await appData.CreateFileAsync(currFile, CreationCollisionOption.GenerateUniqueName);

                        // The writer opens the new file by its path, and the finished XML replaces
                        // the empty file that CreateFileAsync made.
                        using (XmlTextWriter xmlWriter = new XmlTextWriter(writeToFile.Path, Encoding.UTF8))
                        {
                            // Passing true writes standalone="yes" in the XML declaration.
                            xmlWriter.WriteStartDocument(true);

                            // Human readable output
                            xmlWriter.Formatting = Formatting.Indented;

                            xmlWriter.Indentation = 4;

                            // The root element of the document strokes
                            xmlWriter.WriteStartElement("SonySearchInputStrokes");

                            // The culture of the Ink strokes
                            xmlWriter.WriteElementString("Culture", cultureInfo.TextInfo.CultureName);

                            // The recognition caches of the Ink strokes
                            xmlWriter.WriteStartElement("RecognitionResults");
                            // An empty RecognitionResults element is still written when there are
                            // no results, so the layout of the document stays the same.
                            if (recognitionResults != null)
                            {
                                foreach (string res in recognitionResults)
                                {
                                    xmlWriter.WriteElementString("Result", res);
                                }
                            }

                            xmlWriter.WriteEndElement();

                            // The Serialized Cache
                            xmlWriter.WriteStartElement("StrokeData");

                            // The size of the stream to enable easily de-serializing the data
                            xmlWriter.WriteAttributeString("size", inkSize.ToString(CultureInfo.InvariantCulture));

                            // Actual serialized data
                            xmlWriter.WriteString(serialized);

                            // Close the StrokeData stream
                            xmlWriter.WriteEndElement();

                            // Close the outermost tag
                            xmlWriter.WriteEndElement();

                            // WriteEndDocument closes any element still open before the writer is
                            // closed.
                            xmlWriter.WriteEndDocument();

                            xmlWriter.Close();
                        }

                        // Reached only after the whole document is written; exceptions from the
                        // file calls pass to the caller.
                        isCached = true;
                    }
                }
            }

            // Return completion of task
            return isCached;
        }

        /// <summary>
        /// Deserializes the Ink data from a file on disk.
        /// </summary>
        /// <param name="fileName">The file to which the ink strokes are serialized</param>
        /// <param name="isFullPath">The file name provide is a full path for filename</param>
        /// <returns>Returns InkData with list of Ink strokes deserialized</returns>
        public static async Task<InkData> LoadInkData(string fileName, bool isFullPath)
        {
            // Created up front, so a missing file or a missing StrokeData element returns an
            // InkData whose InkStrokes is still null.
            InkData inkData = new InkData();
            try
            {
                string file = null;
                if (isFullPath)
                {
                    // A full path is used unchanged; otherwise the name is taken as relative to
                    // the folder that SaveInkData writes to.
                    file = fileName;
                }
                else
                {
                    string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "SearchInputData");
                    file = Path.Combine(path, fileName);
                }

                using (XmlTextReader xmlReader = new XmlTextReader(file))
                {
                    // DTDs are ignored and no resolver is set, so no external entities are fetched
                    // while reading.
                    xmlReader.DtdProcessing = DtdProcessing.Ignore;
                    xmlReader.XmlResolver = null;
                    List<string> cache = new List<string>();
                    if (xmlReader.ReadToDescendant("RecognitionResults") && xmlReader.ReadToDescendant("Result"))
                    {
                        while (xmlReader.MoveToContent() == XmlNodeType.Element && xmlReader.LocalName == "Result")
                        {
                            cache.Add(xmlReader.ReadElementContentAsString());
                            xmlReader.Read();
                        }
                    }

                    xmlReader.Read();

                    // ReadToFollowing searches forward from the current position, so StrokeData is
                    // found whether or not the results were read.
                    bool foundStrokeData = xmlReader.ReadToFollowing("StrokeData");
                    if (foundStrokeData)
                    {
                        using (InMemoryRandomAccessStream ras = new InMemoryRandomAccessStream())
                        {
                            byte[] inkBytes = new byte[1000];
                            int bytesCount;
                            // The content is decoded 1000 bytes at a time until a call returns 0.
                            // For example, 2500 decoded bytes come back as 1000, 1000 and 500. The
                            // size attribute is not read.
                            while ((bytesCount = xmlReader.ReadElementContentAsBase64(inkBytes, 0, 1000)) > 0)
                            {
                                await ras.WriteAsync(inkBytes.AsBuffer(0, bytesCount));
                            }

                            InkManager inkManager = new InkManager();

                            // WriteAsync has moved the stream position to the end, so the
                            // InkManager reads from a new input stream at offset 0.
                            using (IInputStream inputStream = ras.GetInputStreamAt(0))
                            {
                                await inkManager.LoadAsync(inputStream);
                            }

                            // AddInkStrokes clones each stroke into an InkLine, so the returned
                            // data does not share strokes with this local InkManager.
                            inkData.AddInkStrokes(inkManager.GetStrokes());
                        }
                    }
                }
            }
            catch (DirectoryNotFoundException e)
            {
                // Only missing folders and missing files are logged and swallowed; other
                // exceptions, such as XmlException from a malformed file, reach the caller.
                LogHelper.LogException("LoadInkData()", e);
            }
            catch (FileNotFoundException fileException)
            {
                LogHelper.LogException("LoadInkData()", fileException);
            }

            // Return the deserialized ink data
            return inkData;
        }
    }
}
