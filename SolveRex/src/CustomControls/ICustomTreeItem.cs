namespace SolveRex.CustomControls {
  /// <summary>
  /// Identifies a tree item by a single int key.
  /// </summary>
  public interface ICustomTreeItem {
    /// <summary>
    /// 対象のKey
    /// Id等のInt1個で構成されるもの。
    /// </summary>
    int Key { get; }
  }
}
