namespace Search.Toolkit.Metrics
{
  /// <summary>
  /// Telemetry section "ButtonPressed", recording which of the window's buttons was pressed.
  /// </summary>
  public class ButtonPressedReport : ToolkitReport
  {
    #region constructor/initialization

    public ButtonPressedReport()
      : base("ButtonPressed")
    {
    }

    #endregion

    public ApplicationButtonType ButtonType
    {
      get;
      set;
    }

    #region Commit

    public override void Commit()
    {
      if (this.Report != null)
      {
        this.Report.AddContent("ButtonType", ButtonType.ToString());

        base.Commit();
      }
    }

    #endregion
  }
}
