/*
 * Supplies static WPF handlers that restrict what ID, password, IP-address and MAC-address boxes
 * accept, both for the Paste command (Execute*) and for typed text (Preview*). A handler refuses
 * input by setting Handled, which stops the default insertion. It accepts input either by leaving
 * Handled false or by performing the paste or text update itself. Limits come from Const and
 * character tests from Util. PasswordLoopGuard is the only shared state.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace Welbetor.VZeroSettings.Commons {
    /// <summary>
    /// 共通ハンドラーを纏めるクラス
    /// </summary>
    public static class Handler {

        /// <summary>
        /// パスワードのループ防止用ガード変数
        /// </summary>
        private static bool PasswordLoopGuard = false;
        
        /// <summary>
        /// ASCII文字だけペーストを許可
        /// </summary>
        public static void ExecuteASCIIPaste(object sender, ExecutedRoutedEventArgs e) {
            // Only the Paste command is screened. Any other command returns with Handled
            // untouched, so its normal handling goes on.
            if (e.Command != ApplicationCommands.Paste) {
                return;
            }
            // The selected text will be replaced, so its length is subtracted: with 14 characters
            // in the box, 2 of them selected, and 4 on the clipboard, the count is 16 and still
            // meets IDPASS_STRING_MAX.
            if (sender is TextBox) {
                //IDのテキストボックス
                TextBox tb = sender as TextBox;
                //文字列取得
                string t = Clipboard.GetText();
                //ペースト後の文字数を取得。
                int afterLength = t.Length + tb.Text.Length - tb.SelectionLength;
                
                //入力値バリデータ(0x20 - 0x7EなASCIIのみ)
                if (Util.IsAsciiOnly(t) && (afterLength <= Const.IDPASS_STRING_MAX))
                {
                    tb.Paste();
                }
                // Handled is set whether or not the paste ran, so a refused paste leaves the box
                // unchanged instead of falling back to the default paste.
                e.Handled = true;
            }
            else if (sender is PasswordBox) {
                //PASSのパスワードボックス
                PasswordBox pb = sender as PasswordBox;
                //貼り付けされている文字列
                string t = Clipboard.GetText();
                //貼り付け後の文字数
                int afterLength = t.Length + pb.Password.Length;
                //入力値バリデータ(0x20 - 0x7EなASCIIのみ)
                if (Util.IsAsciiOnly(t) && (afterLength <= Const.IDPASS_STRING_MAX))
                {
                    //パスワードボックスは貼り付け命令が発生する前にペーストした挙動となるため、
                    //手動でループしないように進める。
                    if (!PasswordLoopGuard)
                    {
                        // This branch counts the whole current password, with no selection
                        // subtracted. The flag is raised around pb.Paste() so that a Paste command
                        // arriving while that call runs passes through without calling Paste
                        // again.
                        PasswordLoopGuard = true;
                        //ペースト命令実行。
                        pb.Paste();
                        e.Handled = true;
                        PasswordLoopGuard = false;
                    }
                }
                else
                {
                    //ASCII以外か文字数超過の貼り付けは、既定のペーストも止める
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// IPアドレスペースト抑止
        /// </summary>
        public static void ExecuteIPPaste(object sender, ExecutedRoutedEventArgs e) {
            // 通常イベントを止める
            if (e.Command != ApplicationCommands.Paste) {
                return;
            }
            TextBox textBox = sender as TextBox;
            if (textBox == null) {
                return;
            }
            // Handled is set before any check, so the default paste never runs; text reaches the
            // box only through the textBox.Paste() call below. A non-TextBox sender has already
            // returned with Handled untouched.
            e.Handled = true;
            string t = Clipboard.GetText();
            
            //ペースト後の文字数を取得。
            int afterLength = t.Length + textBox.Text.Length - textBox.SelectionLength;
            // Pasting a 12-character string over 2 selected characters of a 5-character box gives
            // 12 + 5 - 2 = 15, exactly IPSTRING_MAX, so it is accepted. Any letter or colon in the
            // clipboard text refuses the whole paste.
            if (Util.IsIPElementInput(t) &&
                (afterLength <= Const.IPSTRING_MAX))

            {
                e.Handled = true;
                textBox.Paste();
            }
        }

        /// <summary>
        /// MACアドレスペースト抑止
        /// </summary>
        public static void ExecuteMACPaste(object sender, ExecutedRoutedEventArgs e) {
            // 通常イベントを止める
            if (e.Command != ApplicationCommands.Paste) {
                return;
            }
            TextBox textBox = sender as TextBox;
            if (textBox == null) {
                return;
            }
            // Same flow as ExecuteIPPaste, with hex digits and hyphens as the allowed characters
            // and MACSTRING_MAX as the limit.
            e.Handled = true;
            string t = Clipboard.GetText();

            //ペースト後の文字数を取得。
            int afterLength = t.Length + textBox.Text.Length - textBox.SelectionLength;

            if (Util.IsMACElementInput(t) &&
                (afterLength <= Const.MACSTRING_MAX)
                ) {
                textBox.Paste();
            }
        }


        /// <summary>
        /// ID・Passテキストボックス文字数制限
        /// </summary>
        public static void PreviewIDTextInput(object sender, TextCompositionEventArgs e) {
            //入力値バリデータ(ひらがな等のASCII文字以外は入力できない)
            if (!Util.IsAsciiOnly(e.Text))
            {
                // Any character outside 0x20–0x7E, including IME output such as kana, is cancelled
                // here.
                e.Handled = true;
                return;
            }

            TextBox tBox = sender as TextBox;
            if (tBox == null)
            {
                e.Handled = true;
                return;
            }
            //現在表示中の値と入力した値を結合し、文字数をチェック
            //テキストデータサイズ
            int selectLength = ((e.Source as TextBox)?.SelectionLength).Value;
            // The selection length is read from e.Source, which is expected to be this same
            // TextBox. With 16 characters and nothing selected, one more character makes 17 and is
            // refused. With one character selected the count is 16, and the character is allowed.
            if ((tBox.Text + e.Text).Length - selectLength > Const.IDPASS_STRING_MAX)
            {////Id. passを超えてしまうので文字を入力抑止。
                e.Handled = true;
                return;
            }
        }

        /// <summary>
        /// Pass文字数制限
        /// </summary>
        public static void PreviewPassTextInput(object sender, TextCompositionEventArgs e) {
            //入力値バリデータ(ひらがな等のASCII文字以外は入力できない)
            //このハンドラはPass用のはず
            if (!Util.IsAsciiOnly(e.Text))
            {
                e.Handled = true;
                return;
            }
            //PasswordBox以外は入力を抑止。
            if ((sender as PasswordBox) == null)
            {
                // This handler checks only the character set and the sender type, not the length,
                // and it refuses any sender that is not a PasswordBox.
                e.Handled = true;
                return;
            }
            

        }

        /// <summary>
        /// IP文字数制限
        /// </summary>
        public static void PreviewIPTextInput(object sender, TextCompositionEventArgs e) {

            // Clears Handled first, so anything an earlier handler set is overridden and only the
            // checks below decide.
            e.Handled = false;
            //IP用途にのみ使われるため、そのバリデータ
            if (!Util.IsIPElementInput(e.Text))
            {
                e.Handled = true;
                return;
            }

            TextBox tBox = sender as TextBox;
            if (tBox == null)
            {
                e.Handled = true;
                return;
            }
            // Uses the same count as the paste handlers. With 15 characters and nothing selected,
            // any further digit is refused; a selection reduces the count by its length.
            if ((tBox.Text.Length + e.Text.Length - tBox.SelectionLength) > Const.IPSTRING_MAX)
            { ////MAXを超えてしまうので文字を抑止。
                e.Handled = true;
                return;
            }

        }

        /// <summary>
        /// This handler always sets Handled and writes Text itself (or leaves it unchanged for a
        /// refused character), so the default insertion never runs for a TextBox.
        /// </summary>
        public static void PreviewUnicodeTextInput(object sender, TextCompositionEventArgs e) {
            
            TextBox textBox = sender as TextBox;
            if (textBox != null)
            {

                // The caret target is computed before Text is replaced, because assigning Text
                // resets the caret. IME text is already in the box, so the caret already stands
                // after it.
                int caretIndex = (textBox.SelectionStart + (e.TextComposition is FrameworkTextComposition ? 0 : e.Text.Length));

                string text = textBox.Text;
                if (!(e.TextComposition is FrameworkTextComposition))
                {//単一文字入力時は文字が未入力状態なので、選択範囲をカーソル位置の入力で置き換える
                    // A directly typed character is not yet in Text, so the candidate string is
                    // built by replacing the selection with e.Text at SelectionStart.
                    text = text.Remove(textBox.SelectionStart, textBox.SelectionLength).Insert(textBox.SelectionStart, e.Text);
                    //33byte制限を超える単一文字入力は受け付けない (途中に入力して末尾が切れないように)
                    if (System.Text.Encoding.Unicode.GetByteCount(text) > Const.IDPASS_BYTE_MAX)
                    {
                        // Unicode encoding takes two bytes per UTF-16 unit. 16 units are 32 bytes
                        // and pass IDPASS_BYTE_MAX of 33, while a 17th unit makes 34, so the
                        // character is refused and Text stays as it was.
                        e.Handled = true;
                        return;
                    }
                }

                //IME入力分を結合して、33byte制限を超える分を切り取る
                if (System.Text.Encoding.Unicode.GetByteCount(text) > Const.IDPASS_BYTE_MAX)
                {
                    // IME text already sits in Text, so instead of refusing it the string is cut
                    // to its first 16 UTF-16 units. A character outside the Basic Multilingual
                    // Plane counts as two units.
                    text = text.Substring(0, Const.IDPASS_STRING_MAX);
                }

                textBox.Text = text;
                textBox.CaretIndex = caretIndex;
                e.Handled = true;
            }
        }
    }
}
