/*
 * Wraps one IODD menu model node and exposes its type name, display name, index, subindex, type,
 * access rights, value, formatted value and unit as strings. Each switch-based property
 * pattern-matches the wrapped model's runtime type and reads the matching member. It returns null
 * when the node has no such item, so one set of properties covers buttons, parameters and menus
 * alike.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using TEConcept.IOLink.IODD.Models;


namespace BelriNor.Model
{
    /// <summary>
    /// IODDMenu表示様クラスラッパー
    /// </summary>
    public class IOLinkAbstractModelBaseWrapper
    {
        #region IODD関連

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="model">AbstractModelBase_t</param>
        public IOLinkAbstractModelBaseWrapper(AbstractModelBase_t model)
        {
            // The model is stored as given. TypeOf and Name call it directly and throw
            // NullReferenceException when it is null. The switch-based properties reach their
            // default branch for a null model and return null.
            this.Model = model;
        }
        /// <summary>
        /// IODDメニュー
        /// </summary>
        public AbstractModelBase_t Model { get; private set; }

        /// <summary>
        /// 型名表示用
        /// </summary>
        public string TypeOf
        {
            get
            {
                // Returns the namespace-qualified runtime type name, for example that of
                // ButtonModel_t for a button node.
                return Model.GetType().ToString();
            }
        }

        /// <summary>
        /// 表示名用
        /// </summary>
        public string Name
        {
            get
            {
                return Model.GetName();
            }
        }

        /// <summary>
        /// インデックス
        /// </summary>
        public string Index
        {
            get
            {
                // The index is read from whichever of these four node types the model is. Menus
                // and any other node give null.
                switch (Model)
                {
                    case ButtonModel_t button:
                        return button.Index.ToString();
                    case ArrayItemModel_t arrayItem:
                        return arrayItem.Index.ToString();
                    case RecordItemModel_t recordItem:
                        return recordItem.Index.ToString();
                    case VariableModel_t variable:
                        return variable.Index.ToString();
                    default:
                        return null;
                }
            }
        }

        /// <summary>
        /// サブインデックス
        /// </summary>
        public string Subindex
        {
            get
            {
                // Matches the same four node types as Index, so Index and Subindex are null for
                // the same nodes.
                switch (Model)
                {
                    case ButtonModel_t button:
                        return button.Subindex.ToString();
                    case ArrayItemModel_t arrayItem:
                        return arrayItem.Subindex.ToString();
                    case RecordItemModel_t recordItem:
                        return recordItem.Subindex.ToString();
                    case VariableModel_t variable:
                        return variable.Subindex.ToString();
                    default:
                        return null;
                }
            }
        }

        /// <summary>
        /// オブジェクトタイプ
        /// </summary>
        public string Type
        {
            get
            {
                // Cases are tested in order and the first match wins, so a button node gets the
                // literal "Button". The menu and top-level menu cases share the default null
                // result.
                switch (Model)
                {
                    case ButtonModel_t button:
                        return "Button"; // Buttonは型がとれないので文字列を返却
                    case AbstractParameterBase_t parameter:
                        return parameter.GetTypeInfo();
                    case MenuModel_t menu:
                    case TopLevelMenuModel_t topMenu:
                    default:
                        return null;
                }
            }
        }

        /// <summary>
        /// アクセス権
        /// </summary>
        public string Rights
        {
            get
            {
                // Only parameter nodes report access rights; the rights value is turned into text
                // with ToString.
                switch (Model)
                {
                    case AbstractParameterBase_t parameter:
                        return parameter.GetAccessRights().ToString();
                    default:
                        return null;
                }
            }
        }

        /// <summary>
        /// 値
        /// </summary>
        public string Value
        {
            get
            {
                switch (Model)
                {
                    // For a button, its name stands in as the value; FormattedValue does the same.
                    case ButtonModel_t button:
                        return button.GetName();
                    case AbstractParameterBase_t parameter:
                        return parameter.GetValue();
                    case MenuModel_t menu:
                    case TopLevelMenuModel_t topMenu:
                    default:
                        return null;
                }
            }
        }

        /// <summary>
        /// フォーマットされた値
        /// </summary>
        public string FormattedValue
        {
            get
            {
                switch (Model)
                {
                    case ButtonModel_t button:
                        return button.GetName();
                    case AbstractParameterBase_t parameter:
                        // Parameters supply their own formatted text here, separate from the raw
                        // text returned by Value.
                        return parameter.GetFormattedValue();
                    case MenuModel_t menu:
                    case TopLevelMenuModel_t topMenu:
                    default:
                        return null;
                }
            }
        }

        /// <summary>
        /// 単位
        /// </summary>
        public string Unit
        {
            get
            {
                switch (Model)
                {
                    // Matched through the IDisplayFormat interface, not a concrete model type, so
                    // any node implementing it reports a unit.
                    case IDisplayFormat displayFormat:
                        return displayFormat.GetUnit();
                    default:
                        return null;
                }
            }
        }
        #endregion
    }
}
