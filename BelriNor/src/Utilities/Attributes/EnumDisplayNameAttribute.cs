/*
 * Supplies the base attribute with a ResourceManager over this project's Resources; each call
 * builds a new manager.
 */
namespace BelriNor.Utilities.Attributes
{
	using System.Resources;

	public class EnumDisplayNameAttribute : AldaTia.Utilities.Attributes.EnumDisplayNameBaseAttribute
	{
		public EnumDisplayNameAttribute(string key)
			: base(key)
		{
		}

		public override ResourceManager GetResourceManager()
		{
			return new ResourceManager(typeof(BelriNor.Properties.Resources));
		}
	}
}
