using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Shapes;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using Windows.UI.Input.Inking;
using Search.Toolkit.Logger;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Text.RegularExpressions;

namespace Search.UI.Common
{
    /// <summary>
    /// Serializable container that holds one stroke of ink.
    /// </summary>
    public class InkLine : IXmlSerializable, ICloneable
    {
        /// <summary>
        /// Group of Bezier curves(lines) that make one whole ink stroke
        /// </summary>
        private IList<Line> _lines;

        /// <summary>
        /// Initializes a new instance of the InkLine class for an xml reader.
        /// </summary>
        /// <remarks>This constructor enables deserialization from a serialized stream (required for generics) </remarks>
        /// <param name="reader">The xml reader for deserializing a stroke.</param>
        public InkLine(XmlReader reader)
        {
            // The reader must sit on a Stroke element; ReadXml reads its attributes and Line
            // elements and then moves the reader past it.
            ReadXml(reader);
        }

        /// <summary>
        /// Initializes a new instance of the InkLine class for a given timestamp.
        /// </summary>
        /// <param name="timestamp">The timestamp with which the strke was created</param>
        /// <remarks> This constructor enables serialization (required for generics)</remarks>
        public InkLine(DateTime timestamp)
        {
            Timestamp = timestamp;
        }

        /// <summary>
        /// Initializes a new instance of the InkLine class for a given InkStroke.
        /// </summary>
        /// <param name="stroke">The ink stroke this class will wrap</param>
        /// <remarks>This would be the usual constructor to call if a clone is required</remarks>
        public InkLine(InkStroke stroke)
        {
            // A null stroke leaves SingleStroke null and no lines set.
            if (stroke != null)
            {
                // Clone the inking stroke
                 SingleStroke = stroke.Clone();
            }
        }

        /// <summary>
        /// Initializes a new instance of the InkLine class for a given timestamp and list of Bezier curves.
        /// </summary>
        /// <param name="timestamp">The time with which this stroke was created</param>
        /// <param name="singleLine">Ink collected</param>
        /// <param name="inkStroke">The inkstroke representing this serialized stroke.</param>
        public InkLine(DateTime timestamp, IList<Line> singleLine, InkStroke inkStroke)
        {
            Timestamp = timestamp;
            SetStrokeLines(singleLine);
            // The lines list is stored as given, not copied, so the caller and this instance share
            // it.
            SingleStroke = inkStroke;
        }

        /// <summary>
        /// Gets or sets Timestamp when the stroke was created
        /// </summary>
        [XmlElement(DataType = "date")]
        public DateTime Timestamp { get; set; }

        /// <summary>
        /// Gets Final result of current Ink strokes.
        /// </summary>
        public IList<Line> SingleLine
        {
            get
            {
                return _lines;
            }
        }

        /// <summary>
        /// Gets or sets the ink stroke of this
        /// </summary>
        public InkStroke SingleStroke { get; set; }

        /// <summary>
        /// Returns a copy of the current instance
        /// </summary>
        /// <returns>The cloned version of the current Ink Line</returns>
        public object Clone()
        {
            // Timestamp is a value type, so copying it copies the value; the lines and stroke are
            // copied below.
            InkLine lineInfo = new InkLine(this.Timestamp);

            // Copy the lines
            if (SingleLine != null)
            {
                List<Line> copyStroke = new List<Line>();
                foreach (Line item in SingleLine)
                {
                    // Only the four end points are copied; no other Line properties carry over to
                    // the copy.
                    Line copyItem = new Line()
                    {
                        X1 = item.X1,
                        Y1 = item.Y1,
                        X2 = item.X2,
                        Y2 = item.Y2,
                    };

                    copyStroke.Add(copyItem);
                }

                lineInfo.SetStrokeLines(copyStroke);
            }

            if (SingleStroke != null)
            {
                // The InkStroke clone keeps the copy independent of the original stroke.
                lineInfo.SingleStroke = this.SingleStroke.Clone();
            }

            // Return the copied structure
            return lineInfo;
        }

        #region IXmlSerializable members

        /// <summary>
        /// Returns null as the Schema is not defined
        /// </summary>
        /// <returns>null</returns>
        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Deserializes the InkLine from Xml reader
        /// </summary>
        /// <param name="reader">The XmlReader to use to deserialize</param>
        public void ReadXml(XmlReader reader)
        {
            if (reader != null)
            {
                // Get the timestamp
                try
                {
                    // A missing Time attribute leaves Timestamp unchanged; a present but malformed
                    // value throws FormatException, which is not caught.
                    this.Timestamp = DateTime.Parse(reader.GetAttribute("Time"), CultureInfo.InvariantCulture);
                }
                catch (ArgumentNullException)
                {
                }

                try
                {
                    // Each Line child element holds one set of X1..Y2 attributes; any missing
                    // coordinate defaults to 0.
                    if (reader.ReadToDescendant("Line"))
                    {
                        List<Line> strokeLines = new List<Line>();
                        do
                        {
                            Line line = new Line()
                            {
                                X1 = double.Parse(reader["X1"] ?? "0", CultureInfo.InvariantCulture),
                                Y1 = double.Parse(reader["Y1"] ?? "0", CultureInfo.InvariantCulture),
                                X2 = double.Parse(reader["X2"] ?? "0", CultureInfo.InvariantCulture),
                                Y2 = double.Parse(reader["Y2"] ?? "0", CultureInfo.InvariantCulture)
                            };

                            strokeLines.Add(line);
                        }
                        while (reader.ReadToNextSibling("Line"));
                        SetStrokeLines(strokeLines);
                    }

                    // Moves past the element's end so InkData.ReadXml finds the next sibling.
                    reader.Read();
                }
                catch (XmlException)
                {
                }
            }
        }

        /// <summary>
        /// Serializes the current InkLine to a Xml writer
        /// </summary>
        /// <param name="writer">The XmlWriter that is being used to serialize</param>
        public void WriteXml(XmlWriter writer)
        {
            // A stroke with no lines writes no attributes at all, not even Time, so its element
            // reads back with no lines and the default timestamp.
            if (writer == null || this.SingleLine == null)
            {
                return;
            }

            // The round-trip "o" format with the invariant culture lets DateTime.Parse read the
            // value back exactly.
            writer.WriteAttributeString("Time", this.Timestamp.ToString("o", CultureInfo.InvariantCulture));
            // Each line gets a Line element of its own, as the attribute names repeat for each line.
            foreach (Line item in this.SingleLine)
            {
                writer.WriteStartElement("Line");
                writer.WriteAttributeString("X1", item.X1.ToString(CultureInfo.InvariantCulture));
                writer.WriteAttributeString("X2", item.X2.ToString(CultureInfo.InvariantCulture));
                writer.WriteAttributeString("Y1", item.Y1.ToString(CultureInfo.InvariantCulture));
                writer.WriteAttributeString("Y2", item.Y2.ToString(CultureInfo.InvariantCulture));
                writer.WriteEndElement();
            }
        }
        #endregion

        /// <summary>
        /// Setter for Ink strokes
        /// </summary>
        /// <param name="singleLine">Strokes to set</param>
        private void SetStrokeLines(IList<Line> singleLine)
        {
            _lines = singleLine;
        }
    }
}
