/*
 * Enum display-name attribute whose key is looked up in the Strings resource table, so enum labels
 * follow that table's localized text.
 */
using AldaTia.Utilities.Attributes;
using Solriro.Resource;
using System.Resources;

namespace Solriro.Utilities.Attributes
{
    public class ConetEnumDisplayNameAttribute : EnumDisplayNameBaseAttribute
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="key">リソースキー</param>
        public ConetEnumDisplayNameAttribute(string key) : base(key){}

        /// <summary>
        /// リソースマネージャー取得
        /// </summary>
        /// <returns></returns>
        public override ResourceManager GetResourceManager()
        {
            // Builds a fresh ResourceManager on every call.
            return new ResourceManager(typeof(Strings));
        }
    }
}
