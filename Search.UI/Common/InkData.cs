using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Windows.Storage;
using Windows.Storage.Streams;
using Windows.UI.Input.Inking;
using Search.Toolkit.Logger;
using System.Collections;
using System.Linq;
using System.Runtime.Serialization.Json;

namespace Search.UI.Common
{
    /// <summary>
    /// Encapsulates the collection of Ink strokes
    /// </summary>
    public class InkData : IXmlSerializable
    {
        /// <summary>
        /// Collection of ink strokes that form the handwritten strokes
        /// </summary>
        private IList<InkLine> _inkStrokes;

        /// <summary>
        /// Main data with which defines current ink data.
        /// </summary>
        public IList<InkLine> InkStrokes
        {
            get
            {
                return _inkStrokes;
            }
        }

        #region IXmlSerializable members
        /// <summary>
        /// Returns XmlSchema
        /// </summary>
        /// <returns>XmlSchema of the current serialized class</returns>
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Deserializes the ink strokes from a serialized cached data.
        /// </summary>
        /// <param name="reader">The XmlReader stream from which the object is deserialized</param>
        public void ReadXml(XmlReader reader)
        {
            if (reader != null)
            {
                // Each read starts a fresh list, so strokes held before the read are dropped
                // rather than merged.
                _inkStrokes = new List<InkLine>();
                // Reads only from the first Stroke descendant on; an element with no Stroke
                // children leaves the list empty, not null.
                if (reader.ReadToDescendant("Stroke"))
                {
                    // Each InkLine constructor consumes its own element and moves the reader on,
                    // so the loop stops at the first node that is not a Stroke element.
                    while (reader.MoveToContent() == XmlNodeType.Element && reader.LocalName == "Stroke")
                    {
                        InkLine stroke = new InkLine(reader);
                        _inkStrokes.Add(stroke);
                    }
                }

                // Steps past the current node so the caller's reader resumes after this object.
                reader.Read();
            }
        }

        /// <summary>
        /// Serializes ink strokes to a serialize file of strokes.
        /// </summary>
        /// <param name="writer">The XmlWriter stream to which the object is serialized</param>
        public void WriteXml(XmlWriter writer)
        {
            // A null list writes no Stroke elements, which reads back as an empty list.
            if (writer != null && _inkStrokes != null)
            {
                foreach (InkLine stroke in _inkStrokes)
                {
                    // The wrapper element is written here because InkLine.WriteXml writes only
                    // attributes and Line elements into whatever element is open.
                    writer.WriteStartElement("Stroke");

                    stroke.WriteXml(writer);

                    writer.WriteEndElement();
                }
            }
        }
        #endregion

        /// <summary>
        /// Clear existing ink strokes if any exist
        /// </summary>
        public void ClearInkStrokes()
        {
            if (_inkStrokes != null)
            {
                _inkStrokes.Clear();
            }

            // After clearing, the field is null rather than empty, so InkStrokes returns null
            // until strokes are added again.
            _inkStrokes = null;
        }

        /// <summary>
        /// Add new ink strokes to existing store
        /// </summary>
        /// <param name="strokes">Collection of ink strokes to be appended</param>
        public void AddInkLines(IList<InkLine> strokes)
        {
            // Strokes are cloned so later changes to the caller's list or its items do not reach
            // this store; a null argument adds nothing but still creates the list.
            List<InkLine> copyStrokes = (strokes == null) ? new List<InkLine>() : strokes.Select(item => (InkLine)item.Clone()).ToList();
            if (_inkStrokes == null)
            {
                _inkStrokes = new List<InkLine>();
            }

            foreach (InkLine stroke in copyStrokes)
            {
                _inkStrokes.Add(stroke);
            }
        }

        /// <summary>
        /// Add new ink strokes to existing store
        /// </summary>
        /// <param name="strokes">Collection of ink strokes to be appended</param>
        public void AddInkStrokes(IReadOnlyList<InkStroke> strokes)
        {
            // A null argument returns before the list is created, unlike AddInkLines.
            if (strokes == null)
            {
                return;
            }

            if (_inkStrokes == null)
            {
                _inkStrokes = new List<InkLine>();
            }

            foreach (InkStroke stroke in strokes)
            {
                // The InkLine constructor clones the InkStroke, so the store does not share
                // strokes with the caller's InkManager.
                InkLine line = new InkLine(stroke);
                _inkStrokes.Add(line);
            }
        }
    }
}
