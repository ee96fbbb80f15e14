/*
 * Declares how a settings model reads and writes all its settings or a single bank, and copies
 * settings out as an untyped object and pastes them back. CanCopy and CanPaste report a three-way
 * status before Copy, Paste or SelectPaste is called.
 */
using System;
using System.Collections.Generic;

using Solriro.Types;

namespace Solriro.Models {
    public interface ISetting {
        bool ReadSettings();
        bool WriteSettings();

        bool ReadBank(BankNumbers number);
        bool WriteBank(BankNumbers number);

        /// <summary>
        /// The result sets ConvertPossibility apart from Possibility, so a caller can tell a direct
        /// copy from one that needs conversion.
        /// </summary>
        CopyStatus CanCopy();
        object Copy();
        PasteStatus CanPaste(object sourceObject);
        bool Paste(object sourceObject);
        /// <summary>
        /// The paste list is typed as Enum, so its entries can come from any enum type.
        /// </summary>
        bool SelectPaste(object sourceObject, List<Enum> pasteList);
    }

    public enum CopyStatus {
        Possibility,
        ConvertPossibility,
        Impossible
    }

    public enum PasteStatus {
        Possibility,
        ConvertPossibility,
        Impossible
    }

    /// <summary>
    /// Banks start at 0x1, so each bank's value equals its number and zero is not a member.
    /// </summary>
    public enum BankNumbers : byte {
        [Solriro.Utilities.Attributes.ConetEnumDisplayName("EnumBankNumbersBank1")]
        Bank1 = 0x1,
        [Solriro.Utilities.Attributes.ConetEnumDisplayName("EnumBankNumbersBank2")]
        Bank2 = 0x2,
        [Solriro.Utilities.Attributes.ConetEnumDisplayName("EnumBankNumbersBank3")]
        Bank3 = 0x3,
        [Solriro.Utilities.Attributes.ConetEnumDisplayName("EnumBankNumbersBank4")]
        Bank4 = 0x4
    }
}
