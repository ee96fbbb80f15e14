namespace CommonUI.Utilities.Helpers
{
  using System.Windows;

  /// <summary>
  /// isDelata参数
  /// </summary>
  public static class BooleanHelper
  {
    /// <summary>
    /// false
    /// </summary>
    public static bool False
    {
      get
      {
        return false;
      }
    }

    /// <summary>
    /// true
    /// </summary>
    public static bool True
    {
      get
      {
        return true;
      }
    }
  }
}
