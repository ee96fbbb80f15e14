/*
 * Shared by both read commands: a 1500-byte ceiling for building request buffers and the
 * three-byte header of lead byte, command code and extended byte.
 */
using Solriro.Models;
using Solriro.Types;

namespace Solriro.Drivers.Solriro
{
    internal abstract class WdCommandBase : BroadcastCommand
    {
        public const uint WdMaxLength = 1500;

        #region 構造体
        protected struct TWdHeader
        {
            public byte Header;
            public ConetEnums.WdCommandCode Command;
            public byte Extended;
        }
        #endregion
    }
}
