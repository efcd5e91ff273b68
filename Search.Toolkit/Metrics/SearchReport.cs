/*
 * Records a submitted search: the keyword length, the word count and the set of input devices
 * used, which is sent as one boolean per device. Commit adds and sends nothing when no report
 * section exists.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Search.Toolkit.Metrics
{
  /// <summary>
  /// Each device has its own bit, so several can be combined; None means no device was recorded.
  /// </summary>
  [Flags]
  public enum SearchInputTypes
  {
    None = 0,
    Pen = 0x1,
    Touch = 0x2,
    Mouse = 0x4,
    Keyboard = 0x8
  }

  public class SearchReport : ToolkitReport
  {
    #region constructor/initialization

    public SearchReport()
      : base("Search")
    {
    }

    #endregion

    public int KeywordLength
    {
      get;
      set;
    }

    public int Words
    {
      get;
      set;
    }

    /// <summary>
    /// Bitfield consisting of inputTypes
    /// </summary>
    public SearchInputTypes InputType
    {
      get;
      set;
    }

    #region Commit

    /// <summary>
    /// Example: InputType = Touch | Keyboard (0x2 | 0x8 = 0xA) gives MouseUsed false, KeyboardUsed
    /// true, TouchUsed true and PenUsed false; None gives all four false.
    /// </summary>
    public override void Commit()
    {
      if (this.Report != null)
      {
        this.Report.AddContent("KeywordLength", KeywordLength);
        this.Report.AddContent("Words", Words);

        // expand the bit field so the result is easier to parse
        this.Report.AddContent("MouseUsed", (InputType & SearchInputTypes.Mouse) == SearchInputTypes.Mouse);
        this.Report.AddContent("KeyboardUsed", (InputType & SearchInputTypes.Keyboard) == SearchInputTypes.Keyboard);
        this.Report.AddContent("TouchUsed", (InputType & SearchInputTypes.Touch) == SearchInputTypes.Touch);
        this.Report.AddContent("PenUsed", (InputType & SearchInputTypes.Pen) == SearchInputTypes.Pen);

        base.Commit();
      }
    }

    #endregion
  }
}
