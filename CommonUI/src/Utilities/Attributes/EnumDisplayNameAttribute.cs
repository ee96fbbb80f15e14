namespace CommonUI.Utilities.Attributes
{
  using System.Resources;

  using global::CommonUI.Properties;

  /// <summary>
  /// 属性 EnumDisplayNameAttribute 实现。
  /// 文字信息来自 Resources.resx。
  /// </summary>
  public class EnumDisplayNameAttribute : AldaTia.Utilities.Attributes.EnumDisplayNameBaseAttribute
  {
    /// <summary>
    /// 初始化 EnumDisplayNameAttribute 新实例。
    /// </summary>
    public EnumDisplayNameAttribute(string key)
      : base(key)
    {
    }

    /// <summary>
    /// 获取资源管理器信息。
    /// </summary>
    public override ResourceManager GetResourceManager()
    {
      // A new ResourceManager is built on every call, and the display text is looked up in this
      // assembly's Resources type.
      ResourceManager result = new ResourceManager(typeof(Resources));
      return result;
    }
  }
}
