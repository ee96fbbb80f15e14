/*
 * A TextBox that limits its text by user-visible characters (text elements) through MaxElement,
 * and pushes its Text binding to the source on Enter, Alt+F4 and loss of focus. After each text
 * change and each paste it counts the text, capped at MaxElement elements, and sets MaxLength in
 * UTF-16 units so the built-in length limit follows the element limit. A negative MaxElement,
 * including the Int32.MinValue default, turns the limit off. The isUpdating flag keeps the two
 * manual UpdateSource paths from starting another update while one is running.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace SolveRex.CustomControls
{
    public class MaxElementTextBox : TextBox
    {
        /// <summary>
        /// Default Int32.MinValue, which is negative, so a box with no MaxElement set has no
        /// element limit.
        /// </summary>
        public static readonly DependencyProperty MaxElementProperty = 
            DependencyProperty.Register(nameof(MaxElement), typeof(int), typeof(MaxElementTextBox), new PropertyMetadata(Int32.MinValue));
        public int MaxElement
        {
            get => (int)GetValue(MaxElementProperty);
            set => SetValue(MaxElementProperty, value);
        }

        /// <summary>
        /// While true, neither preview handler starts another UpdateSource, so a key or focus event
        /// raised during an update does not push the source a second time.
        /// </summary>
        private bool isUpdating;

        public MaxElementTextBox()
        {
            TextChanged += MaxLengthFix_TextChanged;
            DataObject.AddPastingHandler(this, OnPaste);
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // Enter,F4押下時に半角文字の数を数えたいので自分で更新する。(TextBoxにExceptionが無いのが辛い)
            if (!this.isUpdating)
            {
                // Alt-modified keys arrive as Key.System with the real key in SystemKey, so this
                // catches Alt+F4 as well as Enter and commits the text before the window may
                // close.
                if (e.Key == Key.Return || (e.Key == Key.System && e.SystemKey == Key.F4))
                {
                    this.isUpdating = true;
                    BindingExpression bingExp = BindingOperations.GetBindingExpression(this, TextBox.TextProperty);
                    // Null when Text has no binding, in which case nothing is pushed.
                    bingExp?.UpdateSource();
                    this.isUpdating = false;
                }
            }

            // 親クラスのイベントも通常どおり実行する
            this.OnKeyDown(e);
        }

        /// <summary>
        /// Focus moving to the TextBox's own context menu is recognized by the runtime type name
        /// and does not commit the text; any other target, including null, does.
        /// </summary>
        protected override void OnPreviewLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            IInputElement focusElement = e.NewFocus;
            // ContextMenuにフォーカスが移動した場合もSouceを更新したいけど、内部クラスなので直接拾えない
            // 代わりにContextMenuの制御Typeで見分ける。(Blendでは何かエラー起こしている様子。問題なく動いてるので無視してOK)
            if (!this.isUpdating && focusElement?.GetType().Name != "EditorContextMenu")
            {
                this.isUpdating = true;
                BindingExpression bingExp = BindingOperations.GetBindingExpression(this, TextBox.TextProperty);
                bingExp?.UpdateSource();
                this.isUpdating = false;
            }
        }

        /// <summary>
        /// Runs before the pasted data is inserted; it does not cancel or change the paste, only
        /// recomputes MaxLength from the text the paste would produce.
        /// </summary>
        private void OnPaste(object sender, DataObjectPastingEventArgs e)
        {
            // バインドしているプロパティに-1が指定されていたら文字数制限不要と判断して処理終了
            if (MaxElement < 0)
            {
                return;
            }

            // クリップボードからのペースト以外は処理しません。
            if (!e.SourceDataObject.GetDataPresent(DataFormats.UnicodeText, true))
            {
                return;
            }

            // クリップボードのデータを取得
            string pasteData = e.SourceDataObject.GetData(DataFormats.UnicodeText) as string;

            // クリップボードのデータが空なら処理しません
            if (string.IsNullOrEmpty(pasteData))
            {
                return;
            }

            // 現在の選択テキスト
            int selStart = this.SelectionStart;
            int selLength = this.SelectionLength;
            int caretIndex = this.CaretIndex;

            // 現在のテキストを取得して、選択されているテキストは削除しておく
            string orgText = Text.Substring(0, selStart);
            // Removes the current selection: for example Text "abcdef" with selection start 1 and
            // length 2 gives "adef".
            orgText += Text.Substring(selStart + selLength);

            // 貼付けである程度文字列を作成します
            string newText = orgText.Substring(0, CaretIndex) + pasteData;
            // Inserts the pasted data at the caret index within that text: with caret 1 and "XY"
            // pasted, "adef" becomes "aXYdef".
            newText += orgText.Substring(caretIndex);

            // 貼付け結果が文字数制限を超えているなら切り詰めorペースト中止を行う
            if (new System.Globalization.StringInfo(newText).LengthInTextElements > MaxElement)
            {
                // 文字数制限内にペースト結果を切り詰める
                newText = new System.Globalization.StringInfo(newText).SubstringByTextElements(0, MaxElement);
            }

            // 「サロゲートペア」、「濁音付きの文字」を正しく認識するために
            // lengthプロパティで文字数を計数
            // LengthInTextElementsプロパティで目に見えている文字数を計数
            int length = newText.Length;
            // The trimmed text is used only for counting; Text itself is not assigned here.
            int lengthInTextElements = new System.Globalization.StringInfo(newText).LengthInTextElements;
            int surrogatPairWordsNum = length - lengthInTextElements;
            // Together these give MaxLength = Length + 2 × (MaxElement − elements). Example:
            // MaxElement 5 and the letter a followed by one surrogate-pair character (Length 3, 2
            // elements) give 10 − (2 − 1) = 9, leaving two UTF-16 units for each of the 3
            // remaining elements.
            int textElementsPlusCount = lengthInTextElements - surrogatPairWordsNum;

            // 文字数は切り詰め済みなので(lengthInTextElements)で数えた文字数でLengthプロパティを
            // 上書きしてバックスペースが２度押ししなくても効くように修正
            MaxLength = MaxElement * 2 - textElementsPlusCount;
        }

        /// <summary>
        /// Runs after every text change, whether typed, deleted or set from code, so MaxLength
        /// always follows the current text; setting MaxLength does not change Text and so does not
        /// raise TextChanged again.
        /// </summary>
        private void MaxLengthFix_TextChanged(object sender, TextChangedEventArgs e)
        {
            // バインドしているプロパティに-1が指定されていたら文字数制限不要と判断して処理終了
            if (MaxElement < 0)
            {
                return;
            }

            // Same calculation as OnPaste, applied to the text as it now stands.
            string newText = Text;

            // 貼付け結果が文字数制限を超えているなら切り詰めを行う
            if (new System.Globalization.StringInfo(newText).LengthInTextElements > MaxElement)
            {
                // 文字数制限内にペースト結果を切り詰める
                newText = new System.Globalization.StringInfo(newText).SubstringByTextElements(0, MaxElement);
            }

            // 「サロゲートペア」、「濁音付きの文字」を正しく認識するために
            // lengthプロパティで文字数を計数
            // LengthInTextElementsプロパティで目に見えている文字数を計数
            int length = newText.Length;
            int lengthInTextElements = new System.Globalization.StringInfo(newText).LengthInTextElements;
            int surrogatPairWordsNum = length - lengthInTextElements;
            int textElementsPlusCount = lengthInTextElements - surrogatPairWordsNum;

            // 文字数は切り詰め済みなので(lengthInTextElements)で数えた文字数でLengthプロパティを
            // 上書きしてバックスペースが２度押ししなくても効くように修正
            MaxLength = MaxElement * 2 - textElementsPlusCount;
        }
    }
}
